// Stand-in for the Unity engine (UnityEngine): Input, fed by the host (one pointer that is touch 0 and mouse button 0; keys), Touch, TouchPhase, KeyCode.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// One pointer serves as both touch 0 and mouse button 0, so touchCount never exceeds 1, while
	/// Unity reports every finger. The host queues pointer events and keys, and BeginFrame turns
	/// them into this frame's state.
	/// </summary>
	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 rawPosition { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Escape = 27,
		Space = 32,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		Menu = 319
	}

	public static partial class Input
	{
		enum EventKind { Down, Move }
		struct PointerEvent { public EventKind kind; public Vector2 pos; }

		static readonly Queue<PointerEvent> s_Events = new Queue<PointerEvent>();
		static Vector2 s_Pos, s_PrevPos;
		static bool s_Held, s_DownThisFrame, s_UpThisFrame;
		static bool s_TouchActive;
		static TouchPhase s_Phase;

		static readonly List<KeyCode> s_PendingKeys = new List<KeyCode>();
		static readonly HashSet<KeyCode> s_KeysHeld = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_KeysDown = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_KeysUp = new HashSet<KeyCode>();

		public static bool multiTouchEnabled { get; set; } = true;

		// --- the host's side ---

		internal static void QueuePointer(int kind, float x, float y)
		{
			s_Events.Enqueue(new PointerEvent { kind = (EventKind)kind, pos = new Vector2(x, y) });
		}

		internal static void QueueKey(KeyCode key) { s_PendingKeys.Add(key); }

		/// <summary>Applies the host's events: moves up to the next press or release, which is the one change of this frame.</summary>
		internal static void BeginFrame()
		{
			// A queued key reads as down and held for one frame and as released the next unless
			// queued again; Unity keeps a key held until it is let go.
			HashSet<KeyCode> prev = new HashSet<KeyCode>(s_KeysHeld);
			s_KeysDown.Clear();
			s_KeysHeld.Clear();
			s_KeysUp.Clear();
			foreach (KeyCode k in s_PendingKeys) {
				s_KeysDown.Add(k);
				s_KeysHeld.Add(k);
			}
			s_PendingKeys.Clear();
			foreach (KeyCode k in prev)
				if (!s_KeysHeld.Contains(k))
					s_KeysUp.Add(k);

			s_DownThisFrame = s_UpThisFrame = false;
			if (s_TouchActive && (s_Phase == TouchPhase.Ended || s_Phase == TouchPhase.Canceled))
				s_TouchActive = false;
			s_PrevPos = s_Pos;
			bool changed = false;
			while (s_Events.Count > 0 && !changed) {
				PointerEvent e = s_Events.Peek();
				if (e.kind == EventKind.Move) {
					s_Events.Dequeue();
					s_Pos = e.pos;
					continue;
				}
				if (e.kind == EventKind.Down) {
					if (s_Held) {
						s_Events.Dequeue();
						s_Pos = e.pos;
						continue;
					}
					s_Events.Dequeue();
					s_Pos = s_PrevPos = e.pos;
					s_Held = s_DownThisFrame = true;
					s_TouchActive = true;
					s_Phase = TouchPhase.Began;
					changed = true;
				} else {
					s_Events.Dequeue();
					if (!s_Held)
						continue;
					s_Held = false;
					s_UpThisFrame = true;
					s_Phase = TouchPhase.Ended;
					changed = true;
				}
			}
			if (!changed && s_TouchActive)
				s_Phase = s_Pos != s_PrevPos ? TouchPhase.Moved : TouchPhase.Stationary;
		}

		internal static void Reset()
		{
			s_Events.Clear();
			s_Pos = s_PrevPos = Vector2.zero;
			s_Held = s_DownThisFrame = s_UpThisFrame = s_TouchActive = false;
			s_PendingKeys.Clear();
			s_KeysHeld.Clear();
			s_KeysDown.Clear();
			s_KeysUp.Clear();
			multiTouchEnabled = true;
		}

		// --- mouse ---

		/// <summary>Screen pixels, origin bottom left.</summary>
		public static Vector3 mousePosition { get { return new Vector3(s_Pos.x, s_Pos.y, 0f); } }

		/// <summary>
		/// Only button 0 is reported; Unity also reports the other mouse buttons.
		/// </summary>
		public static bool GetMouseButton(int button) { return button == 0 && s_Held; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && s_DownThisFrame; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && s_UpThisFrame; }

		// --- touches ---

		public static int touchCount { get { return s_TouchActive ? 1 : 0; } }

		public static Touch GetTouch(int index)
		{
			if (index != 0 || !s_TouchActive)
				throw new ArgumentException("Index out of bounds.");
			return new Touch {
				fingerId = 0,
				position = s_Pos,
				rawPosition = s_Pos,
				deltaPosition = s_Pos - s_PrevPos,
				deltaTime = Time.unscaledDeltaTime,
				tapCount = 1,
				phase = s_Phase
			};
		}

		// --- keys ---

		public static bool GetKeyUp(KeyCode key) { return s_KeysUp.Contains(key); }

		/// <summary>For the rest of this frame no key or button reads as pressed, pressed down or released.</summary>
		public static void ResetInputAxes()
		{
			s_KeysDown.Clear();
			s_KeysUp.Clear();
			s_KeysHeld.Clear();
			s_DownThisFrame = s_UpThisFrame = false;
		}
	}
}
