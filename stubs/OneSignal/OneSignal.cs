// Stand-in for the OneSignal push notification SDK for Unity (OneSignal 1.x: Init with a
// NotificationReceived handler). No service is contacted: the host delivers a notification
// with DeliverNotification (the example's `push MESSAGE`).
using System;
using System.Collections.Generic;

public static class OneSignal
{
	public delegate void NotificationReceived(string message, Dictionary<string, object> additionalData, bool isActive);

	static NotificationReceived notificationDelegate;

	public static string appId { get; private set; }
	public static string googleProjectNumber { get; private set; }
	public static bool inAppAlertNotification { get; private set; } = true;
	public static bool notificationsWhenActive { get; private set; } = true;

	public static void Init(string appId, string googleProjectNumber, NotificationReceived inNotificationDelegate)
	{
		OneSignal.appId = appId;
		OneSignal.googleProjectNumber = googleProjectNumber;
		notificationDelegate = inNotificationDelegate;
	}

	public static void EnableInAppAlertNotification(bool enable)
	{
		inAppAlertNotification = enable;
	}

	public static void EnableNotificationsWhenActive(bool enable)
	{
		notificationsWhenActive = enable;
	}

	/// <summary>For the host: a notification arrives (isActive: the app is in the foreground).
	/// False when OneSignal was not initialised.</summary>
	public static bool DeliverNotification(string message, Dictionary<string, object> additionalData = null, bool isActive = true)
	{
		if (notificationDelegate == null)
			return false;
		if (!isActive || notificationsWhenActive)
			Console.WriteLine("Notification " + message); // what the device shows in its notification bar
		notificationDelegate(message, additionalData ?? new Dictionary<string, object>(), isActive);
		return true;
	}

	/// <summary>For tests: forget the initialisation.</summary>
	public static void Reset()
	{
		notificationDelegate = null;
		appId = googleProjectNumber = null;
		inAppAlertNotification = notificationsWhenActive = true;
	}
}
