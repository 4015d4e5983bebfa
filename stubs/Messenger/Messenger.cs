// Stand-in for the global Messenger event hub (the "Advanced C# messenger" of the Unity wiki):
// listeners are kept per event name and a broadcast calls each of them.
using System;
using System.Collections.Generic;

public static class Messenger
{
	public static Dictionary<string, Delegate> eventTable = new Dictionary<string, Delegate>();

	static void Add(string eventType, Delegate handler)
	{
		Delegate d;
		eventTable.TryGetValue(eventType, out d);
		if (d != null && d.GetType() != handler.GetType())
			throw new ArgumentException(string.Format("Listener of {0} is {1}, not {2}", eventType, d.GetType().Name, handler.GetType().Name));
		eventTable[eventType] = Delegate.Combine(d, handler);
	}

	static void Remove(string eventType, Delegate handler)
	{
		Delegate d;
		// This stub ignores an unknown event. The wiki messenger throws a ListenerException for
		// it.
		if (!eventTable.TryGetValue(eventType, out d))
			return;
		d = Delegate.Remove(d, handler);
		if (d == null)
			eventTable.Remove(eventType);
		else
			eventTable[eventType] = d;
	}

	static T Get<T>(string eventType) where T : Delegate
	{
		Delegate d;
		// With no listeners, this stub gives null and the broadcast does nothing. The wiki
		// messenger, with REQUIRE_LISTENER defined as it ships, throws a BroadcastException.
		if (!eventTable.TryGetValue(eventType, out d))
			return null;
		var t = d as T;
		if (t == null)
			throw new ArgumentException(string.Format("Broadcast of {0} as {1}, but its listeners are {2}", eventType, typeof(T).Name, d.GetType().Name));
		return t;
	}

	public static void AddListener(string eventType, Action handler) { Add(eventType, handler); }
	public static void AddListener<T>(string eventType, Action<T> handler) { Add(eventType, handler); }
	public static void AddListener<T, U>(string eventType, Action<T, U> handler) { Add(eventType, handler); }
	public static void AddListener<T, U, V>(string eventType, Action<T, U, V> handler) { Add(eventType, handler); }
	public static void AddListener<T, U, V, W>(string eventType, Action<T, U, V, W> handler) { Add(eventType, handler); }

	public static void RemoveListener(string eventType, Action handler) { Remove(eventType, handler); }
	public static void RemoveListener<T>(string eventType, Action<T> handler) { Remove(eventType, handler); }
	public static void RemoveListener<T, U>(string eventType, Action<T, U> handler) { Remove(eventType, handler); }
	public static void RemoveListener<T, U, V>(string eventType, Action<T, U, V> handler) { Remove(eventType, handler); }
	public static void RemoveListener<T, U, V, W>(string eventType, Action<T, U, V, W> handler) { Remove(eventType, handler); }

	public static void Broadcast(string eventType) { var d = Get<Action>(eventType); if (d != null) d(); }
	public static void Broadcast<T>(string eventType, T a) { var d = Get<Action<T>>(eventType); if (d != null) d(a); }
	public static void Broadcast<T, U>(string eventType, T a, U b) { var d = Get<Action<T, U>>(eventType); if (d != null) d(a, b); }
	public static void Broadcast<T, U, V>(string eventType, T a, U b, V c) { var d = Get<Action<T, U, V>>(eventType); if (d != null) d(a, b, c); }
	public static void Broadcast<T, U, V, W>(string eventType, T a, U b, V c, W e) { var d = Get<Action<T, U, V, W>>(eventType); if (d != null) d(a, b, c, e); }
	public static void Broadcast<T, U, V, W, X>(string eventType, T a, U b, V c, W e, X f) { var d = Get<Action<T, U, V, W, X>>(eventType); if (d != null) d(a, b, c, e, f); }
}
