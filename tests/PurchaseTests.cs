/*
 * Drives the purchase, full-version offer, cross-promotion and push-notification flows in scene 2.
 * Each flow is driven by tapping named objects, answering the parental gate with Gate, and
 * capturing console output with Output. These helpers come from UITests through using static.
 * Messenger listeners record which events a flow broadcasts and in what order. StartWith restarts
 * the app with settings changed before scene 0 reads them, and tests that change static settings,
 * fake billing or installed packages restore them in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static UITests;

/// <summary>Purchases, the full-version offer, cross-promotion, push notifications, through scene 2.</summary>
public class PurchaseTests
{
	/// <summary>
	/// This is the product id that the lock_red object unlocks, as RestoredProductOpensItsLocks
	/// shows.
	/// </summary>
	const string Red = "com.melrovik.drawing.mi.red";

	/// <summary>Starts the app as Program.Start does, with its settings changed before scene 0 reads them.</summary>
	static void StartWith(Action<AppSettings> change)
	{
		Host.Reset();
		// Clearing the event table drops listeners added by earlier tests, so they cannot fire
		// here.
		Messenger.eventTable.Clear();
		// Each start gets its own folder under the temp path, so no stored purchase or choice from
		// another run is read.
		Application.persistentDataPath = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "mi-tests", Guid.NewGuid().ToString("N"))).FullName;
		change(AppSettings.instance);
		Scenes.Register();
		SceneManager.LoadScene(0);
		Host.Frame();
	}

	static GameObject View(string name, string child) { return GameObject.Find(name).FindChild(child); }

	[Fact]
	public void LockedItemAsksToBeBoughtAndStaysLocked()
	{
		Scene2();
		var heard = new List<string>();
		Messenger.AddListener(AppState.EventTypes.iapBeforeCreateUIView, () => heard.Add("before"));
		Messenger.AddListener(AppState.EventTypes.iapCancelCreateUIView, () => heard.Add("cancel"));
		Messenger.AddListener<string, GameObject>(AppState.EventTypes.iapCreateUIView, (id, parent) => heard.Add("create " + id));
		Messenger.AddListener<IAPAction, string, bool, string>(AppState.EventTypes.iapActionComplete, (a, id, ok, e) => heard.Add(a + " " + ok));
		Messenger.AddListener<bool>(AppState.EventTypes.iapAfterCloseUIView, refreshed => heard.Add("closed " + refreshed));
		// Tap the lock, then pass the gate.
		Tap("lock_red");
		Gate(true);
		Assert.True(AppState.instance.IsShowInAppUIView);
		// The faked billing reports the purchase as unpaid.
		Assert.Contains("Billing Purchase " + Red + " unpaid", Output(() => Tap(View("InAppUIViewControl", "Purchase"))));
		Tap(View("InAppUIViewControl", "Close"));
		Assert.Null(GameObject.Find("InAppUIViewControl"));
		Tap("lock_orange");
		// A failed gate makes the second lock broadcast only before and cancel.
		Gate(false);
		// The sequence is the first lock's full open, purchase and close, followed by the second
		// lock's start and cancel.
		Assert.Equal(new[] { "before", "create " + Red, "Purchase False", "Close True", "closed False", "before", "cancel" }, heard);
		Assert.NotNull(GameObject.Find("lock_red"));
		Assert.False(InAppProducts.instance.GetUnlock(Red));
	}

	[Fact]
	public void RestoredProductOpensItsLocks()
	{
		Scene2();
		string unlocked = null;
		Messenger.AddListener<string, GameObject>(AppState.EventTypes.iapUnlockProductComplete, (id, button) => unlocked = id + " " + button.name);
		try {
			// Restore finds the faked purchase. The finally block resets billing so later tests
			// see the product unbought again.
			Billing.MarkBought(Red);
			Tap("lock_red");
			Gate(true);
			Tap(View("InAppUIViewControl", "Restore"));
			Assert.Equal(Red + " lock_red", unlocked);
			Assert.True(InAppProducts.instance.GetUnlock(Red));
			Assert.Null(GameObject.Find("lock_red"));
			Assert.Null(GameObject.Find("chain_red"));
			// Only the red product's lock and chain go; the orange lock belongs to another
			// product.
			Assert.NotNull(GameObject.Find("lock_orange"));
			Assert.Null(GameObject.Find("InAppUIViewControl"));
		} finally {
			Billing.Reset();
		}
	}

	[Fact]
	public void FullVersionOfferOpensTheStoreOrTheInstalledApp()
	{
		try {
			// With in-app purchases turned off, locked items offer the full version instead.
			StartWith(s => s.IAP.enabled = false);
			SceneManager.LoadScene(2);
			Host.Frame();
			bool? shown = null;
			int closed = 0;
			Messenger.AddListener<bool>(AppState.EventTypes.gfvShowUIView, ok => shown = ok);
			Messenger.AddListener(AppState.EventTypes.gfvAfterCloseUIView, () => closed++);
			Tap("lock_red");
			Gate(true);
			Assert.True(shown);
			Assert.True(AppState.instance.IsShowBuyFullVersion);
			string output = Output(() => { Tap(View("GetFullVersionViewControl", "GetFullVersion")); Gate(true); });
			Assert.Contains("OpenURL market://details?id=com.melrovik.drawing.mi.full", output);
			Assert.Null(GameObject.Find("GetFullVersionViewControl"));

			Tap("lock_orange");
			Gate(true);
			// Escape must also close the offer.
			Host.Key(KeyCode.Escape);
			Host.Frames(60);
			Assert.Null(GameObject.Find("GetFullVersionViewControl"));

			// With the full version faked as installed, the button must neither show the gate nor
			// open a store URL.
			AndroidJavaObject.InstalledPackages.Add("com.melrovik.drawing.mi.full");
			Tap("lock_red");
			Gate(true);
			output = Output(() => Tap(View("GetFullVersionViewControl", "GetFullVersion")));
			Assert.False(GateOpen);
			Assert.DoesNotContain("OpenURL", output);
			Assert.Null(GameObject.Find("GetFullVersionViewControl"));
			// The three closings come from the button, Escape and the installed-app path.
			Assert.Equal(3, closed);
			Assert.False(AppState.instance.IsShowUIView);
		} finally {
			AndroidJavaObject.InstalledPackages.Clear();
			AppSettings.instance.IAP.enabled = true;
		}
	}

	[Fact]
	public void CrossPromotionListsTheAppsAndOpensTheirStorePages()
	{
		Scene2();
		Tap("promo");
		Gate(true, 120);
		Assert.True(AppState.instance.IsShowCrossPromotion);
		// Items are sorted top to bottom by world y, so items[0] is the upper one.
		var items = UnityEngine.Object.FindObjectsOfType<CPAppItemInfo>().Where(i => i.name == "AppItem").OrderByDescending(i => i.transform.position.y).ToArray();
		Assert.Equal(2, items.Length);
		Assert.NotEqual(items[0].uriInStore, items[1].uriInStore);
		string output = Output(() => {
			// Passing the gate opens the first item's page, and failing it for the second item
			// opens nothing.
			Tap(items[0].gameObject); Gate(true);
			Tap(items[1].gameObject); Gate(false);
		});
		Assert.Contains("OpenURL " + items[0].uriInStore, output);
		Assert.DoesNotContain("OpenURL " + items[1].uriInStore, output);
		float y = items[0].transform.position.y;
		Vector3 p = ScreenOf(items[1].gameObject);
		// Five 20-pixel moves drag the list 100 screen pixels upward from the second item, and the
		// first item's rise shows the list scrolled.
		Host.PointerDown(p.x, p.y);
		for (int i = 1; i <= 5; i++) {
			Host.PointerMove(p.x, p.y + 20 * i);
			Host.Frame();
		}
		Host.PointerUp();
		Host.Frames(60);
		Assert.True(items[0].transform.position.y > y);
		Host.Key(KeyCode.Escape);
		Host.Frames(30);
		Assert.Null(GameObject.Find("CPUIViewControl"));
		Assert.False(AppState.instance.IsShowUIView);
	}

	[Fact]
	public void PushNotificationIsBroadcastOrTheServiceStops()
	{
		Scene2();
		string heard = null;
		Messenger.AddListener<string, Dictionary<string, object>, bool>(AppState.EventTypes.pnsNotification, (m, data, active) => heard = m + " " + active);
		// The listener receives the message text and the active flag.
		Program.Run("push Hello");
		Assert.Equal("Hello True", heard);

		string appId = AppSettings.instance.PNS.appId;
		try {
			// With an empty app id, the push controller still exists after 360 frames and is gone
			// within 70 more.
			StartWith(s => s.PNS.appId = "");
			Host.Frames(6 * 60);
			Assert.NotNull(GameObject.Find("AppPushController"));
			Host.Frames(70);
			Assert.Null(GameObject.Find("AppPushController"));
		} finally {
			AppSettings.instance.PNS.appId = appId;
		}
	}
}
