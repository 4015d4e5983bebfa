/*
 * A button that stands over locked content until its product is unlocked. DoAwake reads the IAP
 * settings, picks either the IAP or the full-version event names, and checks the unlock at once.
 * If the product is still locked and IAP is on, it listens for purchase, restore and dialog-close
 * events, each of which re-runs DoUnlockProduct. A touch that is not blocked broadcasts the
 * before-create event, may pass a parental gate, then asks for the purchase dialog. On unlock it
 * notifies linked locks through iapUnlockProductComplete and removes itself.
 */
using System;
using UnityEngine;
using FullInspector;

public class IAPUILockButton : ButtonWidget {
	
	[InspectorMargin(16), InspectorCategory("IAP"), InspectorHeader("Параметры IAP:")]
	public string productId;
	[InspectorCategory("IAP"), InspectorMargin(12)]
	public GameObject parentInAppUIView;
	[InspectorCategory("IAP")]
	public bool forceUIContainer = true;

	private bool _iapEnable = true;
	private string _beforeCreateUIView = string.Empty;
	private string _cancelCreateUIView = string.Empty;
	private InAppProducts _products;
	/// <summary>
	/// Latches true once the product is unlocked; after that, unlock checks return early and
	/// touches are refused.
	/// </summary>
	private bool __unlockProduct;
	private AppSettings.IAPSettings _iapSettings;
	
	// PRIVATE DEPENDENCY MECHANISM

	protected virtual void DoUnlockProduct(bool productRefreshed) {
		// The flag is also the iapAfterCloseUIView payload, so a close that sends false leaves the
		// lock in place.
		if (__unlockProduct || !productRefreshed) {
			return;
		}
		__unlockProduct = _products.GetUnlock(productId);
		if (__unlockProduct) {
			// Linked locks compare the sent productId or this object with their own settings and
			// destroy themselves on a match.
			if (Messenger.eventTable.ContainsKey(AppState.EventTypes.iapUnlockProductComplete)) {				
				Messenger.Broadcast(AppState.EventTypes.iapUnlockProductComplete, productId, gameObject);
			}			
			if (gameObject != null) {
				gameObject.SetActive(false);
				// The button is hidden at once and destroyed 0.2 seconds later.
				Destroy(gameObject, 0.2f);
			}
		}
	}

	// CALLBACKS
	
	private void OnActionComplete(IAPAction command, string a_productId, bool didSucceed, string error) {
		if (!enabled || !gameObject.activeSelf) {
			return;
		}
		if (!didSucceed) {
			return;
		}	
		// Results for other products are dropped only when purchase-all is on and the result is
		// not the purchase-all id. Example: productId "a", purchase-all id "all", result "b"
		// returns here; result "all" goes on to the unlock check.
		if (productId != a_productId && _products.CanIapPurchaseAll && a_productId != _products.ProductIdPurchaseAll) {
			return;
		}		
		// None and Close are not purchases, so they never trigger an unlock check.
		if (command == IAPAction.None || command == IAPAction.Close) { return; }
		DoUnlockProduct(true);
	}
	
	private void OnIdleRestored(string a_productId, bool didSucceed, string error) {
		if (!enabled || !gameObject.activeSelf) {
			return;
		}
		if (!didSucceed) {
			return;
		}
		if (productId != a_productId && _products.CanIapPurchaseAll && a_productId != _products.ProductIdPurchaseAll) {
			return;
		}
		DoUnlockProduct(true);
	}
	
	// COMPONENT
	
