/*
 * Runs a looping horizontal carousel of boxes. Start builds the boxes from the children of a scene
 * object, and each child sits inside a copy of the pack prefab picked by the first digit of its
 * name. Pan, swipe and tap gestures move this object's own transform, and every move goes through
 * UpdateScrollBox. UpdateScrollBox moves far-side boxes to the other end when the view nears an
 * edge, then UpdateItemInGallery makes the box nearest world x 0 the active one and enlarges it.
 * Snaps and pack jumps run as easing coroutines that broadcast the active item and pack index over
 * Messenger when they finish. Boxes of unpurchased packs carry a lock child that opens a purchase
 * or full-version view, and pack and item indices are saved on disable and restored in Start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MiniGalleryController : FullInspector.BaseBehavior
{
    public Camera workCamera;
    public GameObject[] tkIgnoreBounds;
    public GameObject lockItem;
    public GameObject[] sourceBoxes;

    /// <summary>
    /// Number of items in one pack; OnPackTap multiplies it by the item step to offset a pack jump
    /// by one whole pack.
    /// </summary>
    private const int itemInPack = 6;
    /// <summary>
    /// Valid pack indices are 0 to packCount - 1, and OnPackTap wraps the "next pack" check modulo
    /// this value, so pack 4 is followed by pack 0.
    /// </summary>
    private const int packCount = 5;
    /// <summary>
    /// Half of pi, so the scale curve in UpdateItemInGallery runs from sin(0) at one box width from
    /// centre to sin(pi/2) at the centre.
    /// </summary>
    private const float PI05 = 1.5707964f;

    [System.NonSerialized]
    public int countDraft = 30;
    /// <summary>
    /// Extra scale at the exact centre: with 0.2 the centred box is drawn at 1.2.
    /// </summary>
    public float activeItemGrowth = 0.2f;
    [System.NonSerialized]
    private float timeSwipeReaction = 0.25f;
    /// <summary>
    /// Gap between boxes in local units; Start replaces it with the entry for the current aspect
    /// ratio.
    /// </summary>
    private float _itemDistance = 240f;

    private Dictionary<MageAppAspectRatio, float> _itemDistanceByAspect;
    /// <summary>
    /// The getter creates the map lazily and always makes sure an AspectOthers entry exists,
    /// holding the current _itemDistance, so the fallback lookup in Start cannot miss. A map
    /// assigned through the setter gets that entry on its next read.
    /// </summary>
    public Dictionary<MageAppAspectRatio, float> ItemDistanceByAspect
    {
        get
        {
            if (_itemDistanceByAspect == null)
            {
                _itemDistanceByAspect = new Dictionary<MageAppAspectRatio, float>();
            }            
            if(!_itemDistanceByAspect.ContainsKey(MageAppAspectRatio.AspectOthers))
            {
                _itemDistanceByAspect.Add(MageAppAspectRatio.AspectOthers, _itemDistance);
            }
            return _itemDistanceByAspect;
        }
        set
        {
            _itemDistanceByAspect = value;
        }
    }

    /// <summary>
    /// Pack tags of the leftmost (_startPack) and rightmost (_endPack) boxes, refreshed whenever
    /// the range is recalculated; they fall back to 0 and 4 when a tag is not a number.
    /// </summary>
    private int _endPack = 4;
    private int _startPack = 0;
    /// <summary>
    /// Pack of the active box, parsed from its tag, with 2 when the tag is not a number; it is
    /// broadcast and saved on disable.
    /// </summary>
    private int _packIndex = 2;
    private int _itemIndex = 0;
    /// <summary>
    /// Makes the first OnPackTap, called from Start, jump straight to the saved item without
    /// animation.
    /// </summary>
    private bool __firstClickToPack = true;

    [System.NonSerialized]
    private SortedDictionary<int, GameObject> _items;
    private AppState _appState;
    private TKTapRecognizer _tapRecognizer;
    private TKSwipeRecognizer _swipeRecognizer;
    private TKPanRecognizer _panRecognizer;
    /// <summary>
    /// Time of the last active-item broadcast; the idle coroutine broadcasts again once 5 to 7.5
    /// seconds have passed since then.
    /// </summary>
    private float _lastTimeOfStartActScenario;

    private GameObject _activeItem;
    public GameObject activeItem
    {
        get
        {
            return _activeItem;
        }
        // On a change, reads the pack from the new box's tag. While _tapLock is held the broadcast
        // is skipped here, and AsyncMovePack sends it when its animation ends.
        private set
        {
            if (value != _activeItem)
            {
                _activeItem = value;

                if (_activeItem != null)
                {
                    //from MO you gonna take tag and update pack display!!
                    if (!int.TryParse(_activeItem.tag, out _packIndex))
                    {
                        _packIndex = 2;
                    }
                    if (!_tapLock && Messenger.eventTable.ContainsKey("MiniOnSelectPack"))
                    {
                        Messenger.Broadcast<int>("MiniOnSelectPack", _packIndex);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Casts a ray from the screen point through workCamera and returns true on the first non-null
    /// ignore-bound collider it hits within _colliderDistance; pans that start over such an area
    /// are ignored.
    /// </summary>
    private bool TouchInLockArea(Vector2 touchLocation)
    {
        // Copies into a reused vector whose z stays 0, so the ray starts at the camera's near
        // plane.
        __touchLocation.x = touchLocation.x;
        __touchLocation.y = touchLocation.y;
        Ray ray = workCamera.ScreenPointToRay(__touchLocation);
        for (int i = 0; i < tkIgnoreBounds.Length; i++)
        {
            if (tkIgnoreBounds[i] != null)
            {
                if (tkIgnoreBounds[i].GetComponent<Collider>().Raycast(ray, out __hit, _colliderDistance))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Each recognizer is unregistered and its field nulled, so a second call does nothing.
    /// </summary>
    private void RemoveRecognizers()
    {
        if (_tapRecognizer != null)
        {
            TouchKit.removeGestureRecognizer(_tapRecognizer);
            _tapRecognizer = null;
        }
        if (_panRecognizer != null)
        {
            TouchKit.removeGestureRecognizer(_panRecognizer);
            _panRecognizer = null;
        }
        if (_swipeRecognizer != null)
        {
            TouchKit.removeGestureRecognizer(_swipeRecognizer);
            _swipeRecognizer = null;
        }
    }

    /// <summary>
    /// Registers three recognizers that share captured locals. The swipe handler records velocity
    /// and time, the pan handler drags the carousel, and pan completion combines both to pick how
    /// many items to snap across. It clears existing recognizers first, so calling it again does
    /// not double-register.
    /// </summary>
    private void AddRecognizers()
    {
        RemoveRecognizers();
        // A short drag counts as a push to the neighbouring item only when the active box is
        // within 45 percent of one item step from the centre.
        float shortPushRange = (0.45f) * _itemWFull;
        float delayTime = 1.1f;
        float swipeStartTime = Time.time;
        float pixelsToUnits = TouchKit.instance.pixelsToUnityUnitsMultiplier.x;
        float pixelIsPerCm = TouchKit.instance.ScreenPixelsPerCm;
        float swipeVelocity = 0.0f;
        float _shortPushRangeCm = shortPushRange / pixelIsPerCm;
        // Touch area for all three recognizers: the three-step-wide gallery bounds converted to
        // pixels and centred on the bounds centre projected to the screen.
        TKRect rect = new TKRect(_multiplyUnits.x * _galleryBounds.size.x, _multiplyUnits.y * _galleryBounds.size.y, workCamera.WorldToScreenPoint(_galleryBounds.center));

        _tapRecognizer = new TKTapRecognizer(0.8f, delayTime);
        _tapRecognizer.boundaryFrame = rect;
        _tapRecognizer.gestureRecognizedEvent += (r) =>
        {
            if (r.state == TKGestureRecognizerState.Recognized)
            {
                // A tap clears the stored swipe velocity so it cannot turn a later pan completion
                // into a throw.
                swipeVelocity = 0.0f;
                Vector2 m = r.touchLocation();
                OnBoxTap(new Vector3(m.x, m.y, 0f));
            }
        };
        _swipeRecognizer = new TKSwipeRecognizer(TKSwipeDirection.Horizontal, 1f, 1.5f);
        _swipeRecognizer.boundaryFrame = rect;
        _swipeRecognizer.gestureRecognizedEvent += (r) =>
        {
            // Velocity is cleared on every swipe event, even while locked, so a stale swipe never
            // throws later.
            swipeVelocity = 0.0f;
            if (lockItemController)
            {
                return;
            }
            if (r.state == TKGestureRecognizerState.Recognized)
            {
                // Converts the recognizer's velocity to local units using the pixels-per-cm and
                // pixels-to-units factors; a left swipe makes it negative below.
                swipeVelocity = pixelsToUnits * r.swipeVelocity * pixelIsPerCm;
                swipeStartTime = Time.time;



                if (r.completedSwipeDirection == TKSwipeDirection.Left)
                {
                    swipeVelocity = -swipeVelocity;
                }
            }
        };
        // noPan stays true until a pan event arrives, so a completion with no movement does not
        // snap. prevItem remembers the active box at the start of the drag.
        bool noPan = true;
        bool panStarting = false;
        GameObject prevItem = _activeItem;
        _panRecognizer = new TKPanRecognizer(0.5f);
        _panRecognizer.boundaryFrame = rect;
        _panRecognizer.gestureRecognizedEvent += (r) =>
        {
            if(lockItemController || TouchInLockArea(r.touchLocation()))
            {
                return;
            }

            // Clearing this flag makes a running AsyncMoveBetweenPoints stop on its next frame, so
            // the finger takes over in the middle of a snap.
            _smoothIsMoving = false;
            noPan = false;
            if (!panStarting)
            {
                panStarting = true;
                prevItem = _activeItem;
            }
            _v_cached = transform.localPosition;
            // Only x follows the finger, with the pixel delta scaled into units.
            _v_cached.x += pixelsToUnits * r.deltaTranslation.x;
            UpdateScrollBox(_v_cached);
        };
        _panRecognizer.gestureCompleteEvent += (r) =>
        {
            panStarting = false;
            if(lockItemController || _activeItem == null)
            {
                return;
            }
            if (noPan)
            {
                return;
            }
            int i = 0;
            // A throw happens only if a swipe was recognised within timeSwipeReaction of the
            // release. For example, with a velocity of 3000 and an item step of 400, the slow band
            // gives round(0.5 * 3000 / 400) = round(3.75) = 4 items.
            float deltaTime = (Time.time - swipeStartTime);
            float modVelocity = Mathf.Abs(swipeVelocity);
            if (deltaTime <= timeSwipeReaction)
            {
                if (modVelocity < 4200f)
                {
                    i = Mathf.RoundToInt(0.5f * swipeVelocity / _itemWFull);
                }
                else if (modVelocity < 6500f)
                {
                    i = Mathf.RoundToInt(swipeVelocity / _itemWFull);
                }
                else
                {
                    i = Mathf.RoundToInt(1.5f * swipeVelocity / _itemWFull);
                }
            }
            swipeVelocity = 0.0f;
            // Default snap duration in seconds.
            float time = 0.5f;//move speed
            if (i == 0)
            {
                // With no throw, a drag of at least 1 pixel pushes one item in the drag direction.
                // This applies only when the active box is still near the centre and is less than
                // one full step from where the drag started.
                if (Mathf.Abs(_activeItem.transform.position.x) < shortPushRange && Mathf.Abs(r.deltaTranslation.x) >= 1f)
                {
                    if (Mathf.Abs(prevItem.transform.position.x - _activeItem.transform.position.x) < _itemWFull)
                    {
                        i = (int)Mathf.Sign(r.deltaTranslation.x);
                    }
                }
            }
            else
            {
                // Throws take longer the more items they cross: |i| = 1 gives 0.5 s, |i| = 3 gives
                // 0.7 s, and 4 or more is capped at 0.8 s.
                time = Mathf.Clamp(0.4f + 0.1f * Mathf.Abs(i), 0.5f, 0.8f);

            }
            _v_cached = transform.localPosition;
            // Cancels the active box's world x offset and adds i item steps, which brings the box
            // i steps to the side of it to the centre.
            _v_cached.x += -_activeItem.transform.position.x + i * _itemWFull;
            // Must be set before the coroutine starts, because AsyncMoveBetweenPoints exits at
            // once when the flag is false.
            _smoothIsMoving = true;
            noPan = true;
            StartCoroutine(AsyncMoveBetweenPoints(transform.localPosition, _v_cached, time));

        };
        TouchKit.addGestureRecognizer(_panRecognizer);
        TouchKit.addGestureRecognizer(_swipeRecognizer);
        TouchKit.addGestureRecognizer(_tapRecognizer);
    }

    /// <summary>
    /// One item step, box width plus gap; box positions and keys are laid out in multiples of it.
    /// </summary>
    private float _itemWFull;
    /// <summary>
    /// Box height plus a 64-unit margin, used as the height of the touch area.
    /// </summary>
    private float _galerryH;
    /// <summary>
    /// Pixels per world unit in x and y for the orthographic camera, used to size the touch
    /// rectangle in screen space.
    /// </summary>
    private Vector2 _multiplyUnits;
    private Bounds _galleryBounds;
    /// <summary>
    /// Length of every raycast; Start adds the camera's far clip plane to it.
    /// </summary>
    private float _colliderDistance = 1000f;

    

    

    /// <summary>
    /// Before moving, checks whether the new position brings the view within one step of the
    /// strip's end. If so, it moves every box outside the six nearest that end by __galleryShift to
    /// the opposite end, re-keys _items and flags a range recalculation. It then applies the
    /// position and refreshes the active box and scales.
    /// </summary>
    private void UpdateScrollBox(Vector3 newPosition)
    {
        Vector3 _v_old = transform.localPosition;
        if (newPosition.x > _v_old.x)
        {

            // Example: 30 boxes, step 400, local range -6000 to 5600, length 11600, shift 12000.
            // When x reaches 5600 the view is at local -5600, so each box keyed above -4000 jumps
            // 12000 left and the strip becomes -15600 to -4000, leaving the view in its right
            // part.
            if (newPosition.x + __maxLocal >= (__galleryLength - _itemWFull))
            {
                __recalcRange = true;
                int lastEl = (int)__minLocal + 5 * (int)_itemWFull;
                //dynamic gallery - begin
                SortedDictionary<int, GameObject> _reAdd = new SortedDictionary<int, GameObject>();
                foreach (int k in _items.Keys)
                {
                    if (k > lastEl)
                    {
                        _v_cached = _items[k].transform.localPosition;
                        _v_cached.x -= __galleryShift;
                        _items[k].transform.localPosition = _v_cached;
                    }
                    // Every box is re-added under its current truncated local x, moved or not, so
                    // the keys match the new positions.
                    _reAdd.Add((int)_items[k].transform.localPosition.x, _items[k]);
                }
                _items.Clear();
                _items = null;
                _items = _reAdd;
                //dynamic gallery - end
            }
        }
        else if (newPosition.x < _v_old.x)
        {
            // Mirror of the case above. The view sits at local -x, and when it comes within one
            // step of the right end, boxes keyed below the sixth-from-right key jump the full
            // shift to the right.
            if ((-newPosition.x - __minLocal) >= (__galleryLength - _itemWFull))
            {
                __recalcRange = true;
                int firstEl = (int)__maxLocal - 5 * (int)_itemWFull;
                //dynamic gallery - begin
                SortedDictionary<int, GameObject> _reAdd = new SortedDictionary<int, GameObject>();
                foreach (int k in _items.Keys)
                {
                    if (k < firstEl)
                    {
                        _v_cached = _items[k].transform.localPosition;
                        _v_cached.x += __galleryShift;
                        _items[k].transform.localPosition = _v_cached;
                    }
                    _reAdd.Add((int)_items[k].transform.localPosition.x, _items[k]);
                }
                _items.Clear();
                _items = null;
                _items = _reAdd;
                //dynamic gallery - end
            }
        }

        // The wrap is done before the move, so the boxes are already in place on the frame the new
        // position shows.
        transform.localPosition = newPosition;
        UpdateItemInGallery();
    }

    private float __galleryLength;
    private float __minLocal = 0f;
    private float __maxLocal = 0f;
    private bool _isMovingPack = false;
    private bool _isRunningItem = false;
    private GameObject uiContainer;
    private RaycastHit __hit;
    /// <summary>
    /// Strip length plus one step, so a wrapped box lands exactly one step beyond the far end.
    /// </summary>
    private int __galleryShift;
    /// <summary>
    /// Reads the current instance; returns false when no instance is registered.
    /// </summary>
    public static bool isMovingPack
    {
        get
        {
            if (__hInstance != null)
            {
                return __hInstance._isMovingPack;
            }
            return false;
        }
    }

    /// <summary>
    /// Set in Start and cleared in OnDestroy; both static properties depend on it.
    /// </summary>
    private static MiniGalleryController __hInstance = null;
    /// <summary>
    /// Set from outside. Once the idle coroutine sees it true, the coroutine's loop ends and does
    /// not restart.
    /// </summary>
    public static bool isRunningItem
    {
        get
        {
            if (__hInstance != null)
            {
                return __hInstance._isRunningItem;
            }
            return false;
        }
        set
        {
            if (__hInstance != null)
            {
                __hInstance._isRunningItem = value;
            }
        }
    }

    /// <summary>
    /// Takes the leftmost key, uses that box as the active one if none is set, and rebuilds the
    /// local range and end packs when flagged. Then, for each box, it makes the box active if it is
    /// nearer world x 0 than the current active box, which leaves the nearest one active. It also
    /// scales each box by its distance from the centre.
    /// </summary>
    private void UpdateItemInGallery()
    {
        int i = 0;
        foreach (int k in _items.Keys)
        {
            i = k;
            break;
        }

        if (_activeItem == null)
        {
            activeItem = _items[i];
        }

        if (__recalcRange)
        {
            __minLocal = _items[i].transform.localPosition.x;
            if (!int.TryParse(_items[i].tag, out _startPack))
            {
                _startPack = 0;
            }
            __maxLocal = _items[i].transform.localPosition.x;
            if (!int.TryParse(_items[i].tag, out _endPack))
            {
                _endPack = 4;
            }
        }

        float v;
        foreach (GameObject itm in _items.Values)
        {
            if (__recalcRange)
            {
                v = itm.transform.localPosition.x;
                if (v < __minLocal)
                {
                    __minLocal = v;
                    if (!int.TryParse(itm.tag, out _startPack))
                    {
                        _startPack = 0;
                    }
                }
                if (v > __maxLocal)
                {
                    __maxLocal = v;
                    if (!int.TryParse(itm.tag, out _endPack))
                    {
                        _endPack = 4;
                    }
                }
            }
            v = itm.transform.position.x;
            if (Mathf.Abs(_activeItem.transform.position.x) > Mathf.Abs(v))
            {
                activeItem = itm;
            }
            float scale = 1f;
            if (Mathf.Abs(v) < _itemWidth)
            {
                // Example with growth 0.2: at |v| = 0 the scale is 1.2, at half a box width it is
                // about 1.14, and at a full width or more it stays 1.
                scale += activeItemGrowth * Mathf.Sin((_itemWidth - Mathf.Abs(v)) / _itemWidth * PI05);
            }
            itm.transform.localScale = new Vector3(scale, scale, 1f);
        }
        // The range is recalculated only on the pass after a wrap or in Start, because box
        // positions change only then.
        __recalcRange = false;
    }

    private bool __recalcRange = true;
    private float _itemWidth;
    private Vector3 __touchLocation = Vector3.zero;
    /// <summary>
    /// Every second, after a random 5 to 7.5 seconds since the last broadcast, waits for snaps and
    /// locks to clear. It then broadcasts the active box's content and picks a new random interval.
    /// </summary>
    private IEnumerator AsyncRunActiveScenario()
    {
        yield return null;
        float timeInterval = Random.Range(5f, 7.5f);

        while (!_isRunningItem)
        {
            yield return new WaitForSeconds(1f);

            if (Time.time - _lastTimeOfStartActScenario > timeInterval && activeItem)
            {
                while (_smoothIsMoving || lockItemController) yield return null;
                if (!_isRunningItem)
                {
                    if (Messenger.eventTable.ContainsKey("MiniOnActiveItem"))
                    {
                        // A locked box has the lock overlay as child 0 and its content as child 1,
                        // because the overlay is added to the source prefab before Start nests the
                        // content under the copy.
                        GameObject go = _activeItem.transform.GetChild(0).gameObject;
                        if (go.name.Contains("lockItem"))
                        {
                            go = _activeItem.transform.GetChild(1).gameObject;
                        }
                        Messenger.Broadcast<GameObject>("MiniOnActiveItem", go);
                    }

                    _lastTimeOfStartActScenario = Time.time;
                    timeInterval = Random.Range(5f, 7.5f);
                }
            }
        }
    }

    private bool _smoothIsMoving = false;

    private Vector3 _v_cached;
    /// <summary>
    /// Eases from start to end over time seconds along sin(acos(1 - t)), a quarter-circle ease-out:
    /// at t = 0.5 the carousel has covered about 0.87 of the distance. It stops if a pan clears
    /// _smoothIsMoving; otherwise it settles exactly at end, rearms the idle timer and broadcasts
    /// the active item and pack.
    /// </summary>
    IEnumerator AsyncMoveBetweenPoints(Vector3 start, Vector3 end, float time)
    {
        if (!_smoothIsMoving)
        {
            yield break;
        }
        float t = 0.0f;
        Vector3 move = end - start;
        // Refreshes the active box and scales at the current position before the first step.
        UpdateScrollBox(transform.localPosition);

        while (t < 1f)
        {
            if (!_smoothIsMoving)
            {
                yield break;
            }
            // The last frame may step t past 1, so the exact end position is applied after the
            // loop.
            t += Time.deltaTime * (1 / time);
            UpdateScrollBox(move * Mathf.Sin(Mathf.Acos((1 - t))) + start);
            yield return null;
        }
        UpdateScrollBox(end);
     
        _smoothIsMoving = false;
        _lastTimeOfStartActScenario = Time.time;

        if (Messenger.eventTable.ContainsKey("MiniOnActiveItem"))
        {
            GameObject go = _activeItem.transform.GetChild(0).gameObject;
            if (go.name.Contains("lockItem"))
            {
                go = _activeItem.transform.GetChild(1).gameObject;
            }
            Messenger.Broadcast<GameObject>("MiniOnActiveItem", go);
        }
        if (Messenger.eventTable.ContainsKey("MiniOnSelectPack"))
        {
            Messenger.Broadcast<int>("MiniOnSelectPack", _packIndex);
        }
    }

    /// <summary>
    /// Uses the same easing but cannot be interrupted by a pan. It holds _tapLock and _isMovingPack
    /// for its whole run, which blocks taps, gestures and the activeItem broadcast, then releases
    /// both before sending the deferred broadcasts.
    /// </summary>
    IEnumerator AsyncMovePack(Vector3 start, Vector3 end, float time)
    {
        _tapLock = true;
        _isMovingPack = true;
        float t = 0.0f;
             UpdateScrollBox(transform.localPosition);
        Vector3 move = end - start;
        while (t < 1f)
        {
            t += Time.deltaTime * (1 / time);
            UpdateScrollBox(move * Mathf.Sin(Mathf.Acos((1 - t))) + start);
            yield return null;
        }
        UpdateScrollBox(end);

        _lastTimeOfStartActScenario = Time.time;

        _tapLock = false;
        _isMovingPack = false;
        if (Messenger.eventTable.ContainsKey("MiniOnActiveItem"))
        {
            GameObject go = _activeItem.transform.GetChild(0).gameObject;
            if (go.name.Contains("lockItem"))
            {
                go = _activeItem.transform.GetChild(1).gameObject;
            }
            Messenger.Broadcast<GameObject>("MiniOnActiveItem", go);
        }
        if (Messenger.eventTable.ContainsKey("MiniOnSelectPack"))
        {
            Messenger.Broadcast<int>("MiniOnSelectPack", _packIndex);
        }
    }
    private bool _tapLock = false;
    /// <summary>
    /// True while a pack animation holds the tap lock or the app state shows a UI view; gestures
    /// and taps are ignored then.
    /// </summary>
    private bool lockItemController
    {
        get
        {
            if (_tapLock || _appState.IsShowUIView)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// A tap on the active box starts the game, or opens the purchase flow if the box is locked. A
    /// tap on the box one step to either side animates one step toward it, and any other tap does
    /// nothing. Neighbour taps are ignored while any move is running.
    /// </summary>
    private void OnBoxTap(Vector3 mousePos)
    {
        if (lockItemController || _activeItem == null)
        {
            return;
        }

        RaycastHit hit;

        if (_activeItem.GetComponent<Collider>().Raycast(workCamera.ScreenPointToRay(mousePos), out hit, _colliderDistance))
        {
            // The object is under the finger.
            if (Messenger.eventTable.ContainsKey("MiniOnStartGame"))
            {
                MgAudioHelper.Click(1f);
                GameObject itemGo = _activeItem.transform.GetChild(0).gameObject;
                if (itemGo.name.Contains("lockItem"))
                {
                    // The overlay is still active, so the pack is not unlocked yet; the box tag is
                    // the pack index into the product list.
                    if (itemGo.activeSelf)
                    {
                        // show purchase dialog here
                        int _tag;
                        if (int.TryParse(_activeItem.tag, out _tag))
                        {
                            GetPurchases(_tag);
                        }
                        return;
                    }
                    else
                    {
                        itemGo = _activeItem.transform.GetChild(1).gameObject;
                    }

                }

                if (Messenger.eventTable.ContainsKey(AppState.EventTypes.cpStampAction))
                {
                    // Stamps are shown before the game starts with the content child.
                    Messenger.Broadcast<CPStampAction, bool>(AppState.EventTypes.cpStampAction, CPStampAction.Show, false);
                }
              
                Messenger.Broadcast<GameObject>("MiniOnStartGame", itemGo);
            }
            return;
        }

        if (_isMovingPack || _smoothIsMoving)
        {
            return;
        }
        // Neighbours are found by key: the active box's truncated local x plus or minus the
        // truncated item step.
        int xCentered = (int)_activeItem.transform.localPosition.x;
        GameObject box;
        Vector3 newPosition = transform.localPosition;
        if (_items.ContainsKey(xCentered + (int)_itemWFull))
        {
            box = _items[xCentered + (int)_itemWFull];
            if (box.GetComponent<Collider>().Raycast(workCamera.ScreenPointToRay(mousePos), out hit, _colliderDistance))
            {
                _tapLock = true;
                _isMovingPack = true;
                // Tapping the right neighbour moves the content left by one step so that box
                // becomes centred; the left neighbour below does the opposite.
                newPosition.x -= _itemWFull;

                StartCoroutine(AsyncMovePack(transform.localPosition, newPosition, 0.5f));
                return;
            }
        }
        if (_items.ContainsKey(xCentered - (int)_itemWFull))
        {
            box = _items[xCentered - (int)_itemWFull];
            if (box.GetComponent<Collider>().Raycast(workCamera.ScreenPointToRay(mousePos), out hit, _colliderDistance))
            {
                _tapLock = true;
                _isMovingPack = true;
                newPosition.x += _itemWFull;

                StartCoroutine(AsyncMovePack(transform.localPosition, newPosition, 0.5f));
                return;
            }
        }
    }

    /// <summary>
    /// Jumps to item p_itemIndex of pack p_packIndex. It uses the first returned box tagged with
    /// that pack whose parent is this carousel and sets the target x so that box, offset by the
    /// item index in steps, sits at the centre. Pack indices outside 0 to 4 are ignored.
    /// </summary>
    private void OnPackTap(int p_packIndex, int p_itemIndex)
    {
        if(p_packIndex <0 || p_packIndex>= packCount)
        {
            return;
        }
        if (lockItemController || _smoothIsMoving || _activeItem == null)
        {
            return;
        }
        UpdateScrollBox(transform.localPosition);

        Vector3 newPosition = transform.localPosition;
        GameObject[] packItems = GameObject.FindGameObjectsWithTag("" + p_packIndex);
        if (packItems != null && packItems.Length > 0)
        {
            for (int i = 0; i < packItems.Length; i++)
            {
                if (packItems[i].transform.parent == transform)
                {
                    newPosition.x = -packItems[i].transform.localPosition.x - p_itemIndex * _itemWFull;
                    break;
                }
            }
        }

        // The first call, from Start, places the carousel instantly and blocks taps until the
        // helper's callback after a wait of 4.
        if (__firstClickToPack)
        {
            __firstClickToPack = false;

            UpdateScrollBox(newPosition);
            _tapLock = true;
            StartCoroutine(MgCoroutineHelper.WaitThenCallback(4, () =>
            {
                _tapLock = false;
            }));
            return;
        }
        GameObject itemGo = _activeItem.transform.GetChild(0).gameObject;
        if (itemGo.name.Contains("lockItem"))
        {
            itemGo = _activeItem.transform.GetChild(1).gameObject;
        }
        // The item index is the digit in the third character of the content child's name, or 0 if
        // that character is not a digit.
        if (!int.TryParse(itemGo.name[2] + "", out _itemIndex))
        {
            _itemIndex = 0;
        }
        
        _tapLock = true;
        _isMovingPack = true;
        // When the current item is third or later in its pack and the target is the next pack (4
        // wraps to 0), the carousel animates straight there, faster for later items: item 2 takes
        // 0.6 s and item 5 takes 0.3 s.
        if (_itemIndex >= 2 && (_packIndex + 1) % packCount == p_packIndex)
        {
            StartCoroutine(AsyncMovePack(transform.localPosition, newPosition, 0.8f - _itemIndex * 0.1f));
            return;
        }

        Vector3 lastPosition = newPosition;
        // Otherwise the carousel jumps instantly one pack width past the target and slides back
        // over 0.8 s. For example, with a step of 400, a target of -2000 and a higher pack, it
        // starts at 400 and eases to -2000.
        newPosition.x = p_packIndex > _packIndex ? lastPosition.x + _itemWFull * itemInPack : lastPosition.x - _itemWFull * itemInPack;

        UpdateScrollBox(newPosition);
        StartCoroutine(AsyncMovePack(newPosition, lastPosition, 0.8f));
        StartCoroutine(MgCoroutineHelper.WaitThenCallback(0.8f, () =>
        {
            if (Messenger.eventTable.ContainsKey(AppState.EventTypes.cpStampAction))
            {
                Messenger.Broadcast<CPStampAction, bool>(AppState.EventTypes.cpStampAction, CPStampAction.Show, true);
            }
        }));
    }

    /// <summary>
    /// Replaces each source prefab reference with a scene copy beside the carousel, then adds a
    /// lock overlay to the copies whose pack product is not unlocked. Each box Start clones from a
    /// locked copy therefore carries the overlay as its first child.
    /// </summary>
    private void OnUnLockProducts()
    {
        int idx = 0;
        GameObject _go;
        for (idx = 0; idx < sourceBoxes.Length; idx++)
        {
             _go = Instantiate(sourceBoxes[idx], Vector3.zero, Quaternion.identity) as GameObject;
            if (_go)
            {
                _go.name = sourceBoxes[idx].name;
                _go.transform.parent = transform.parent;
                sourceBoxes[idx] = _go;
            }
        }
        int _tag = 0;
        InAppProducts inApps = InAppProducts.instance;
        foreach (GameObject _parent in sourceBoxes)
        {
            if (int.TryParse(_parent.tag, out _tag))
            {
                // The pack tag indexes the product id list, so it must stay within that list's
                // range.
                if (!inApps.GetUnlock(__products[_tag]))
                {
                 _go = Instantiate(lockItem, Vector3.zero, Quaternion.identity) as GameObject;
                    if (_go)
                    {
                        _go.name = lockItem.name;
                        _go.transform.parent = _parent.transform;
                        _go.transform.localPosition = lockItem.transform.localPosition;
                        _go.transform.localRotation = lockItem.transform.localRotation;
                    }
                }
            }
        }
    }

    private string[] __products = new string[] {"com.melrovik.drawing.mi.blue",
                                                    "com.melrovik.drawing.mi.red",
                                                  "com.melrovik.drawing.mi.orange",
                                                    "com.melrovik.drawing.mi.green",
                                                 "com.melrovik.drawing.mi.purple",
                                              "com.melrovik.drawing.mi.unlockfull"};

    /// <summary>
    /// With in-app purchases enabled, asks for the purchase view for the pack's product inside
    /// uiContainer; otherwise asks for the full-version view. If no listener is registered it only
    /// logs an error.
    /// </summary>
    private void GetPurchases(int productIdx)
    {
        if (_iapEnable)
        {

            if (Messenger.eventTable.ContainsKey(AppState.EventTypes.iapCreateUIView))
            {
                Messenger.Broadcast<string, GameObject>(AppState.EventTypes.iapCreateUIView, __products[productIdx], uiContainer);
            }
            else
            {
                Debug.LogError((gameObject.name + ":IAPUILockButton: Not config InApp!").AddTime());
            }
        }
        else
        {
            if (Messenger.eventTable.ContainsKey(AppState.EventTypes.gfvCreateUIView))
            {
                Messenger.Broadcast<GameObject>(AppState.EventTypes.gfvCreateUIView, uiContainer);
            }
            else
            {
                Debug.LogError((gameObject.name + ":IAPUILockButton: Not config Get Full Version !").AddTime());
            }
        }
    }

    private bool _iapEnable = false;

    //it's invoked on dismiss/purchase purchase/restore restore/purchased
    private void OnActionComplete(IAPAction command, string a_productId, bool didSucceed, string error)
    {
        // Only a successful purchase or restore triggers a lock refresh; dismissals and failures
        // do nothing.
        if (!didSucceed)
        {
            return;
        }
        if (command == IAPAction.Restore || command == IAPAction.Purchase)
        {
            OnUnlockProduct(true);
        }
    }

    private void OnIdleRestored(string a_productId, bool didSucceed, string error)
    {
        if (!didSucceed)
        {
            return;
        }
        OnUnlockProduct(true);
    }

    

    /// <summary>
    /// Destroys the lock overlay of every box whose pack product is now unlocked. Once it is gone,
    /// child 0 is the content, so the name checks elsewhere fall through to it.
    /// </summary>
    private void OnUnlockProduct(bool productRefreshed)
    {
        if (!productRefreshed)
        {
            return;
        }
        InAppProducts inApps = InAppProducts.instance;
        int _tag = 0;
        foreach (KeyValuePair<int, GameObject> packItem in _items)
        {
            if (int.TryParse(packItem.Value.tag, out _tag))
            {
                if (inApps.GetUnlock(__products[_tag]))
                {
                    GameObject itemGo = packItem.Value.transform.GetChild(0).gameObject;
                    if (itemGo.name.Contains("lockItem"))
                    {
                        Destroy(itemGo);
                    }
                }
            }
        }
    }
    // Use this for initialization
    protected override void Awake()
    {
        // The pack-click listener is added only after the helper's wait of 3, so pack clicks sent
        // earlier are not received.
        base.Awake();
        Messenger.AddListener<bool>(AppState.EventTypes.iapAfterCloseUIView, OnUnlockProduct);
        Messenger.AddListener<IAPAction, string, bool, string>(AppState.EventTypes.iapActionComplete, OnActionComplete);
        Messenger.AddListener<string, bool, string>(AppState.EventTypes.iapIdleRestored, OnIdleRestored);
        StartCoroutine(MgCoroutineHelper.WaitThenCallback(3, () =>
        {
            Messenger.AddListener<int, int>("MiniOnClickPack", OnPackTap);
        }));
    }
    
    private void Start()
    {
        Application.targetFrameRate = 60;
        MgScreenFaderController.Stop();

        // The overlays must be added to the source prefabs before Start clones them into boxes.
        _iapEnable = AppSettings.instance.IAP.enabled;
        OnUnLockProducts();
        _appState = GlobalSingletonBehaviour<AppState>.instance;
        __recalcRange = true;
        __hInstance = this;
        // Default pack when nothing is saved: 2 for the full app type, 0 otherwise.
        int _packIndexFirst = AppSettings.instance.appInfo.activeAppType== MageAppType.Full? 2:0;//2- fiy, 0 free
        int _packIdx = PlayerPrefs.GetInt("MG_packIdx", _packIndexFirst);
        _itemIndex = PlayerPrefs.GetInt("MG_boxIdx", 0);

        if (workCamera == null)
        {
            workCamera = Camera.main;
        }
        // Extends every raycast by the camera's far clip plane.
        _colliderDistance += workCamera.farClipPlane;
        if (uiContainer == null)
        {
            uiContainer = workCamera.gameObject.FindChild("UIContainer");
        }
        if (tkIgnoreBounds == null || tkIgnoreBounds.Length < 1)
        {
            tkIgnoreBounds = GameObject.FindGameObjectsWithTag("TKIgnoreBound");
        }
        if (tkIgnoreBounds == null)
        {
            tkIgnoreBounds = new GameObject[0];
        }

        MageAppAspectRatio _aspect = _appState.aspect;
        if (!ItemDistanceByAspect.ContainsKey(_aspect))
        {
            _aspect = MageAppAspectRatio.AspectOthers;
        }

        // The step comes from the first source box's renderer width plus the gap for the current
        // aspect ratio.
        _itemDistance = ItemDistanceByAspect[_aspect];
        Bounds _bounds = sourceBoxes[0].GetComponent<Renderer>().bounds;
        _itemWidth = _bounds.size.x;
        _itemWFull = _itemWidth + _itemDistance;
        _galerryH = _bounds.size.y + 64f;
        // The touch area is three item steps wide, centred on the source box bounds.
        _galleryBounds = new Bounds(_bounds.center, new Vector3(3f * _itemWFull, _galerryH, 0f));

        // The orthographic size is half the visible height, so these give screen pixels per world
        // unit.
        _multiplyUnits = new Vector2(Screen.width / (2.0f * workCamera.orthographicSize * workCamera.aspect), Screen.height / (2.0f * workCamera.orthographicSize));

        _items = new SortedDictionary<int, GameObject>();

        GameObject _parentGo = GameObject.Find("MainSceneObject");
        countDraft = _parentGo.transform.childCount;
        // Length runs from the first to the last box; the shift is the whole count of steps, one
        // more than the length.
        __galleryLength = _itemWFull * (countDraft - 1);
        __galleryShift = (int)_itemWFull * countDraft;

        Vector3 newPos = Vector3.zero;
        // Centres the strip, with integer division of the count: 30 boxes with a step of 400 start
        // at -6000 and end at 5600.
        newPos.x = -(countDraft / 2 * _itemWFull);

        int _packIdxX = 0;

        for (int i = 0; i < countDraft; i++)
        {
            GameObject _sourceBox = _parentGo.transform.GetChild(i).gameObject;
            // The pack comes from the first character of the child's name; values outside 0 to 4
            // fall back to pack 0.
            _packIdxX = System.Convert.ToInt32(_sourceBox.name[0] + "");
            if (_packIdxX < 0 || _packIdxX > 4)
            {
                _packIdxX = 0;
            }

            GameObject box = Instantiate(sourceBoxes[_packIdxX], Vector3.zero, Quaternion.identity) as GameObject;
            box.name = sourceBoxes[_packIdxX].name + i;
            _items.Add((int)newPos.x, box);
            box.transform.parent = transform;
            box.transform.localPosition = newPos;
            newPos.x += _itemWFull;

            GameObject _modelBox = Instantiate(_sourceBox, Vector3.zero, Quaternion.identity) as GameObject;
            _modelBox.transform.parent = box.transform;
            _modelBox.transform.localPosition = Vector3.zero;
            GameObject _sandBox = new GameObject("sandBox");
            _sandBox.transform.parent = _modelBox.transform;
            MiniItemController _modelMmic = _modelBox.GetComponent<MiniItemController>();
            _modelMmic.source = _sourceBox;
            _modelMmic.packIndex = _packIdxX;
            // Strips Looker components from the copy, including those on inactive children.
            Looker[] _looker = _modelBox.GetComponentsInChildren<Looker>(true);
            for (int u = 0; u < _looker.Length; u++)
            {
                DestroyObject(_looker[u]);
            }
            _modelBox.SetActive(true);
        }

        // The source copies are destroyed once every box has been cloned from them.
        for (int i = 0; i < sourceBoxes.Length; i++)
        {
            DestroyObject(sourceBoxes[i]);
            sourceBoxes[i] = null;
        }

        // Starts the idle broadcast timer from now.
        _lastTimeOfStartActScenario = Time.time;

        __firstClickToPack = true;
        AddRecognizers();
        // Sets the active box and range before OnPackTap restores the saved position.
        UpdateItemInGallery();
        OnPackTap(_packIdx, _itemIndex);
        StartCoroutine(AsyncRunActiveScenario());
    }

    /// <summary>
    /// Saves the active pack and the item index read from the content name's third character, or 0
    /// when there is no active box or no digit there.
    /// </summary>
    private void OnDisable()
    {
        string _itemName;
        if (_activeItem != null)
        {
            GameObject itemGo = _activeItem.transform.GetChild(0).gameObject;
            if (itemGo.name.Contains("lockItem"))
            {
                itemGo = _activeItem.transform.GetChild(1).gameObject;
            }
            _itemName = itemGo.name;

            if (!int.TryParse(_itemName[2].ToString(), out _itemIndex))
            {
                _itemIndex = 0;
            }
        }
        else
        {
            _itemIndex = 0;
        }
        PlayerPrefs.SetInt("MG_packIdx", _packIndex);
        PlayerPrefs.SetInt("MG_boxIdx", _itemIndex);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Clears the static instance so the static properties return false, and removes only the
    /// listeners whose event keys are still in the table.
    /// </summary>
    private void OnDestroy()
    {
        __hInstance = null;
        if (Messenger.eventTable.ContainsKey(AppState.EventTypes.iapAfterCloseUIView))
        {
            Messenger.RemoveListener<bool>(AppState.EventTypes.iapAfterCloseUIView, OnUnlockProduct);
        }
        if (Messenger.eventTable.ContainsKey(AppState.EventTypes.iapActionComplete))
        {
            Messenger.RemoveListener<IAPAction, string, bool, string>(AppState.EventTypes.iapActionComplete, OnActionComplete);
        }
        if (Messenger.eventTable.ContainsKey(AppState.EventTypes.iapIdleRestored))
        {
            Messenger.RemoveListener<string, bool, string>(AppState.EventTypes.iapIdleRestored, OnIdleRestored);
        }
        if (Messenger.eventTable.ContainsKey("MiniOnClickPack"))
        {
            Messenger.RemoveListener<int, int>("MiniOnClickPack", OnPackTap);
        }
        RemoveRecognizers();
    }
}
