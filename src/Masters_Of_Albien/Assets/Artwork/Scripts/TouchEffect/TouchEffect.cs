/*
 * While any touch is down, keeps a clone of effectTouch under this object and moves it to the
 * pointer through this object's camera; when touches end, the clone is destroyed half a second
 * later. With dontDestroy, the first instance keeps its parent across scene loads and any later
 * one destroys its own parent.
 */
using UnityEngine;
using System.Collections;

public class TouchEffect : MonoBehaviour {

	//===========================================
	// ----------------
	// public variables
	// ----------------
	
	/**
    	Устанавливается сразу из дочернего объекта
	**/
	public GameObject effectTouch;
	
	//===========================================
	//----------------
	// private variable
	// ----------------

	private GameObject _touchGO;
	public bool dontDestroy = true;
	private static TouchEffect _instance = null;

	void Awake()
	{
		if (!dontDestroy)
			return;

		if (_instance != null)
		{
			gameObject.transform.parent.gameObject.SetActive(false);
			Destroy(gameObject.transform.parent.gameObject);
		}
		else
		{
			DontDestroyOnLoad(gameObject.transform.parent.gameObject);
			_instance = this;
		}

	}

	void Update () 
	{
		if(Input.touchCount > 0) 
		{
			if (_touchGO)
			{
				// Uses Input.mousePosition rather than a touch position and pins z to 5.
				Vector3 point = gameObject.GetComponent<Camera>().ScreenToWorldPoint(Input.mousePosition);
				point = new Vector3(point.x, point.y, 5);
				
				_touchGO.transform.position = point;				
			}
			else
			{
				CreateTouchGO();
			}
		}
		
		if(Input.touchCount <= 0 && _touchGO != null){
			// The field is cleared at once, so a touch during the 0.5 s wait creates a fresh clone
			// while the old one lingers.
			StartCoroutine(DestroyTouchGO(_touchGO, 0.5f));
			_touchGO = null;
		} 
	}
	
	void CreateTouchGO()
	{
		// Matches the main camera's orthographic size, draws 10 depth units above it, and removes
		// TransparentFX from the main camera's culling mask.
		gameObject.GetComponent<Camera>().orthographicSize = Camera.main.orthographicSize;
		gameObject.GetComponent<Camera>().depth = Camera.main.depth+10f;
		
		Camera.main.cullingMask &= ~(1 << LayerMask.NameToLayer("TransparentFX"));
		
		Vector3 point = gameObject.GetComponent<Camera>().ScreenToWorldPoint(Input.mousePosition);
		point = new Vector3(point.x, point.y, 5);
		
		//создаем дорожку
		effectTouch.transform.position = point;
		_touchGO = (GameObject) Instantiate(effectTouch);
		
		_touchGO.transform.parent = gameObject.transform;		
		_touchGO.transform.position = point;
		_touchGO.SetActive(true);
	}
	
	IEnumerator DestroyTouchGO(GameObject go, float waitTime)
	{
		yield return new WaitForSeconds(waitTime);
		Destroy(go);
		go = null;
	}	

}
