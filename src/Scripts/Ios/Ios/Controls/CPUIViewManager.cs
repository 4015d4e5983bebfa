/*
 * Builds a scrollable list of cross-promo app items and handles scrolling and taps on it. Awake
 * tiles copies of a background item to cover the list and clones a template item for each app in
 * the app data holder. It also collects the colliders used for hit tests. Start unlocks taps after
 * a delay and runs AsyncResizeUIWidgets, which computes the scroll limits and registers TouchKit
 * pan and tap recognizers. Panning drags the list, the end of a pan sets a glide target that
 * Update eases toward, and a tap on an item opens its store URL, optionally behind a parental
 * gate.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using FullInspector;

[DisallowMultipleComponent]
public class CPUIViewManager : BaseBehavior
{
	/// <summary>
	/// Baseline count of visible items. It is the fallback for _minAppItem and an offset in the
	/// single-column scroll range.
	/// </summary>
	private const int baseMinAppItem = 4;
	public Action<MonoBehaviour> parentalGateReject;
	
	[InspectorMargin(16)]
	[InspectorOrder(0.1f)]
	public bool parentalGate = false;
	[InspectorOrder(1.0f)]
	public Camera workCamera;
	[InspectorOrder(2.0f)]
	public GameObject appItemController;
	[InspectorOrder(2.1f)]
	public GameObject appItemFirst;
	[InspectorOrder(2.2f)]
	public GameObject appHotController;
	[InspectorOrder(3.0f)]
	public GameObject [] tkIgnoreBounds;
	[InspectorOrder(3.2f)]
	public float startYAppItem = 0.0f;

	[InspectorOrder(3.3f)]
	public int countAppItemInPanelTile = 2;
	[InspectorOrder(4.0f)]
	public float delayTimeToStartTouch = 1.2f;
	[InspectorOrder(4.1f)]
	public int waitFrameByResize = 1;
	[InspectorOrder(5.0f)]
	public float scrollDeltaBound = 96.0f;
	[InspectorOrder(5.1f)]
	public float smoothSensivity = 60.0f;
	[InspectorOrder(5.2f)]
	public float smoothSpeed = 10.0f;
	
	//private fields:
	private float _colliderDistance = 10000.0f;
	/// <summary>
	/// Height of one list row. Awake replaces this default with the background tile height divided
	/// by countAppItemInPanelTile when "bgItem" exists.
	/// </summary>
	private float _appItemH = 244.0f;
	/// <summary>
	/// Drag bounds: the scroll range widened by scrollDeltaBound on both sides, so a drag can
	/// overshoot.
	/// </summary>
	private float _minY0=0.0f,_maxY0=0.0f;
	/// <summary>
	/// Strict scroll range that the glide target is clamped to, so an overshoot springs back.
	/// </summary>
	private float _minY=0.0f,_maxY=0.0f;
	private int _minAppItem=baseMinAppItem;
	
	private List<GameObject> _cpAppItemList = new List<GameObject>(42);
	private List<GameObject> _appItemList = new List<GameObject>(42);
	private List<Collider> __tkIgnoreBoundsCollider = new List<Collider>();
	private List<Collider> __appItemListCollider = new List<Collider>();
	
	private Vector3 _smoothDelta;
	private bool _smoothIsMoving=false;
	private Transform _itemControllerTfm;
	
	/// <summary>
	/// Off-screen sentinel that means no touch is being tracked.
	/// </summary>
	private Vector2 __blackPinch = new Vector2(-8192f, -8192f);
	/// <summary>
	/// Set when a pan ends, so the tap recognizer ignores the tap that finishes the same gesture.
	/// It is cleared by that tap handler or when the glide stops.
	/// </summary>
	private bool __isPanComplete=false;
	private GameObject _supportBtn;
	private TKPanRecognizer _recognizer;
	private TKTapRecognizer _recognizerTap;
	/// <summary>
	/// Set when app or hot-banner info fails to update (a negative result). OnDestroy then calls
	/// ResetUpdates.
	/// </summary>
	private bool __resetActiveUpdate = false;
	
	/// <summary>
	/// True until delayTimeToStartTouch seconds after Start.
	/// </summary>
	private bool _lockTap=true;
	private Vector3 __touchLocation = Vector3.zero;
	
	//private @property
	private bool lockAppItemController
	{
		get
		{
			// Pans and taps on the list are ignored during the start delay, while the view is
			// closing, or while any ButtonWidget touch is in progress.
			if(_lockTap) return true;
			if(CPStateController.Instance.IsClosingUIView) return true;
			return ButtonWidget.countTouchInProcess > 0;
		}
	}	
	
	//private funcs:
	private bool TouchInLockArea(Vector2 touchLocation)
	{
		// With an empty collider list, the loop finds nothing and the method returns false.
		if(tkIgnoreBounds == null) return false;
		__touchLocation.x = touchLocation.x;
		__touchLocation.y = touchLocation.y;
		__touchLocation.z = 0.0f;
		RaycastHit hit;
		Ray ray = workCamera.ScreenPointToRay(__touchLocation);
		for(int i=0; i < __tkIgnoreBoundsCollider.Count; i++)
		{
			// The ray length is _colliderDistance, which Awake extends by the camera's far clip
			// plane.
			if(__tkIgnoreBoundsCollider[i].Raycast(ray, out hit, _colliderDistance))
			{
				return true;
			}
		}
		return false;
	}
	private void DoClickAppLabel(Vector3 mousePos)
	{
		// Checked again on every tap: nothing happens while locked or while the named cloned
		// object exists in the scene.
		if(lockAppItemController) return;
		
		_supportBtn = GameObject.Find("AboutLeadjoy(Clone)");
		if(_supportBtn != null) return;
		
		Ray ray = workCamera.ScreenPointToRay(mousePos);
		RaycastHit hit;
		// Taps that land on an ignore-bound collider never reach the items beneath it.
		for(int i=0; i < __tkIgnoreBoundsCollider.Count; i++)
		{
			if(__tkIgnoreBoundsCollider[i].Raycast(ray, out hit, _colliderDistance))
			{
				return;
			}
		}
		// The first item hit ends the search, even when it has no CPAppItemInfo.
		for(int i=0; i < __appItemListCollider.Count; i++)
		{
			if(__appItemListCollider[i].Raycast(ray, out hit, _colliderDistance))
			{
				CPAppItemInfo uriContainer = __appItemListCollider[i].gameObject.GetComponent<CPAppItemInfo>();
				if(uriContainer != null)
				{
						MgAudioHelper.Click();
					// The URL opens at the end of the frame. With a parental gate, a new gate is
					// created only if the ParentalGateView bit is not already set, so repeated
					// taps do not stack gates, and rejection goes to parentalGateReject.
					StartCoroutine(MgCoroutineHelper.WaitEndOfFrameThenCallback(delegate { 
						if(parentalGate)
						{
							if((AppState.Instance.UIViewMode & MageAppUIViewMode.ParentalGateView) != MageAppUIViewMode.ParentalGateView)
							{
								AppState.Instance.parentalGateSvc.CreateUIView(delegate(MonoBehaviour p) {
									Application.OpenURL(uriContainer.uriInStore); 
								}, parentalGateReject);
							}
						}
						else
						{
							Application.OpenURL(uriContainer.uriInStore);
						}
					}));
				}
				return;
			}
		}
	}
	
	private IEnumerator AsyncResizeUIWidgets()
	{
		//hide appItemController
		Vector3 pos = transform.position;
		// The view is pushed beyond the far clip plane while textures and meshes load for
		// waitFrameByResize frames, then moved back. A value of 0 skips the wait.
		float hide_plane = 2.0f * workCamera.farClipPlane;
		pos.z += hide_plane;
		transform.position = pos;
		
		int __waitFrame = 0;
		while(__waitFrame < waitFrameByResize) //ждем прогрузки текстур и мешей
		{
			yield return null;
			__waitFrame++;
		}
		ResizeUIWidgets();
		
		//display appItemController
		pos.z -= hide_plane;
		transform.position = pos;
	}
	private void ResizeUIWidgets()
	{
		// Scroll range in rows. Example: 10 items with _minAppItem 4 gives 6 rows at two per tile.
		// With one per tile, 4-4+2 is added, giving 8. The minimum is 1 row.
		int endItem = _appItemList.Count - _minAppItem;
		if(countAppItemInPanelTile == 1) 
		{
			endItem += _minAppItem - baseMinAppItem+ 2;
		}
		if(endItem < 1) endItem = 1;
		// The list scrolls upward from its current local y, so this must run after layout settles.
		_minY = _itemControllerTfm.localPosition.y;
		_maxY = _minY + _appItemH * endItem;
		_minY0 = _minY - scrollDeltaBound;
		_maxY0 = _maxY + scrollDeltaBound;		
		// Old recognizers are removed first, so repeated calls do not stack handlers in TouchKit.
		RemoveRecognizers();
		// This location is captured by both pan handlers, which lets the completion handler
		// re-test where the drag was.
		Vector2 _touchLocation = __blackPinch;
		_recognizer = new TKPanRecognizer(0.5f);
		_recognizer.boundaryFrame = new TKRect(0, 0, Screen.width, Screen.height);
		_recognizer.gestureRecognizedEvent += (r) => {
			_touchLocation = r.touchLocation();
			if(lockAppItemController) return;
			if(TouchInLockArea(_touchLocation)) return;
			_smoothIsMoving = false;
			Vector3 v = _itemControllerTfm.localPosition;
			// A drag stops any glide and moves the list, clamped to the widened bounds.
			_itemControllerTfm.localPosition = new Vector3(v.x, Mathf.Clamp(v.y+r.deltaTranslation.y, _minY0, _maxY0), v.z);
		};
		_recognizer.gestureCompleteEvent += (r) => {
			__isPanComplete = true;
			if(lockAppItemController)
			{
				_touchLocation = __blackPinch;
				return;
			}
			if(TouchInLockArea(_touchLocation))
			{
				_touchLocation = __blackPinch;
				return;
			}
			_smoothDelta = _itemControllerTfm.localPosition;
			// The glide target is the final deltaTranslation plus or minus smoothSensivity toward
			// its sign, clamped strictly. Example: y=100, delta 20, sensitivity 60 gives a target
			// of 180, or _maxY if that is lower.
			_smoothDelta.y = r.deltaTranslation.y > 0 ? Mathf.Clamp(_smoothDelta.y+r.deltaTranslation.y+smoothSensivity, _minY, _maxY)
				: Mathf.Clamp(_smoothDelta.y+r.deltaTranslation.y-smoothSensivity, _minY, _maxY);
			_smoothIsMoving = true;
			_touchLocation = __blackPinch;
		};
		
		_recognizerTap = new TKTapRecognizer(0.7f, 6f);
		_recognizerTap.boundaryFrame = new TKRect(0, 0, Screen.width, Screen.height);		
		_recognizerTap.gestureRecognizedEvent += (r) => {
			// The tap that ends a pan is consumed here and not treated as a click.
			if(__isPanComplete)
			{
				__isPanComplete = false;
				return;
			}
			if(r.state == TKGestureRecognizerState.Ended)
			{
				Vector2 touchLocation = r.touchLocation();
				_smoothIsMoving = false;
				DoClickAppLabel(new Vector3(touchLocation.x, touchLocation.y, 0.0f));
			}
		};
		
		TouchKit.addGestureRecognizer(_recognizer);
		TouchKit.addGestureRecognizer(_recognizerTap);
	}
	private void RemoveRecognizers()
	{
		if(_recognizer != null)
		{
			TouchKit.removeGestureRecognizer(_recognizer); _recognizer = null;
		}
		if(_recognizerTap != null)
		{
			TouchKit.removeGestureRecognizer(_recognizerTap); _recognizerTap = null;
		}
	}
	
	//message funcs:
	protected override void Awake()
	{
		// Camera.main is the fallback camera. An empty ignore list, or one whose first entry is
		// null, is rebuilt from objects tagged "TKIgnoreBound".
		base.Awake();
		if(workCamera == null)
		{
			workCamera = Camera.main;
		}
		if(tkIgnoreBounds == null) 
		{
			tkIgnoreBounds = new GameObject[]{};
		}
		if(tkIgnoreBounds.Length == 0)
		{
			tkIgnoreBounds = GameObject.FindGameObjectsWithTag("TKIgnoreBound");
		}
		else if(tkIgnoreBounds.Length >= 1 && tkIgnoreBounds[0] == null)
		{
			tkIgnoreBounds = GameObject.FindGameObjectsWithTag("TKIgnoreBound");
		}
		// Only non-null objects that have a Collider take part in hit tests.
		for(int i=0; i < tkIgnoreBounds.Length; i++)
		{
			if(tkIgnoreBounds[i] != null)
			{
				Collider coll = tkIgnoreBounds[i].GetComponent<Collider>();
				if(coll != null)
				{
					__tkIgnoreBoundsCollider.Add(coll);
				}
			}
		}
		
		if(appHotController == null)
		{
			appHotController = gameObject.FindChild("AppHotController");
		}
		if(appHotController != null)
		{
			CPAppHotInfo hotInfo = appHotController.FindChild(CP31AppInfo.bannerName).GetComponent<CPAppHotInfo>();
			if(hotInfo != null && (hotInfo.UpdateAppInfo() < 0))
			{
				__resetActiveUpdate = true;
			}
		}
		if(appItemController == null)
		{
			appItemController = gameObject.FindChild("AppItemController");
		}
		_itemControllerTfm = appItemController.transform;
		if(appItemFirst == null)
		{
			appItemFirst = gameObject.FindChild(CP31AppInfo.appItemName);
		}
		// The hit-test distance grows by the far clip plane, so rays reach anything the camera can
		// render.
		_colliderDistance += workCamera.farClipPlane;
		// Background tiling: one copy is placed above the original (suffix 0), the original is
		// renamed with suffix 1, and startAppItem copies go below it (suffix 2 and up), each one
		// tile height lower.
		GameObject appItem = appItemController.FindChild("bgItem");
		if(appItem != null)
		{
			Transform parentTfm = appItem.transform.parent;
			float appItemH = appItem.GetComponent<Renderer>().bounds.size.y;
			_appItemH = appItemH / countAppItemInPanelTile;
			Vector3 appItemPos = appItem.transform.localPosition;
			appItemPos.y += appItemH;
			GameObject tmpItem = Instantiate(appItem, Vector3.zero, Quaternion.identity) as GameObject;
			tmpItem.name = appItem.name + 0.ToString();
			tmpItem.transform.parent = parentTfm;
			tmpItem.transform.localPosition = appItemPos;
			appItemPos.y -= 2.0f * appItemH;
			
			// Visible tile count, rounded. For example, a ratio of 4.6 becomes 5.
			_minAppItem = (int) (0.5f + MgCommonUtils.baseOrtographicSizeToUI/appItemH);
			
			// Tiles to create: app rows plus the tiles spanning |startYAppItem| plus 2. Example: 6
			// apps at 2 per tile with startY 0 gives 5. If _minAppItem is 5, this becomes 5+0+2=7.
			int startAppItem = CPStateController.Instance.appDataHolder.Apps.Count / countAppItemInPanelTile
				+ ((int)(Mathf.Abs(startYAppItem)/appItemH)) + 2;
			if(startAppItem <= _minAppItem) startAppItem = _minAppItem + ((int)(Mathf.Abs(startYAppItem)/appItemH)) + 2;
			
			for(int i=0; i < startAppItem; ++i)
			{
				tmpItem = Instantiate(appItem, Vector3.zero, Quaternion.identity) as GameObject;
				tmpItem.name = appItem.name + (i+2).ToString();
				tmpItem.transform.parent = parentTfm;
				tmpItem.transform.localPosition = appItemPos;
				appItemPos.y -= appItemH;
			}
			appItem.name = appItem.name + 1.ToString();
		}
		else if(Debug.isDebugBuild)
		{
			Debug.LogError("CPUIViewManager: not detected appItem texture!");
		}
		
		// One clone of the template per app, spaced _appItemH apart downward from the template
		// position offset by startYAppItem. The world position is set after parenting.
		int count = CPStateController.Instance.appDataHolder.Apps.Count;
		Vector3 pos = appItemFirst.transform.position;
		pos.y += startYAppItem;
		for(int i=0; i < count; ++i)
		{
			GameObject tmpObj = Instantiate(appItemFirst, Vector3.zero, Quaternion.identity) as GameObject;
			tmpObj.name = appItemFirst.name +i.ToString();
			_cpAppItemList.Add(tmpObj);
			GameObject obj = tmpObj.FindChild("AppItem");
			if(obj)
			{
				CPAppItemInfo itemInfo = obj.GetComponent<CPAppItemInfo>();
				if(itemInfo && (itemInfo.UpdateItemInfo(i) < 0))
				{
					__resetActiveUpdate = true;
				}
			}
			tmpObj.transform.parent = appItemController.transform;
			tmpObj.transform.position = pos;
			pos.y -= _appItemH;
		}
		
		// Only clones with an "AppItem" child join _appItemList and the collider list. That list's
		// count drives the scroll range.
		foreach(GameObject it in _cpAppItemList)
		{
			GameObject item = it.FindChild("AppItem");
			if(item != null)
			{
				_appItemList.Add(item);
				Collider coll = item.GetComponent<Collider>();
				if(coll != null)
				{
					__appItemListCollider.Add(coll);
				}
			}
		}
		
		// The template is destroyed after cloning, and the first clone takes its role.
		Destroy(appItemFirst);
		
		if(_cpAppItemList.Count > 0)
		{
			appItemFirst = _cpAppItemList[0];
		}
	}
	private void Start()
	{
		// Taps stay locked until the delay elapses. Resizing starts at the same time.
		StartCoroutine(MgCoroutineHelper.WaitThenCallback(delayTimeToStartTouch, delegate{ _lockTap = false;}));
		StartCoroutine(AsyncResizeUIWidgets());
	}
	private void Update()
	{	
		if(_smoothIsMoving)
		{
			// The glide eases at smoothSpeed scaled by smoothDeltaTime. It stops once y
			// approximately reaches the target, which also clears the pan flag.
			_itemControllerTfm.localPosition = Vector3.Lerp(_itemControllerTfm.localPosition, _smoothDelta, smoothSpeed*Time.smoothDeltaTime);
			if(Mathf.Approximately(_itemControllerTfm.localPosition.y, _smoothDelta.y))
			{
				_smoothIsMoving = false;
				__isPanComplete = false;
			}
		}
		
	}
	private void OnDestroy()
	{
		// The recognizers are registered globally with TouchKit, so they must be removed here.
		RemoveRecognizers();
		if(__resetActiveUpdate) CPStateController.Instance.ResetUpdates();
	}
}
