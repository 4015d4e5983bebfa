/*
 * Fades the alpha of targetEffect and its child renderers to alphaEnd over a number of frames,
 * always starting from 1 - alphaEnd, while targetInvertedEffect receives the complementary alpha.
 * A fade starts from OnTransparent, which is called directly or through the AE_TransparentEffect
 * Messenger event with an AnimationEvent whose string parameter matches this object's name. Update
 * steps the alpha each frame. With autoZ, the target moves just in front of the main camera during
 * the fade and returns to its original z once the alpha ends at 0.
 */
using UnityEngine;

[AddComponentMenu("Mage/Effects/Transparent")]
public class MgTransparentEffect : MonoBehaviour {
	public bool autoZ = false;
	public GameObject targetEffect;
	public GameObject targetInvertedEffect;
	public bool isApply = true;
	public float speed = 1f;

	private bool _noEffect = true;
	private float _duration;
	private float _delta;
	private float _endAlpha = 1.0f;
	private float _startAlpha;
	private float _alpha;
	private float _origZ;

	private string _eventType = "AE_TransparentEffect";

	void _SetTransparent(float alpha, GameObject target)
	{
		Renderer renderer = target.GetComponent<Renderer> ();
		Renderer[] renderers = target.GetComponentsInChildren<Renderer>();

		if(renderer != null && renderer.material != null && renderer.material.HasProperty("_Color")) 
		{
			Color _c = renderer.material.color;
			_c.a = alpha;
			renderer.material.color = _c; 
		}

		if(renderers != null) 
		{
			foreach (Renderer _r in renderers) 
			{
				if (_r.material != null && _r.material.HasProperty ("_Color")) 
				{
					Color _c = _r.material.color;
					_c.a = alpha;
					_r.material.color = _c; 
				}
			}
		}
	}

	private void SetTransparent(float alpha)
	{
		if (targetEffect == null) {
			return;
		}

		_SetTransparent (alpha, targetEffect);

		if (targetInvertedEffect) {
			_SetTransparent (1 - alpha, targetInvertedEffect);
		}
	}

	public void OnTransparent(float alphaEnd, int frameCount)
	{
		// Ignored while a fade is running or when isApply is false.
		if (!_noEffect || !isApply) {
			return;
		}

		// A frameCount of zero or less applies alphaEnd at once, with no stepping.
		if (frameCount <= 0) {
			SetTransparent (alphaEnd);

			if (autoZ && Mathf.Approximately (alphaEnd, 0f)) {
				Vector3 pos = targetEffect.transform.position;
				pos.z = _origZ;
				targetEffect.transform.position = pos;
			}
		} else {
			if (autoZ) {
				Vector3 pos = targetEffect.transform.position;
				pos.z = Camera.main.transform.position.z + 0.5f;
				targetEffect.transform.position = pos;
			}

			_noEffect = false;
			_duration = frameCount / (speed * 60f);
			_endAlpha = alphaEnd;
			// The start is always the complement of the end, so alphaEnd 0 fades from 1 to 0 and
			// alphaEnd 1 fades from 0 to 1.
			_startAlpha = 1 - _endAlpha;
			_alpha = _startAlpha;
			_delta = Time.fixedDeltaTime * speed / _duration;
			if (_startAlpha > _endAlpha) {
				_delta *= -1;
			}
		}
	}
		
	public void OnTransparent(AnimationEvent ae)
	{
		// Every instance listens on the same event name, so the name check picks which object
		// reacts.
		if (name != ae.stringParameter) {
			return;
		}

		OnTransparent (ae.floatParameter, ae.intParameter);
	}

	void Awake()
	{
		_noEffect = true;

		if (targetEffect == null) {
			targetEffect = gameObject;
		}

		// The z position is recorded before any autoZ move so that a fade ending at 0 can put it
		// back.
		_origZ = targetEffect.transform.position.z;

		Messenger.AddListener<AnimationEvent>(_eventType, OnTransparent);
	}
	
	void Update () 
	{
		if (_noEffect) {
			return;
		}

		if(_delta < 0f? (_endAlpha - _alpha) >= 0f: (_endAlpha - _alpha) <= 0f) {
			SetTransparent (_endAlpha);
			_noEffect = true;

			if (autoZ && Mathf.Approximately (_endAlpha, 0f)) {
				Vector3 pos = targetEffect.transform.position;
				pos.z = _origZ;
				targetEffect.transform.position = pos;
			}
		}
		else {
			SetTransparent (_alpha);
		}
		_alpha += _delta;
	}

	void OnDestroy()
	{
		// The listener is removed only when the event table still has the key.
		if (Messenger.eventTable.ContainsKey (_eventType)) {
			Messenger.RemoveListener<AnimationEvent>(_eventType, OnTransparent);
		}
	}
}
