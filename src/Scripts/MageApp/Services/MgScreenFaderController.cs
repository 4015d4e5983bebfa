/*
 * Runs screen fades as a singleton by passing FadingParams to an MgScreenFader component on an
 * object instantiated from the UI/MgScreenFader resource. It listens for uiRunScreenFading through
 * Messenger, and the static Run overloads call OnFading directly on the existing instance. Both
 * routes can add FadingView to AppState.UIViewMode, and Stop clears that flag and releases the
 * singleton.
 */
using UnityEngine;
using Mage.Effects;

public class MgScreenFaderController : GlobalSingletonBehaviour<MgScreenFaderController>
{
	public FadingParams fadingParams;

	GameObject _hFader;

	#region GlobalSingletonBehaviour

	protected override void DoAwake()
	{
		base.DoAwake();

		// This instance works on a copy returned by ShallowCopy, not on the settings object
		// itself.
		fadingParams = AppSettings.instance.Effect.fading.ShallowCopy();

		Messenger.AddListener<MageAppFadingMode> (AppState.EventTypes.uiRunScreenFading, OnFading);
	}

	protected override void DoDestroy()
	{
		if (Messenger.eventTable.ContainsKey (AppState.EventTypes.uiRunScreenFading)) {
			Messenger.RemoveListener<MageAppFadingMode> (AppState.EventTypes.uiRunScreenFading, OnFading);
		}
	}

	#endregion

	#region public methods

	public static void Stop()
	{
		GlobalSingletonBehaviour<AppState>.instance.UIViewMode &= ~MageAppUIViewMode.FadingView;

		GlobalSingletonBehaviour<MgScreenFaderController>.Release ();
	}

	public static void Run(FadingParams aFadingParams)
	{
		if (aFadingParams.isAutoSetUIViewMode) {
			GlobalSingletonBehaviour<AppState>.instance.UIViewMode |= MageAppUIViewMode.FadingView;
		}

		MgScreenFaderController _faderCtrl = instance;
		if (_faderCtrl != null) {
			_faderCtrl.fadingParams = aFadingParams.ShallowCopy ();

			_faderCtrl.OnFading (_faderCtrl.fadingParams.mode);
		} else if (aFadingParams.isAutoSetUIViewMode) {
			GlobalSingletonBehaviour<AppState>.instance.UIViewMode &= ~MageAppUIViewMode.FadingView;
		}
	}

	public static void Run(MageAppFadingMode mode, float duration = -1f)
	{
		if (AppSettings.instance.Effect.fading.isAutoSetUIViewMode) {
			GlobalSingletonBehaviour<AppState>.instance.UIViewMode |= MageAppUIViewMode.FadingView;
		}

		MgScreenFaderController _faderCtrl = instance;
		if (_faderCtrl != null) {
			// A duration of zero or less falls back to the settings' fading duration.
			if (duration > 0f) {
				_faderCtrl.fadingParams.duration = duration;
			} else {
				_faderCtrl.fadingParams.duration = AppSettings.instance.Effect.fading.duration;
			}

			_faderCtrl.OnFading (mode);
		} else if (AppSettings.instance.Effect.fading.isAutoSetUIViewMode) {
			GlobalSingletonBehaviour<AppState>.instance.UIViewMode &= ~MageAppUIViewMode.FadingView;
		}
	}

	#endregion

	#region Messenger handler

	void OnFading(MageAppFadingMode fadingMode)
	{
		// The fader object is created once and reused on later calls. If the resource is missing,
		// nothing runs, and the load is tried again on the next call.
		if (_hFader == null) {
			GameObject prefab = Resources.Load<GameObject> ("UI/MgScreenFader");
			if(prefab != null) {
				_hFader = Object.Instantiate (prefab) as GameObject;
			}
			if (_hFader == null) {
				return;
			}

			_hFader.name = "_fvtAuto_" + prefab.name;
		}

		MgScreenFader _faderInst = _hFader.GetComponent<MgScreenFader>();
		if (_faderInst == null) {
			return;
		}

		// The mode is written into the stored params before they are handed to the fader.
		fadingParams.mode = fadingMode;

		_faderInst.Fading (fadingParams);
	}

	#endregion
}
