/*
 * Forwards push notifications into the app's Messenger events. When the push settings are enabled
 * and have an app id, Start registers the static HandleNotification with OneSignal; it hands each
 * notification to the live singleton, which broadcasts it as pnsNotification. Otherwise the
 * singleton releases itself seven seconds after Start.
 */
using System.Collections.Generic;
using UnityEngine;

public class AppPushController : GlobalSingletonBehaviour<AppPushController>
{
	private static void HandleNotification(string message, Dictionary<string, object> additionalData, bool isActive)
	{
		// The static callback can run when no instance exists, and the notification is then
		// dropped.
		if (GlobalSingletonBehaviour<AppPushController>._instance != null)
		{
			GlobalSingletonBehaviour<AppPushController>._instance.DoNotification(message, additionalData, isActive);
		}
	}

	protected void DoNotification(string message, Dictionary<string, object> additionalData, bool isActive)
	{
		// Broadcasting is skipped when no listener has registered this event type.
		if (Messenger.eventTable.ContainsKey(AppState.EventTypes.pnsNotification))
		{
			Messenger.Broadcast(AppState.EventTypes.pnsNotification, message, additionalData, isActive);
		}
	}

	private void Shutdown()
	{
		GlobalSingletonBehaviour<AppPushController>.Release(false);
	}

	#region Unity engine callback

	private void Start()
	{
		var setting = AppSettings.instance.PNS;
		if (setting.enabled && !string.IsNullOrEmpty(setting.appId))
		{
			OneSignal.Init(setting.appId, setting.googleProjectNumber, HandleNotification);
			OneSignal.EnableInAppAlertNotification(false);
			OneSignal.EnableNotificationsWhenActive(true);
		}
		else
		{
			Invoke("Shutdown", 7f);
		}
	}

	#endregion
}
