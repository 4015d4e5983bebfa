// Stand-in for the device's app store billing (Google Play / App Store in-app purchases).
// It answers unpaid: nobody pays here, so a purchase fails and a restore returns nothing,
// unless a test itself has called MarkBought for a product (then the store knows it as owned).
using System;
using System.Collections.Generic;

public static class Billing
{
	static readonly List<string> _owned = new List<string>();

	/// <summary>For tests only: the store now holds this product as bought by the user.</summary>
	public static void MarkBought(string productId)
	{
		if (!_owned.Contains(productId))
			_owned.Add(productId);
	}

	/// <summary>For tests only: the store forgets every product marked bought.</summary>
	public static void Reset()
	{
		_owned.Clear();
	}

	/// <summary>Asks to buy a product: done(productId, success, error).</summary>
	public static void Purchase(string productId, Action<string, bool, string> done)
	{
		bool owned = !string.IsNullOrEmpty(productId) && _owned.Contains(productId);
		Console.WriteLine("Billing Purchase " + productId + (owned ? " owned" : " unpaid"));
		done(productId, owned, owned ? null : "payment not completed");
	}

	/// <summary>Asks for the products the user has bought before: done(productIds, success, error).</summary>
	public static void Restore(Action<List<string>, bool, string> done)
	{
		done(new List<string>(_owned), true, null);
	}
}
