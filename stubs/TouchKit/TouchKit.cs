// Stand-in for prime31's TouchKit (gesture recognisers for Unity): the TouchKit object that feeds
// the touches of UnityEngine.Input (or the mouse when no touch is fed) to the added recognisers each frame.
using System.Collections.Generic;
using UnityEngine;

public class TouchKit : MonoBehaviour
{
	const float inchesToCentimeters = 2.54f;

	static TouchKit _instance;

	List<TKAbstractGestureRecognizer> _gestureRecognizers = new List<TKAbstractGestureRecognizer>();
	Dictionary<int, TKTouch> _liveTouches = new Dictionary<int, TKTouch>();
	List<TKTouch> _touches = new List<TKTouch>();
	bool _touchInput;

	public static TouchKit instance {
		get {
			if (_instance == null) {
				var go = new GameObject("TouchKit");
				DontDestroyOnLoad(go);
				_instance = go.AddComponent<TouchKit>();
			}
			return _instance;
		}
	}

	/// <summary>World units of the main camera per screen pixel (one when there is no orthographic main camera).</summary>
	public Vector2 pixelsToUnityUnitsMultiplier {
		get {
			var cam = Camera.main;
			if (cam == null || !cam.orthographic || Screen.height <= 0)
				return Vector2.one;
			float u = 2f * cam.orthographicSize / Screen.height;
			return new Vector2(u, u);
		}
	}

	public float ScreenPixelsPerCm {
		get {
			float dpi = Screen.dpi > 0f ? Screen.dpi : 160f;
			return dpi / inchesToCentimeters;
		}
	}

	public static void addGestureRecognizer(TKAbstractGestureRecognizer recognizer)
	{
		var tk = instance;
		if (!tk._gestureRecognizers.Contains(recognizer))
			tk._gestureRecognizers.Add(recognizer);
	}

	public static void removeGestureRecognizer(TKAbstractGestureRecognizer recognizer)
	{
		if (_instance == null)
			return;
		_instance._gestureRecognizers.Remove(recognizer);
	}

	void Update()
	{
		CollectTouches();
		if (_touches.Count == 0)
			return;
		foreach (var r in new List<TKAbstractGestureRecognizer>(_gestureRecognizers)) {
			if (_gestureRecognizers.Contains(r))
				r.recognizeTouches(_touches);
		}
	}

	// one TKTouch per finger: Began, Moved/Stationary while held, Ended in the frame it is released or gone
	void CollectTouches()
	{
		_touches.Clear();
		var seen = new HashSet<int>();
		if (Input.touchCount > 0 || (_touchInput && _liveTouches.Count > 0)) {
			_touchInput = true;
			for (int i = 0; i < Input.touchCount; i++) {
				Touch t = Input.GetTouch(i);
				seen.Add(t.fingerId);
				Feed(t.fingerId, t.position, t.phase);
			}
		} else {
			_touchInput = false;
			if (Input.GetMouseButton(0) || Input.GetMouseButtonUp(0)) {
				seen.Add(-1);
				TouchPhase phase = Input.GetMouseButtonDown(0) ? TouchPhase.Began
					: Input.GetMouseButtonUp(0) ? TouchPhase.Ended : TouchPhase.Moved;
				Feed(-1, Input.mousePosition, phase);
			}
		}
		foreach (var id in new List<int>(_liveTouches.Keys)) {
			if (!seen.Contains(id))
				Feed(id, _liveTouches[id].position, TouchPhase.Ended);
		}
	}

	void Feed(int fingerId, Vector2 position, TouchPhase phase)
	{
		TKTouch touch;
		if (!_liveTouches.TryGetValue(fingerId, out touch)) {
			if (phase == TouchPhase.Ended || phase == TouchPhase.Canceled)
				return;
			touch = new TKTouch(fingerId);
			touch.position = position;
			phase = TouchPhase.Began;
			_liveTouches[fingerId] = touch;
		} else if (phase == TouchPhase.Began) {
			phase = TouchPhase.Moved;
		}
		touch.deltaPosition = position - touch.position;
		if (phase == TouchPhase.Moved && touch.deltaPosition == Vector2.zero)
			phase = TouchPhase.Stationary;
		touch.position = position;
		touch.phase = phase;
		_touches.Add(touch);
		if (phase == TouchPhase.Ended || phase == TouchPhase.Canceled)
			_liveTouches.Remove(fingerId);
	}
}

/// <summary>One finger as the recognisers see it.</summary>
public class TKTouch
{
	public readonly int fingerId;
	public Vector2 position;
	public Vector2 deltaPosition;
	public TouchPhase phase;

	public TKTouch(int fingerId)
	{
		this.fingerId = fingerId;
	}
}
