/*
 * Removes its own object once its linked product is unlocked. On Awake and OnEnable it asks
 * InAppProducts for the unlock. It also reacts to the unlock broadcast when that broadcast names
 * its productId or, if productId is empty, its lockButton.
 */
using UnityEngine;

public class IAPUILinkedLock : MonoBehaviour {
	
	// PUBLIC Режим ПОКУПКИ
	public GameObject lockButton;
	public string productId;

	/// <summary>
	/// Set only by the direct InAppProducts check; once true, later checks and broadcasts are
	/// ignored.
	/// </summary>
	private bool __unlockProduct;
	
	private void DoUnlockProductComplete(string p_productId, GameObject p_lockButton) {
		if (__unlockProduct) {
			return;
		}
		// A set productId takes precedence; lockButton is compared only when productId is empty.
		if (!string.IsNullOrEmpty(productId)) {
			if (productId == p_productId) {
				Destroy(gameObject);
			}
		} else if (lockButton != null && lockButton == p_lockButton) {
			Destroy(gameObject);
		}
	}

	private void DoCheckUnlockProduct() {
		if (__unlockProduct) {
			return;
		}
		if (!string.IsNullOrEmpty(productId)) {
			__unlockProduct = InAppProducts.instance.GetUnlock(productId);			
			if (__unlockProduct && gameObject != null) {
				gameObject.SetActive(false);
				Destroy(gameObject);
			}
		}
	}

	// CALLBACKS


	private void Awake() {
		Messenger.AddListener<string, GameObject>(AppState.EventTypes.iapUnlockProductComplete, DoUnlockProductComplete);
		DoCheckUnlockProduct();
	}
	
	private void OnEnable() {
		DoCheckUnlockProduct();
	}

	private void OnDestroy() {
		if (Messenger.eventTable.ContainsKey(AppState.EventTypes.iapUnlockProductComplete)) {
			Messenger.RemoveListener<string, GameObject>(AppState.EventTypes.iapUnlockProductComplete, DoUnlockProductComplete);
		}
	}
}
