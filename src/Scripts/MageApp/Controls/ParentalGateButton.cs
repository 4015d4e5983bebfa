using System;
using UnityEngine;
using FullInspector;

/// <summary>An answer button or the close button of the parental gate view.</summary>
[DisallowMultipleComponent]
public class ParentalGateButton : ButtonWidget {

	[InspectorMargin(16), InspectorCategory("Action")]
	public bool closeButton = false;

	[NonSerialized]
	public int answer;

	protected override void DoTouch()
	{
		ParentalGateUIView view = GetComponentInParent<ParentalGateUIView> ();
		if (view == null) {
			return;
		}
		if (closeButton) {
			view.Close ();
		} else {
			view.Answer (answer);
		}
	}
}
