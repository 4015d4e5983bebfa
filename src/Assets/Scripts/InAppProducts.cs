/*
 * Keeps the product list in a settings asset, loaded lazily from Resources for the active
 * platform, and answers unlock queries against it. A product counts as unlocked when the app is
 * the Full type or when its entry is free or marked bought. Purchase results arrive through
 * UpdateBoughtProduct(s), where the purchase-all id, when enabled, marks every entry bought.
 * GetInAppProductIds builds the store id list once and hands out copies of it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using FullInspector;

public class InAppProducts : BaseScriptableObject<FullInspector.FullSerializerSerializer> {

	private const string assetName = "InAppProducts";
	private const string subPath = "Settings/";
	private static InAppProducts _instance;
	
	/// <summary>
	/// Store id cache, filled by GetInAppProductIds and kept as long as it is non-empty.
	/// </summary>
	private List<string> __iapProductIds;

	[Serializable]
	protected class ProductInfo {
		public string productId;
		[InspectorTooltip("Если isFree, ТО ПРОДУКТ НЕ РЕГИСТРИРУЕМ в iTunesConnect или GooglePlay!")]
		public bool isFree;
		/// <summary>
		/// Not serialized, so it starts false on each load and holds only what
		/// UpdateBoughtProduct(s) set during the run.
		/// </summary>
		[NonSerialized, InspectorHidePrimary]
		public bool isBought;
	}

	// PRIVATE SETTINGS

	[InspectorOrder(1), InspectorMargin(20), InspectorHeader("Список единичных продуктов"), SerializeField, ShowInInspector]
	private List<ProductInfo> _products = null;
	[InspectorOrder(2), ShowInInspector, SerializeField, InspectorComment(CommentType.Warning, "Оптовая покупка через InApp")]
	private bool _canIapPurchaseAll;
	[InspectorOrder(2.5), InspectorMargin(20), InspectorHeader("ProductId оптововой покупки (купить все)"), SerializeField, ShowInInspector, InspectorShowIf("_canIapPurchaseAll")]
	private string _productIdPurchaseAll = string.Empty;

	[InspectorDivider, InspectorTooltip("Мин. свободное место(Mb) на устройстве, необходимое для запуска диалога встроеных покупок!"), InspectorOrder(3), InspectorMargin(12)]
	public int minFreeSpace = 15;

	// GET

	public static InAppProducts instance {
		get {
			if (_instance == null) {
				// Loaded once and cached in the static field; the asset name depends on the active
				// platform.
				_instance = MgUnityHelper.CreateFromResources<InAppProducts>(subPath, PrjSettings.GetAssetNameToActivePlatform(assetName), ".asset");
			}
			return _instance;
		}
	}
	
	[Obsolete("use InAppProducts.instance")]
	public static InAppProducts Instance {
		get { 
			return instance; 
		}
	}

	public bool CanIapPurchaseAll { 
		get { return _canIapPurchaseAll; }
	}

	public string ProductIdPurchaseAll { 
		get { return _productIdPurchaseAll; }
	}

	// PUBLIC 
	
	public bool GetUnlock(string productId) {
		// A Full build unlocks everything, even an empty or unknown productId.
		if (AppSettings.instance.appInfo.activeAppType == MageAppType.Full) {
			return true;
		}
		if (string.IsNullOrEmpty(productId)) {
			return false;
		}
		if (_products != null) {
			// The first entry with a matching id decides; an unknown id stays locked.
			foreach (var item in _products) {
				if (item.productId == productId) {
					return item.isFree || item.isBought;
				}
			}
		}
		return false;
	}
	
	public List<string> GetInAppProductIds() {
		if (__iapProductIds == null) {
			__iapProductIds = new List<string>(_products != null ? _products.Count : 0);
		}
		// Built only while empty, so when nothing qualifies the scan repeats on each call.
		// Example: purchase-all "all" plus entries a (paid) and b (free) gives ["all", "a"].
		if (__iapProductIds.Count < 1) {
			if (_canIapPurchaseAll && !string.IsNullOrEmpty(_productIdPurchaseAll)) {
				__iapProductIds.Add(_productIdPurchaseAll);
			}
			if (_products != null) {
				foreach (var item in _products) {
					if (!item.isFree) {
						__iapProductIds.Add(item.productId);
					}
				}
			}
		}		
		// A copy, so callers cannot change the cache.
		return new List<string>(__iapProductIds);
	}
	
	public void UpdateBoughtProduct(string productId) {
		if (_products == null) { return; }
		// Purchase-all marks every entry bought, free ones included; any other id marks only the
		// first entry with that id.
		if (_canIapPurchaseAll && !string.IsNullOrEmpty(_productIdPurchaseAll) && productId == _productIdPurchaseAll) {
			for (int i = 0; i < _products.Count; i++) {
				_products[i].isBought = true;
			}
		} else {
			for (int i = 0; i < _products.Count; i++) {
				if (_products[i].productId == productId) {
					_products[i].isBought = true;
					break;
				}
			}
		}
	}

	public int GetCountBoughtProducts() {
		if (_products == null) { return 0; }
		int cnt = 0;
		for (int i = 0; i < _products.Count; i++) {
			if (_products[i].isBought) {
				cnt++;
			}
		}
		return cnt;
	}
	
	public void UpdateBoughtProducts(List<string> productIds) {
		if (_products == null) { return; }
		// If the list holds the purchase-all id, every entry is marked and the other ids are not
		// looked at.
		if (_canIapPurchaseAll && !string.IsNullOrEmpty(_productIdPurchaseAll) && productIds.Exists(p => p == _productIdPurchaseAll)) {
			UpdateBoughtProduct(_productIdPurchaseAll);
		} else {
			foreach (var item in _products) {
				if (productIds.Exists(p => p == item.productId)) {
					item.isBought = true;
				}
			}
		}		
	}
}
