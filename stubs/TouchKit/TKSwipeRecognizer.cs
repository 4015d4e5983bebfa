// Stand-in for prime31's TouchKit: a swipe, a touch that travels at least minimumDistanceCm along one of
// the directions to detect within timeToSwipe seconds; recognised, as in TouchKit, on the move that meets
// these criteria (so before a pan on the same touch ends), else when the touch ends.
using System;
using System.Collections.Generic;
using UnityEngine;

[Flags]
public enum TKSwipeDirection
{
	Left = 1 << 0,
	Right = 1 << 1,
	Up = 1 << 2,
	Down = 1 << 3,
	Horizontal = Left | Right
}

public class TKSwipeRecognizer : TKAbstractGestureRecognizer
{
	public event Action<TKSwipeRecognizer> gestureRecognizedEvent;

	public float timeToSwipe = 0.5f;
	/// <summary>Centimetres per second of the last swipe.</summary>
	public float swipeVelocity { get; private set; }
	public TKSwipeDirection completedSwipeDirection { get; private set; }

	TKSwipeDirection _swipesToDetect;
	float _minimumDistanceCm;
	float _startTime;
	Vector2 _startPoint;

	public TKSwipeRecognizer(TKSwipeDirection swipesToDetect, float minimumDistanceCm, float timeToSwipe)
	{
		_swipesToDetect = swipesToDetect;
		_minimumDistanceCm = minimumDistanceCm;
		this.timeToSwipe = timeToSwipe;
	}

	internal override void fireRecognizedEvent()
	{
		if (gestureRecognizedEvent != null)
			gestureRecognizedEvent(this);
	}

	internal override void touchesBegan(List<TKTouch> touches)
	{
		if (state != TKGestureRecognizerState.Possible)
			return;
		_trackingTouches.Add(touches[0]);
		_startTime = Time.time;
		_startPoint = touchLocation();
		state = TKGestureRecognizerState.Began;
	}

	internal override void touchesMoved(List<TKTouch> touches)
	{
		if (state == TKGestureRecognizerState.Began && Time.time - _startTime > timeToSwipe)
			state = TKGestureRecognizerState.FailedOrEnded;
		else if (state == TKGestureRecognizerState.Began && pixelsToCm((touchLocation() - _startPoint).magnitude) >= _minimumDistanceCm)
			touchesEnded(touches);
	}

	internal override void touchesEnded(List<TKTouch> touches)
	{
		if (state != TKGestureRecognizerState.Began)
			return;
		float elapsed = Time.time - _startTime;
		Vector2 delta = touchLocation() - _startPoint;
		float distanceCm = pixelsToCm(delta.magnitude);
		TKSwipeDirection dir;
		if (Mathf.Abs(delta.x) >= Mathf.Abs(delta.y))
			dir = delta.x < 0f ? TKSwipeDirection.Left : TKSwipeDirection.Right;
		else
			dir = delta.y < 0f ? TKSwipeDirection.Down : TKSwipeDirection.Up;
		if (elapsed > timeToSwipe || distanceCm < _minimumDistanceCm || (dir & _swipesToDetect) == 0) {
			state = TKGestureRecognizerState.FailedOrEnded;
			return;
		}
		completedSwipeDirection = dir;
		swipeVelocity = distanceCm / Mathf.Max(elapsed, 1f / 60f);
		state = TKGestureRecognizerState.Recognized;
	}
}
