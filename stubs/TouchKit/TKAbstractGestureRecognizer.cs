// Stand-in for prime31's TouchKit: the base of the gesture recognisers and their states.
using System.Collections.Generic;
using UnityEngine;

public enum TKGestureRecognizerState
{
	Possible,
	Began,
	FailedOrEnded,
	RecognizedAndStillRecognizing,
	Recognized,
	// a finished discrete gesture (a tap, a swipe) is Recognized; callers name it either way
	Ended = Recognized
}

public abstract class TKAbstractGestureRecognizer
{
	public bool enabled = true;
	/// <summary>When set, a touch is tracked only if it begins inside this frame.</summary>
	public TKRect? boundaryFrame = null;

	protected List<TKTouch> _trackingTouches = new List<TKTouch>();
	TKGestureRecognizerState _state = TKGestureRecognizerState.Possible;

	public TKGestureRecognizerState state {
		get { return _state; }
		set {
			_state = value;
			if (_state == TKGestureRecognizerState.Recognized || _state == TKGestureRecognizerState.RecognizedAndStillRecognizing)
				fireRecognizedEvent();
			if (_state == TKGestureRecognizerState.Recognized || _state == TKGestureRecognizerState.FailedOrEnded)
				reset();
		}
	}

	/// <summary>Where the tracked touches are (their mean), in screen pixels.</summary>
	public Vector2 touchLocation()
	{
		if (_trackingTouches.Count == 0)
			return Vector2.zero;
		Vector2 sum = Vector2.zero;
		foreach (var t in _trackingTouches)
			sum += t.position;
		return sum / _trackingTouches.Count;
	}

	internal void recognizeTouches(List<TKTouch> touches)
	{
		if (!enabled)
			return;
		var began = new List<TKTouch>();
		var moved = new List<TKTouch>();
		var ended = new List<TKTouch>();
		foreach (var t in touches) {
			switch (t.phase) {
			case TouchPhase.Began:
				if (!boundaryFrame.HasValue || boundaryFrame.Value.contains(t.position))
					began.Add(t);
				break;
			case TouchPhase.Moved:
			case TouchPhase.Stationary:
				if (_trackingTouches.Contains(t))
					moved.Add(t);
				break;
			default:
				if (_trackingTouches.Contains(t))
					ended.Add(t);
				break;
			}
		}
		if (began.Count > 0)
			touchesBegan(began);
		if (moved.Count > 0)
			touchesMoved(moved);
		if (ended.Count > 0)
			touchesEnded(ended);
	}

	protected virtual void reset()
	{
		_trackingTouches.Clear();
		_state = TKGestureRecognizerState.Possible;
	}

	internal abstract void fireRecognizedEvent();
	internal abstract void touchesBegan(List<TKTouch> touches);
	internal virtual void touchesMoved(List<TKTouch> touches) { }
	internal abstract void touchesEnded(List<TKTouch> touches);

	protected static float pixelsToCm(float pixels)
	{
		return pixels / TouchKit.instance.ScreenPixelsPerCm;
	}
}
