/*
 * Shows the parental gate view and routes its answer. CreateUIView loads one view, sets the
 * ParentalGateView flag and stores the callbacks. OnResult accepts the answer only from that view:
 * it clears the state and the flag, destroys the view, broadcasts pgSuccess or pgReject, then runs
 * the matching callback.
 */
using System;
using UnityEngine;

public class ParentalGateService : IParentalGateService {

	public const string uriUIView = "UI/parentalGateUIView_L";

	private ParentalGateUIView _view;
	private Action<MonoBehaviour> _success;
	private Action<MonoBehaviour> _reject;

	#region IParentalGateService

	public void CreateUIView(Action<MonoBehaviour> success, Action<MonoBehaviour> reject = null)
	{
		AppState appState = AppState.instance;
		// While a view is open, a second request is ignored and its callbacks are dropped.
		if (_view != null) {
			return;
		}

		GameObject prefab = Resources.Load<GameObject> (uriUIView);

		_success = success;
		_reject = reject;
		appState.UIViewMode |= MageAppUIViewMode.ParentalGateView;

		GameObject uiView = UnityEngine.Object.Instantiate (prefab) as GameObject;
		GameObject parent = appState.UIContainer;
		if (parent != null) {
			uiView.transform.parent = parent.transform;
			uiView.transform.localPosition = prefab.transform.localPosition;
			uiView.transform.localRotation = prefab.transform.localRotation;
			uiView.transform.localScale = prefab.transform.localScale;
		}

		_view = uiView.GetComponent<ParentalGateUIView> ();
		_view.Pose (this, AppSettings.instance.Effect.parentalGateBackScreen);

		if (Messenger.eventTable.ContainsKey (AppState.EventTypes.pgShowUIView)) {
			Messenger.Broadcast (AppState.EventTypes.pgShowUIView);
		}
	}

	#endregion

	// the view answered: right answer -> success, wrong one or close -> reject
	public void OnResult(ParentalGateUIView view, bool success)
	{
		// Answers from any view other than the current one are ignored, so each view triggers at
		// most one callback.
		if (view == null || view != _view) {
			return;
		}

		Action<MonoBehaviour> callback = success ? _success : _reject;
		// State is cleared before the callback runs, so the callback can open a new gate.
		_view = null;
		_success = null;
		_reject = null;

		AppState.instance.UIViewMode &= ~MageAppUIViewMode.ParentalGateView;
		UnityEngine.Object.Destroy (view.gameObject);

		string eventType = success ? AppState.EventTypes.pgSuccess : AppState.EventTypes.pgReject;
		if (Messenger.eventTable.ContainsKey (eventType)) {
			Messenger.Broadcast (eventType);
		}

		if (callback != null) {
			// The callback gets the view just passed to Destroy; Unity removes it at the end of
			// the frame, so it can still be read now.
			callback (view);
		}
	}
}