	protected override void DoAwake() {
		base.DoAwake();
		__unlockProduct = false;
		_iapSettings = AppSettings.instance.IAP;
		_iapEnable = _iapSettings.enabled;
		_beforeCreateUIView = _iapEnable ? AppState.EventTypes.iapBeforeCreateUIView : AppState.EventTypes.gfvBeforeCreateUIView;
		_cancelCreateUIView = _iapEnable ? AppState.EventTypes.iapCancelCreateUIView : AppState.EventTypes.gfvCancelCreateUIView;
		_products = InAppProducts.instance;
		DoUnlockProduct(true);
		// An unlocked button is already being destroyed, so it sets up no listeners and no dialog
		// parent.
		if (__unlockProduct) { return; }		
		if (_iapEnable) {
			Messenger.AddListener<bool>(AppState.EventTypes.iapAfterCloseUIView, DoUnlockProduct);
			Messenger.AddListener<IAPAction, string, bool, string>(AppState.EventTypes.iapActionComplete, OnActionComplete);
			Messenger.AddListener<string, bool, string>(AppState.EventTypes.iapIdleRestored, OnIdleRestored);
		}
		// With no parent assigned, forceUIContainer falls back to AppState's shared UIContainer as
		// the dialog parent.
		if (parentInAppUIView == null && forceUIContainer) {
			parentInAppUIView = GlobalSingletonBehaviour<AppState>.instance.UIContainer;
		}
	}
	
	private void OnEnable() {
		if (!__unlockProduct) {
			DoUnlockProduct(true);			
		}
	}
	
	// PUBLIC Зависимое касание для LinkScene
	public bool DependencyDoTouch() {
		// Lets another object press this button through the same block checks as a real touch;
		// returns false when the touch is refused.
		if (DoBreakTouch()) {
			return false;
		}
		DoTouch();
		return true;
	}

	// METHODS
	
	protected override bool DoBreakTouch() {
		var appState = GlobalSingletonBehaviour<AppState>.instance;
		// Refused while a UI view is open, widgets are locked, the product is unlocked or no
		// productId is set.
		return appState.IsShowUIView || appState.lockWidgets || __unlockProduct || string.IsNullOrEmpty(productId);
	}

	
	private void DoCreateUIView() {
		// With IAP on, the purchase dialog gets the productId; otherwise the full-version dialog
		// gets only the parent. A missing listener is logged as a configuration error.
		if (_iapEnable) {
			if (Messenger.eventTable.ContainsKey(AppState.EventTypes.iapCreateUIView)) {
				Messenger.Broadcast(AppState.EventTypes.iapCreateUIView, productId, parentInAppUIView);
			} else {
				Debug.LogError((gameObject.name + ":IAPUILockButton: Not config InApp!").AddTime());				
			}		
		} else {
			if (Messenger.eventTable.ContainsKey(AppState.EventTypes.gfvCreateUIView)) {
				Messenger.Broadcast(AppState.EventTypes.gfvCreateUIView, parentInAppUIView);
			} else {
				Debug.LogError((gameObject.name + ":IAPUILockButton: Not config Get Full Version !").AddTime());				
			}
		}
	}

	protected override void DoTouch() {
		if (Messenger.eventTable.ContainsKey(_beforeCreateUIView)) {
			Messenger.Broadcast(_beforeCreateUIView);
		}
		// With parentalGate set, the dialog opens only after the gate passes; a failed gate
		// broadcasts the matching cancel event instead.
		if (widgetSettings.parentalGate) {
			GlobalSingletonBehaviour<AppState>.instance.parentalGateSvc.CreateUIView(p => {
				DoCreateUIView();
			}, r => {
				if (Messenger.eventTable.ContainsKey(_cancelCreateUIView)) {
					Messenger.Broadcast(_cancelCreateUIView);
				}				
			});
		} else {
			DoCreateUIView();
		}
	}

	protected override void DoDestroy() {
		// Listeners are added only when IAP was on in DoAwake, so removal follows the same branch;
		// each removal first checks that the event is in the table.
		if (_iapEnable) {
			if (Messenger.eventTable.ContainsKey(AppState.EventTypes.iapAfterCloseUIView)) {
				Messenger.RemoveListener<bool>(AppState.EventTypes.iapAfterCloseUIView, DoUnlockProduct);
			}
			if (Messenger.eventTable.ContainsKey(AppState.EventTypes.iapActionComplete)) {
				Messenger.RemoveListener<IAPAction, string, bool, string>(AppState.EventTypes.iapActionComplete, OnActionComplete);
			}
			if (Messenger.eventTable.ContainsKey(AppState.EventTypes.iapIdleRestored)) {
				Messenger.RemoveListener<string, bool, string>(AppState.EventTypes.iapIdleRestored, OnIdleRestored);
			}
		}
	}
}
