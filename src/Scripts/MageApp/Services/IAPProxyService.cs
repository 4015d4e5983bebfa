/*
 * Runs the in-app purchase view and its store actions, driven by Messenger events. iapCreateUIView
 * opens a prefab view and remembers its product; iapAction then sends Purchase or Restore to
 * Billing, whose callbacks update InAppProducts, broadcast iapActionComplete and close the view on
 * success. Closing waits IAP.timeWaitBeforeClose between iapBeforeCloseUIView and
 * iapAfterCloseUIView, and actions are ignored during that wait. A background restore at Start
 * broadcasts iapIdleRestored for each bought product.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// In-app purchases: opens the InApp UIView (AppSettings.IAP.UriPrefabs) on iapCreateUIView, runs its
/// actions (iapAction: Purchase, Restore, Close) through the store (Billing), updates InAppProducts and
/// broadcasts the results; at start it restores what the store knows as bought (iapIdleRestored).
/// </summary>
public class IAPProxyService : GlobalSingletonBehaviour<IAPProxyService> {

	/// <summary>
	/// The open view; this field or a non-Default _uiViewMode marks a view as open, and
	/// CreateUIView refuses a second one.
	/// </summary>
	GameObject _uiViewInstance = null;
	/// <summary>
	/// The flags this view added to AppState.UIViewMode, kept so that closing clears these bits and
	/// no others.
	/// </summary>
	MageAppUIViewMode _uiViewMode = MageAppUIViewMode.Default;
	/// <summary>
	/// Product chosen when the view opened. Purchase buys it, and Restore and Close report it. It
	/// is not reset on close.
	/// </summary>
	string _productId = string.Empty;
	/// <summary>
	/// Set when a purchase or restore changed InAppProducts while this view was open; sent with
	/// iapAfterCloseUIView. The idle restore at Start never sets it.
	/// </summary>
	bool _productRefreshed = false;
	/// <summary>
	/// True from the start of CloseUIView until its delayed callback has run. It blocks new actions
	/// and a second close.
	/// </summary>
	bool __isclosing = false;

	public bool isClosingView {
		get { return __isclosing; }
	}

	#region UIView

	/// <summary>
	/// Returns false with nothing changed when a view is already open or no prefab loads.
	/// </summary>
	bool CreateUIView(string productId, GameObject parentUIView)
	{
		if (_uiViewInstance != null || _uiViewMode != MageAppUIViewMode.Default) {
			return false;
		}

		AppSettings.IAPSettings iap = AppSettings.instance.IAP;
		// A language missing from UriPrefabs falls back to the default language's uri; if neither
		// key is present, SafeGetByDefKey gives null.
		string uri = iap.UriPrefabs.SafeGetByDefKey (AppState.instance.CurrentLang, AppSettings.instance.UI.defaultLang);
		GameObject prefab = Resources.Load (uri) as GameObject;
		if (prefab == null) {
			return false;
		}

		_productId = productId;
		_productRefreshed = false;
		_uiViewInstance = Instantiate (prefab) as GameObject;
		_uiViewMode = iap.UIViewMode;
		// Adds the view's bits to the app-wide mode; CloseUIView's callback clears them again.
		AppState.instance.UIViewMode |= _uiViewMode;
		_uiViewInstance.name = prefab.name;
		// Without a parent the view stays where Instantiate put it. With one, it takes the
		// prefab's local position and scale under that parent.
		if (parentUIView) {
			_uiViewInstance.transform.parent = parentUIView.transform;
			_uiViewInstance.transform.localPosition = prefab.transform.localPosition;
			_uiViewInstance.transform.localScale = prefab.transform.localScale;
		}
		return true;
	}

	void CloseUIView()
	{
		if (__isclosing || _uiViewInstance == null) {
			return;
		}
		// Set before the wait, so a Close, Purchase or Restore that arrives during the delay is
		// ignored.
		__isclosing = true;

		if (Messenger.eventTable.ContainsKey (AppState.EventTypes.iapBeforeCloseUIView)) {
			Messenger.Broadcast (AppState.EventTypes.iapBeforeCloseUIView);
		}

		// The view is destroyed only after timeWaitBeforeClose seconds, so listeners of
		// iapBeforeCloseUIView see it during that time.
		StartCoroutine (MgCoroutineHelper.WaitThenCallback (AppSettings.instance.IAP.timeWaitBeforeClose, () => {
			AppState.instance.UIViewMode &= ~_uiViewMode;
			_uiViewMode = MageAppUIViewMode.Default;
			if (_uiViewInstance != null) {
				Destroy (_uiViewInstance);
				_uiViewInstance = null;
			}
			__isclosing = false;

			if (Messenger.eventTable.ContainsKey (AppState.EventTypes.iapAfterCloseUIView)) {
				// Tells listeners whether a purchase or restore changed the bought products while
				// the view was open.
				Messenger.Broadcast (AppState.EventTypes.iapAfterCloseUIView, _productRefreshed);
			}
		}));
	}

	#endregion

	#region store

	void ActionComplete(IAPAction action, string productId, bool success, string error)
	{
		Debug.Log ("IAP " + action + " " + productId + ": " + (success ? "success" : "failed " + error));
		if (Messenger.eventTable.ContainsKey (AppState.EventTypes.iapActionComplete)) {
			Messenger.Broadcast (AppState.EventTypes.iapActionComplete, action, productId, success, error);
		}
	}

	/// <summary>
	/// A failed purchase is reported and the view stays open. A successful one records the product,
	/// reports it, then closes the view.
	/// </summary>
	void OnPurchased(string productId, bool success, string error)
	{
		if (success) {
			InAppProducts.instance.UpdateBoughtProduct (productId);
			_productRefreshed = true;
		}
		// iapActionComplete is broadcast before iapBeforeCloseUIView.
		ActionComplete (IAPAction.Purchase, productId, success, error);
		if (success) {
			CloseUIView ();
		}
	}

	void OnRestored(List<string> productIds, bool success, string error)
	{
		// A successful restore with an empty list counts as nothing restored. For example, success
		// with [] gives restored false: it is reported as success, but the view stays open.
		bool restored = success && productIds.Count > 0;
		if (restored) {
			InAppProducts.instance.UpdateBoughtProducts (productIds);
			_productRefreshed = true;
		}
		// Reports the view's product id, not the restored ids.
		ActionComplete (IAPAction.Restore, _productId, success, error);
		if (restored) {
			CloseUIView ();
		}
	}

	/// <summary>
	/// Updates products without touching the view or _productRefreshed. A failed restore is dropped
	/// without any broadcast.
	/// </summary>
	void OnIdleRestored(List<string> productIds, bool success, string error)
	{
		if (!success) {
			return;
		}
		InAppProducts.instance.UpdateBoughtProducts (productIds);
		foreach (string productId in productIds) {
			if (Messenger.eventTable.ContainsKey (AppState.EventTypes.iapIdleRestored)) {
				Messenger.Broadcast (AppState.EventTypes.iapIdleRestored, productId, true, (string)null);
			}
		}
	}

	#endregion

	#region Messenger handlers

	void OnCreateUIView(string productId, GameObject parentUIView)
	{
		bool result = CreateUIView (productId, parentUIView);
		// False when a view was already open or the prefab did not load.
		if (Messenger.eventTable.ContainsKey (AppState.EventTypes.iapShowUIView)) {
			Messenger.Broadcast<bool> (AppState.EventTypes.iapShowUIView, result);
		}
	}

	void OnAction(IAPAction action)
	{
		// No store action or close starts while a close is pending.
		if (__isclosing) {
			return;
		}
		switch (action) {
		case IAPAction.Purchase:
			// Sent with no open view, this buys the last view's product, or the empty string
			// before any view has opened.
			Billing.Purchase (_productId, OnPurchased);
			break;
		case IAPAction.Restore:
			Billing.Restore (OnRestored);
			break;
		case IAPAction.Close:
			// Close reports success at once, before the delayed close begins.
			ActionComplete (IAPAction.Close, _productId, true, null);
			CloseUIView ();
			break;
		}
	}

	#endregion

	#region GlobalSingletonBehaviour

	protected override void DoAwake()
	{
		base.DoAwake ();
		Messenger.AddListener<string, GameObject> (AppState.EventTypes.iapCreateUIView, OnCreateUIView);
		Messenger.AddListener<IAPAction> (AppState.EventTypes.iapAction, OnAction);
		Messenger.AddListener (AppState.EventTypes.iapCloseUIView, CloseUIView);
	}

	void Start()
	{
		// Runs after DoAwake and asks the store for earlier purchases before any view is open.
		Billing.Restore (OnIdleRestored);
	}

	protected override void DoDestroy()
	{
		if (Messenger.eventTable.ContainsKey (AppState.EventTypes.iapCreateUIView)) {
			Messenger.RemoveListener<string, GameObject> (AppState.EventTypes.iapCreateUIView, OnCreateUIView);
		}
		if (Messenger.eventTable.ContainsKey (AppState.EventTypes.iapAction)) {
			Messenger.RemoveListener<IAPAction> (AppState.EventTypes.iapAction, OnAction);
		}
		if (Messenger.eventTable.ContainsKey (AppState.EventTypes.iapCloseUIView)) {
			Messenger.RemoveListener (AppState.EventTypes.iapCloseUIView, CloseUIView);
		}
		base.DoDestroy ();
	}

	#endregion
}
