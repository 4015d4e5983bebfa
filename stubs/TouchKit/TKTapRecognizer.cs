// Stand-in for prime31's TouchKit: a tap, a touch that ends soon enough and near enough to where it began.
using System;
using System.Collections.Generic;
using UnityEngine;

public class TKTapRecognizer : TKAbstractGestureRecognizer
{
	public event Action<TKTapRecognizer> gestureRecognizedEvent;

	float _maxDurationForTapConsideration = 0.5f;
	float _maxDeltaMovementForTapConsiderationCm = 1f;
	float _touchBeganTime;
	Vector2 _startLocation;

	public TKTapRecognizer() : this(0.5f, 1f) { }

	public TKTapRecognizer(float maxDurationForTapConsideration, float maxDeltaMovementForTapConsiderationCm)
	{
		_maxDurationForTapConsideration = maxDurationForTapConsideration;
		_maxDeltaMovementForTapConsiderationCm = maxDeltaMovementForTapConsiderationCm;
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
		// Only the first touch is tracked and a single tap is recognised; TouchKit's own
		// recogniser also checks numberOfTouchesRequired and numberOfTapsRequired, which this stub
		// lacks.
		_trackingTouches.Add(touches[0]);
		_touchBeganTime = Time.time;
		_startLocation = touches[0].position;
		state = TKGestureRecognizerState.Began;
	}

	internal override void touchesMoved(List<TKTouch> touches)
	{
		if (state != TKGestureRecognizerState.Began)
			return;
		if (pixelsToCm((touchLocation() - _startLocation).magnitude) > _maxDeltaMovementForTapConsiderationCm)
			state = TKGestureRecognizerState.FailedOrEnded;
	}

	internal override void touchesEnded(List<TKTouch> touches)
	{
		if (state != TKGestureRecognizerState.Began)
			return;
		bool inTime = Time.time <= _touchBeganTime + _maxDurationForTapConsideration;
		bool near = pixelsToCm((touchLocation() - _startLocation).magnitude) <= _maxDeltaMovementForTapConsiderationCm;
		state = inTime && near ? TKGestureRecognizerState.Recognized : TKGestureRecognizerState.FailedOrEnded;
	}
}
