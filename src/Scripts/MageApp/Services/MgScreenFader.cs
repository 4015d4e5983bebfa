using System.Collections;
using UnityEngine;
using Mage.Effects;

/// <summary>
/// Screen fader (start-up form), the component of the UI/MgScreenFader prefab: a plane over the camera's view
/// whose alpha runs a FadingParams fade; FadingView is cleared when it ends.
/// </summary>
public class MgScreenFader : MonoBehaviour {

	public float planeZ = 0.05f;
	public float alpha;

	Renderer _renderer;
	FadingParams _params;

	void Awake()
	{
		_renderer = GetComponent<Renderer> ();
	}

	public void Fading(FadingParams fadingParams)
	{
		_params = fadingParams;
		if (Camera.main != null) {
			MgCommonUtils.SetObjectPlane (gameObject, true, Camera.main, planeZ);
		}
		StopAllCoroutines ();
		StartCoroutine (DoFading (fadingParams.mode == MageAppFadingMode.In ? 1f : alpha, fadingParams.mode == MageAppFadingMode.In ? 0f : 1f));
	}

	IEnumerator DoFading(float from, float to)
	{
		for (float t = 0f; t < _params.duration; t += Time.deltaTime) {
			SetAlpha (Mathf.Lerp (from, to, t / _params.duration));
			yield return null;
		}
		SetAlpha (to);
		if (_params.isAutoSetUIViewMode) {
			AppState.instance.UIViewMode &= ~MageAppUIViewMode.FadingView;
		}
	}

	void SetAlpha(float value)
	{
		alpha = value;
		if (_renderer != null && _renderer.material != null) {
			Color c = _renderer.material.color;
			c.a = alpha;
			_renderer.material.color = c;
		}
	}
}
