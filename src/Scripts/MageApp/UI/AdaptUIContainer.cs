using UnityEngine;

/// <summary>
/// Scales the UI container under an orthographic camera so that views made for
/// MgCommonUtils.baseOrtographicSizeToUI keep their size on screen when the camera zooms.
/// </summary>
public class AdaptUIContainer : MonoBehaviour {

	Camera _camera;
	float _orthographicSize = -1f;

	void Start()
	{
		_camera = GetComponentInParent<Camera> ();
		Adapt ();
	}

	void LateUpdate()
	{
		Adapt ();
	}

	void Adapt()
	{
		if (_camera == null || !_camera.orthographic || _camera.orthographicSize == _orthographicSize) {
			return;
		}
		_orthographicSize = _camera.orthographicSize;
		transform.localScale = Vector3.one * (_orthographicSize / MgCommonUtils.baseOrtographicSizeToUI);
	}
}
