/*
 * Moves the object to a local position chosen by UI language, using the "none" entry as the
 * fallback for languages that are not listed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using FullInspector;

[DisallowMultipleComponent]
public class PositionLangSwitcher : BaseLangSwitcher {

	private Vector3 _defLocalPosition = Vector3.zero;
	[Serializable]
	public class PositionLangSwitcherSettings : BaseObject {		
		[InspectorComment(CommentType.None, "localPosition для активного языка. None - как значение поумолчанию.")]
		public Dictionary<MageAppUILang, Vector3> positions;
	}

	public PositionLangSwitcherSettings localPositions;
	
	protected override void OnChangeLangUI(MageAppUILang newLang) {
		transform.localPosition = localPositions.positions.SafeGet(newLang, _defLocalPosition);
	}
	
	protected override void DoInitAwake() {
		// Without a "none" entry the fallback stays Vector3.zero.
		if (localPositions.positions.ContainsKey(MageAppUILang.none)) {
			_defLocalPosition = localPositions.positions[MageAppUILang.none];
		}
		// Sets the position here as well as in OnChangeLangUI, which the base Awake calls right
		// after this with the same language.
		transform.localPosition = localPositions.positions.SafeGet(GlobalSingletonBehaviour<AppState>.instance.CurrentLang, _defLocalPosition);
	}
}
