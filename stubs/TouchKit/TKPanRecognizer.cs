// Stand-in for prime31's TouchKit: a pan, recognised once the touch has moved far enough and reported
// on every later move (deltaTranslation in pixels since the last report) until the touch ends.
using System;
using System.Collections.Generic;
using UnityEngine;

public class TKPanRecognizer : TKAbstractGestureRecognizer
{
	public event Action<TKPanRecognizer> gestureRecognizedEvent;
	public event Action<TKPanRecognizer> gestureCompleteEvent;

	public Vector2 deltaTranslation;

	float _minDistanceToPanCm;
	float _totalDeltaMovementInCm;
	Vector2 _previousLocation;

	public TKPanRecognizer(float minPanDistanceCm = 0.5f)
	{
		_minDistanceToPanCm = minPanDistanceCm;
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
		// This stub tracks only the first touch. TouchKit's pan recogniser can track several
		// touches, up to its maximumNumberOfTouches.
		_trackingTouches.Add(touches[0]);
		_previousLocation = touchLocation();
		_totalDeltaMovementInCm = 0f;
		deltaTranslation = Vector2.zero;
		state = TKGestureRecognizerState.Began;
	}

	internal override void touchesMoved(List<TKTouch> touches)
	{
		if (state != TKGestureRecognizerState.Began && state != TKGestureRecognizerState.RecognizedAndStillRecognizing)
			return;
		Vector2 current = touchLocation();
		if (current == _previousLocation)
			return;
		deltaTranslation = current - _previousLocation;
		_previousLocation = current;
		if (state == TKGestureRecognizerState.Began) {
			_totalDeltaMovementInCm += pixelsToCm(deltaTranslation.magnitude);
			if (_totalDeltaMovementInCm >= _minDistanceToPanCm)
				state = TKGestureRecognizerState.RecognizedAndStillRecognizing;
		} else {
			state = TKGestureRecognizerState.RecognizedAndStillRecognizing;
		}
	}

	internal override void touchesEnded(List<TKTouch> touches)
	{
		if (state == TKGestureRecognizerState.RecognizedAndStillRecognizing && gestureCompleteEvent != null)
			gestureCompleteEvent(this);
		state = TKGestureRecognizerState.FailedOrEnded;
	}
}
