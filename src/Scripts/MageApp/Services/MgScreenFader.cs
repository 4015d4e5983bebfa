/*
 * Fades the material alpha of a plane placed in front of Camera.main. Fading starts a lerp from
 * the current alpha towards 0 for In or towards 1 for the other modes. Update advances the lerp
 * over the duration, and Finish clears FadingView, broadcasts the end and, after In, destroys the
 * object.
 */
using UnityEngine;
using Mage.Effects;

/// <summary>
/// Fade runner of the UI/MgScreenFader prefab (MgScreenFaderController): the plane in front of the camera
/// goes dark (Out, OutContinued) or clears (In) over fadingParams.duration; after In it goes away.
/// </summary>
public class MgScreenFader : MonoBehaviour {

	/// <summary>
	/// Distance beyond the camera's near clip plane where the screen-fitted plane is put.
	/// </summary>
	public float planeZ = 0.05f;

	private FadingParams _fadingParams;
	private Renderer _renderer;
	/// <summary>
	/// The first Fading starts from the far end of its fade, so In starts at 1 and Out at 0. Later
	/// fades start from the current alpha.
	/// </summary>
	private float _alpha = -1f; // not shown yet
	private float _fromAlpha;
	private float _toAlpha;
	private float _time;
	private bool _isFading;

	#region public methods

	public void Fading(FadingParams fadingParams)
	{
		_fadingParams = fadingParams;

		Camera workCamera = Camera.main;
		if (workCamera != null) {
			MgCommonUtils.SetObjectPlane (gameObject, true, workCamera, planeZ);
		}

		bool fadeIn = _fadingParams.mode == MageAppFadingMode.In;
		if (_alpha < 0f) {
			_alpha = fadeIn ? 1f : 0f;
		}
		// Starting from the current alpha lets a new fade reverse one in progress without a jump.
		// For example, an Out stopped at 0.4 followed by In lerps from 0.4 to 0.
		_fromAlpha = _alpha;
		_toAlpha = fadeIn ? 0f : 1f;
		_time = 0f;
		_isFading = true;
		SetAlpha (_alpha);

		if (Messenger.eventTable.ContainsKey (AppState.EventTypes.uiStartScreenFading)) {
			Messenger.Broadcast (AppState.EventTypes.uiStartScreenFading, _fadingParams.mode);
		}

		// A zero or negative duration finishes at once, so Update never divides by it.
		if (_fadingParams.duration <= 0f) {
			Finish ();
		}
	}

	#endregion

	#region private methods

	void SetAlpha(float alpha)
	{
		_alpha = alpha;
		// Alpha is written only when the material has _Color; otherwise only _alpha changes.
		if (_renderer != null && _renderer.material != null && _renderer.material.HasProperty ("_Color")) {
			Color c = _renderer.material.color;
			c.a = alpha;
			_renderer.material.color = c;
		}
	}

	void Finish()
	{
		_isFading = false;
		SetAlpha (_toAlpha);

		MageAppFadingMode mode = _fadingParams.mode;
		// OutContinued keeps FadingView set until a later fade clears it. The flag is also left
		// set when isAutoSetUIViewMode is false.
		if (mode != MageAppFadingMode.OutContinued && _fadingParams.isAutoSetUIViewMode) {
			GlobalSingletonBehaviour<AppState>.instance.UIViewMode &= ~MageAppUIViewMode.FadingView;
		}

		if (Messenger.eventTable.ContainsKey (AppState.EventTypes.uiEndScreenFading)) {
			Messenger.Broadcast (AppState.EventTypes.uiEndScreenFading, mode);
		}

		// Only In destroys the fader; after Out the opaque plane stays in place for the next
		// Fading call.
		if (mode == MageAppFadingMode.In) {
			Destroy (gameObject);
		}
	}

	#endregion

	#region MonoBehaviour

	void Awake()
	{
		_renderer = GetComponent<Renderer> ();
	}

	void Update()
	{
		if (!_isFading) {
			return;
		}

		_time += Time.deltaTime;
		// For example, duration 0.5 and _time 0.2 give t 0.4, so an Out from 0 sets alpha 0.4.
		float t = Mathf.Clamp01 (_time / _fadingParams.duration);
		SetAlpha (Mathf.Lerp (_fromAlpha, _toAlpha, t));
		if (t >= 1f) {
			Finish ();
		}
	}

	#endregion
}
