/*
 * Fades a plane's material alpha in fixed-step ticks after MgCommonUtils.SetObjectPlane places it
 * before a camera. StartPlaneFader instantiates the prefab from Resources and keeps it in the
 * static instance. Start launches a coroutine that calls faderBackAction after a wait, and then
 * begins the fade. FixedUpdate steps the alpha, and in FadeBoth mode the first half swaps the
 * start and end alpha and runs again. LateUpdate destroys the object once the applied pass ends,
 * if autoDestroy is set.
 */
using UnityEngine;
using System.Collections;
using System;

public class MgPlaneFader : MonoBehaviour {
	public PlaneFaderEffect fadeEffect = PlaneFaderEffect.FadeBoth;
	public Camera workCamera;

	public float planeZ = 0.1f;

	public float endAlpha = 0.85f;

	public int frameCount = 60;
	public int frameDelay = 20;
	public float speed = 1f;
	public float startAlpha = 0.0f;

	public bool autoDestroy = true;
	public bool isBackAction = true;
	public Action<MonoBehaviour> faderBackAction;

	private bool _halfEffect = true;
	private bool _isApply;
	
	private bool _noEffect = true;
	private float _duration;
	private float _delta;
	private float _endAlpha = 1.0f;
	private float _startAlpha;
	private float _alpha;
	private int _delay;

	private Renderer _renderer;
	private bool _hasColor;

	private IEnumerator DoBackgroundAction()
	{
		if(!isBackAction) {
			yield break;
		}

		// frameCount is taken at 60 per second and scaled by speed, halved unless FadeBoth, and
		// floored at 0.1 s. For example, 60 frames at speed 1 gives 1 s for FadeBoth and 0.5 s
		// otherwise.
		float wait = frameCount / (speed * 60f);
		if(fadeEffect != PlaneFaderEffect.FadeBoth) {
			wait *= 0.5f;
		}

		if(wait < 0.1f) {
			wait = 0.1f;
		}

		yield return new WaitForSeconds(wait);

		if(faderBackAction != null) {
			faderBackAction (this);
		}
	}

	public static GameObject instance = null;
	public static void StartPlaneFader(Action<MonoBehaviour> faderBackAction = null)
	{
		var obj = Resources.Load( "UI/Effects/planeFader" ) as GameObject;
		if( obj )
		{
			instance = Instantiate( obj ) as GameObject;
			if(faderBackAction != null) {
				instance.GetComponent<MgPlaneFader>().faderBackAction += faderBackAction;
			}
		}
	}

	private void _SetTransparent(float alpha)
	{
		if (_hasColor) {
			Color _c = _renderer.material.color;
			_c.a = alpha;
			_renderer.material.color = _c;
		}
	}

	/// <summary>
	/// _isApply marks the pass after which LateUpdate may destroy the object. A single-direction
	/// effect sets it at once; FadeBoth sets it only on the second half, which first waits
	/// frameDelay ticks.
	/// </summary>
	private void DoApplyEffect()
	{
		if(!_noEffect) {
			return;
		}

		if (fadeEffect != PlaneFaderEffect.FadeBoth) {
			_isApply = true;
		} else {
			if (!_halfEffect) {
				_delay = frameDelay;
				_isApply = true;
			}
		}

		_noEffect = false;
		_duration = frameCount / (speed * 60f);
		_endAlpha = endAlpha;
		_startAlpha = startAlpha;
		_alpha = _startAlpha;
		// Per-tick step: with fixedDeltaTime 0.02, speed 1 and a duration of 1 s, the step is
		// 0.02, so 0 to 0.85 takes about 43 ticks.
		_delta = Time.fixedDeltaTime * speed / _duration;
		
		if (_startAlpha > _endAlpha) {
			_delta *= -1;
		}
	}
	
	void Awake() 
	{
		if (workCamera == null) {
			workCamera = Camera.main;
		}

		MgCommonUtils.SetObjectPlane (gameObject, true, workCamera, planeZ);

		_renderer = GetComponent<Renderer> ();
		if (_renderer != null && _renderer.material != null) {
			_hasColor = _renderer.material.HasProperty ("_Color");
		}
	}
	
	void Start() 
	{
		StartCoroutine (DoBackgroundAction());

		DoApplyEffect();
	}
	
	void FixedUpdate () 
	{
		if(_noEffect) {
			return;
		}

		if (_delay > 0) {
			_delay--;
			return;
		}

		_SetTransparent (_alpha);

		if(_delta < 0f? (_endAlpha - _alpha) >= 0f: (_endAlpha - _alpha) <= 0f) {
			_SetTransparent (_endAlpha);
			_noEffect = true;

			// The public fields are swapped so that the second half fades back; after one FadeBoth
			// run they stay swapped.
			if (fadeEffect == PlaneFaderEffect.FadeBoth && _halfEffect) {
				float t = startAlpha;
				startAlpha = endAlpha;
				endAlpha = t;
				_halfEffect = false;
				DoApplyEffect();
			} else {
				MgCommonUtils.SetObjectPlane(gameObject, false, workCamera, 0.5f);
			}
		}
		else {
			_alpha += _delta;
		}
	}

	void LateUpdate()
	{
		if(autoDestroy) {
			if(_noEffect && _isApply) {
				Destroy(gameObject);
				instance = null;
			}
		}
	}
}
