/*
 * Turns the first touch, or the mouse when no finger is down, into one pointer and sends it button
 * events on colliders. Update raycasts from Camera.main when the pointer is pressed and on each
 * frame while it is held. It sends OnMouseDownMT to the object hit, OnMouseExitMT once the pointer
 * leaves that object, and OnMouseUpAsButtonMT on release only if the pointer is over that object
 * again.
 */
using UnityEngine;

/// <summary>
/// MAGE_MT: one pointer for a multi-touch app. Each frame it follows the first touch (or the mouse),
/// casts a ray from Camera.main and sends to the nearest hit collider's object
/// OnMouseDownMT, OnMouseExitMT and OnMouseUpAsButtonMT, as Unity sends OnMouseDown/Exit/UpAsButton.
/// </summary>
public class InputMT : MonoBehaviour {

	/// <summary>
	/// Object hit at press; null when nothing is tracked.
	/// </summary>
	GameObject _pressed;
	/// <summary>
	/// Whether the pointer is over _pressed. It can turn true again after an exit, but no message
	/// is sent for that.
	/// </summary>
	bool _isOver;

	#region static pointer

	/// <summary>
	/// While any touch exists, pointer queries read touch 0; other touches are ignored.
	/// </summary>
	static bool useTouch {
		get { return Input.touchCount > 0; }
	}

	public static Vector3 mousePosition {
		get {
			if (useTouch) {
				Vector2 p = Input.GetTouch (0).position;
				return new Vector3 (p.x, p.y, 0f);
			}
			return Input.mousePosition;
		}
	}

	/// <summary>
	/// Only button 0 maps to touch; other buttons always read the mouse.
	/// </summary>
	public static bool GetMouseButtonDown(int button)
	{
		if (button == 0 && useTouch && Input.GetTouch (0).phase == TouchPhase.Began) {
			return true;
		}
		return Input.GetMouseButtonDown (button);
	}

	public static bool GetMouseButton(int button)
	{
		if (button == 0 && useTouch) {
			TouchPhase phase = Input.GetTouch (0).phase;
			// Every phase other than Ended and Canceled counts as held, including Moved and
			// Stationary.
			if (phase != TouchPhase.Ended && phase != TouchPhase.Canceled) {
				return true;
			}
		}
		return Input.GetMouseButton (button);
	}

	public static bool GetMouseButtonUp(int button)
	{
		if (button == 0 && useTouch) {
			TouchPhase phase = Input.GetTouch (0).phase;
			if (phase == TouchPhase.Ended || phase == TouchPhase.Canceled) {
				return true;
			}
		}
		return Input.GetMouseButtonUp (button);
	}

	#endregion

	#region private methods

	// nearest collider under the pointer
	GameObject HitObject()
	{
		Camera cam = Camera.main;
		if (cam == null) {
			return null;
		}
		Ray ray = cam.ScreenPointToRay (mousePosition);
		RaycastHit hit;
		// Gives the nearest 3D collider within the far clip plane; 2D colliders are not hit.
		if (Physics.Raycast (ray, out hit, cam.farClipPlane)) {
			return hit.collider.gameObject;
		}
		return null;
	}

	static void Send(GameObject target, string message)
	{
		if (target != null) {
			target.SendMessage (message, SendMessageOptions.DontRequireReceiver);
		}
	}

	#endregion

	#region MonoBehaviour

	void Update()
	{
		bool down = GetMouseButtonDown (0);
		bool held = GetMouseButton (0);
		bool up = GetMouseButtonUp (0);

		if (down) {
			_pressed = HitObject ();
			_isOver = _pressed != null;
			Send (_pressed, "OnMouseDownMT");
			// The press frame ends here; hover and release are checked from the next frame on.
			return;
		}
		if (_pressed == null) {
			return;
		}

		GameObject hitObj = HitObject ();
		// Exit is sent once per leave. Coming back only sets _isOver again.
		if (_isOver && hitObj != _pressed) {
			_isOver = false;
			Send (_pressed, "OnMouseExitMT");
		} else if (!_isOver && hitObj == _pressed) {
			_isOver = true;
		}

		// Also ends on !held, so a pointer that disappears without an up event still releases the
		// press.
		if (up || !held) {
			GameObject target = _pressed;
			_pressed = null;
			if (_isOver) {
				// Goes only to the pressed object, and only when the pointer is over it at
				// release.
				Send (target, "OnMouseUpAsButtonMT");
			}
			_isOver = false;
		}
	}

	#endregion
}
