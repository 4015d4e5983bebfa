/*
 * Runs the cross-promotion window through Messenger events, registered in DoAwake and removed in
 * DoDestroy. cpCreateUIView opens the window only when promotion is enabled and no window or mode
 * is held. It loads the prefab for the current language, sets the mode bit and answers with
 * cpShowUIView. cpCloseUIView waits a frame, then clears the bit, destroys the window and sends
 * cpAfterCloseUIView. The app list loads lazily from Resources.
 */
using UnityEngine;

/// <summary>
/// Cross-promotion: keeps the list of promoted apps (Resources CP/CPAppDataHolder, the local stand-in of the
/// promotion server), opens the CP UIView (AppSettings.CP.UriPrefabs) on cpCreateUIView and closes it on cpCloseUIView.
/// </summary>
public class CPStateController : GlobalSingletonBehaviour<CPStateController> {

	public const string uriAppData = "CP/CPAppDataHolder";

	CPAppDataHolder _appDataHolder = null;
	GameObject _cpUIViewInstance = null;
	/// <summary>
	/// Default, with no bit set, means no window is held; CreateUIView refuses while this holds a
	/// bit.
	/// </summary>
	MageAppUIViewMode _cpUIViewMode = MageAppUIViewMode.Default;
	bool __isclosing = false;

	#region properties

	public CPAppDataHolder appDataHolder {
		get {
			if (_appDataHolder == null) {
				_appDataHolder = Resources.Load<CPAppDataHolder> (uriAppData);
				if (_appDataHolder == null) {
					// When there is no asset in Resources, an empty list is created, so callers
					// never get null.
					_appDataHolder = ScriptableObject.CreateInstance<CPAppDataHolder> ();
				}
			}
			return _appDataHolder;
		}
	}

	public bool IsClosingUIView {
		get { return __isclosing; }
	}

	#endregion

	#region public methods

	// forget the loaded list: the next use reads it again
	public void ResetUpdates()
	{
		if (_appDataHolder != null) {
			Resources.UnloadAsset (_appDataHolder);
		}
		_appDataHolder = null;
	}

	#endregion

	#region UIView

	bool CreateUIView(GameObject parentUIView)
	{
		AppSettings.CPSettings cp = AppSettings.instance.CP;
		if (cp.disable || _cpUIViewInstance != null || _cpUIViewMode != MageAppUIViewMode.Default) {
			return false;
		}

		string uri = cp.UriPrefabs.SafeGetByDefKey (AppState.instance.CurrentLang, AppSettings.instance.UI.defaultLang);
		GameObject prefab = Resources.Load (uri) as GameObject;
		if (prefab == null) {
			return false;
		}

		_cpUIViewMode = cp.UIViewMode;
		AppState.instance.UIViewMode |= _cpUIViewMode;
		_cpUIViewInstance = Instantiate (prefab) as GameObject;
		// Keeps the prefab's name, without the "(Clone)" suffix that Instantiate adds.
		_cpUIViewInstance.name = prefab.name;
		if (parentUIView) {
			_cpUIViewInstance.transform.parent = parentUIView.transform;
			_cpUIViewInstance.transform.localPosition = prefab.transform.localPosition;
			_cpUIViewInstance.transform.localScale = prefab.transform.localScale;
		}
		return true;
	}

	void ReleaseUIView()
	{
		// Clears only the bit this controller set, leaving other views' bits in AppState.
		AppState.instance.UIViewMode &= ~_cpUIViewMode;
		_cpUIViewMode = MageAppUIViewMode.Default;
		if (_cpUIViewInstance != null) {
			Destroy (_cpUIViewInstance);
			_cpUIViewInstance = null;
		}
	}

	#endregion

	#region Messenger handlers

	void OnCreateUIView(GameObject parentUIView)
	{
		bool result = CreateUIView (parentUIView);
		// The result is broadcast even when nothing opened, so listeners also learn of a refusal.
		if (Messenger.eventTable.ContainsKey (AppState.EventTypes.cpShowUIView)) {
			Messenger.Broadcast<bool> (AppState.EventTypes.cpShowUIView, result);
		}
	}

	void OnCloseUIView()
	{
		// The flag swallows repeated close requests during the one-frame wait.
		if (__isclosing || _cpUIViewInstance == null) {
			return;
		}
		__isclosing = true;

		// one frame for the close button's effects
		StartCoroutine (MgCoroutineHelper.WaitThenCallback (1, () => {
			ReleaseUIView ();
			__isclosing = false;
			if (Messenger.eventTable.ContainsKey (AppState.EventTypes.cpAfterCloseUIView)) {
				Messenger.Broadcast (AppState.EventTypes.cpAfterCloseUIView);
			}
		}));
	}

	#endregion

	#region GlobalSingletonBehaviour

	protected override void DoAwake()
	{
		base.DoAwake ();
		Messenger.AddListener<GameObject> (AppState.EventTypes.cpCreateUIView, OnCreateUIView);
		Messenger.AddListener (AppState.EventTypes.cpCloseUIView, OnCloseUIView);
	}

	protected override void DoDestroy()
	{
		if (Messenger.eventTable.ContainsKey (AppState.EventTypes.cpCreateUIView)) {
			Messenger.RemoveListener<GameObject> (AppState.EventTypes.cpCreateUIView, OnCreateUIView);
		}
		if (Messenger.eventTable.ContainsKey (AppState.EventTypes.cpCloseUIView)) {
			Messenger.RemoveListener (AppState.EventTypes.cpCloseUIView, OnCloseUIView);
		}
		base.DoDestroy ();
	}

	#endregion
}
