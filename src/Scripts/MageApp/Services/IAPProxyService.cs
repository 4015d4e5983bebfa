using System.Collections.Generic;

/// <summary>In-app purchases service (start-up form): the settings and the products to offer</summary>
public class IAPProxyService : GlobalSingletonBehaviour<IAPProxyService> {

	AppSettings.IAPSettings _iapSettings;
	List<string> _productIds;

	protected override void DoAwake()
	{
		base.DoAwake ();

		_iapSettings = AppSettings.instance.IAP;
		_productIds = InAppProducts.instance.GetInAppProductIds ();
	}
}
