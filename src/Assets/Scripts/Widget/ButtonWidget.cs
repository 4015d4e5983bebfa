/*
 * Turns mouse-style press events into a button touch with an optional scale wobble, and hands the
 * real work to subclasses through DoTouch. Touch checks a counter shared by every ButtonWidget,
 * this button's busy flags and DoBreakTouch. It then plays the click, marks the touch started and
 * raises the counter. With isTouchEffect off, DoTouch runs at once and the touch completes in the
 * same call. With it on, LateUpdate calls ReactionEffect each frame until WobbleReaction reports
 * the end, then DoTouch runs (unless asyncTouch already started it) and the widget eases back to
 * its initial scale over afterTouchSkipFrames frames.
 */
using System;
using FullInspector;
using UnityEngine;

public class ButtonWidget : MonoBehaviour
{

    [Serializable]
    public class ButtonWidgetSettings : BaseObject
    {
        [InspectorOrder(1)]
        public GameObject widget;

        [InspectorOrder(1.1f)]
        public bool parentalGate = true;

        [InspectorOrder(1.2f)]
        public bool isAudioEffect = true;

        [InspectorOrder(1.3f)]
        public bool useMouseDown = false;

        [NonSerialized]
        [HideInInspector]
        public Collider widgetCollider;

        [InspectorHidePrimary]
        [SerializeField]
        protected bool _canExecute = true;
        /// <summary>
        /// Setting this also enables or disables widgetCollider, which Awake fills from this
        /// GameObject; before Awake the setter changes only the flag.
        /// </summary>
        [InspectorOrder(1.4f)]
        [ShowInInspector]
        public bool canExecute
        {
            get
            {
                return _canExecute;
            }
            set
            {
                _canExecute = value;
                if (widgetCollider != null)
                    widgetCollider.enabled = value;
            }
        }

        //WOBBLE NOISE
        [InspectorMargin(8)]
        [InspectorComment("Wobble effect при нажатии")]
        [InspectorOrder(1.5f)]
        public bool isTouchEffect = true;

        [InspectorOrder(1.6f)]
        [InspectorShowIf("isTouchEffect")]
        public TouchEffectParameters touchEffect;

        // ADVANCED
        [InspectorMargin(12)]
        [InspectorComment(CommentType.None ,"Дополнительные параметры синхронизации touch")]
        [InspectorOrder(2)]
        public bool showAdvncedMode = false;

        [InspectorShowIf("showAdvncedMode")]
        [InspectorOrder(2.1f)]
        public int afterTouchSkipFrames = 0;

        [InspectorOrder(2.2f)]
        [InspectorShowIf("showAdvncedMode")]
        public bool ignoreMultiTouch = true;

        /// <summary>
        /// Read only when isTouchEffect is on; then DoTouch starts from Touch instead of after the
        /// wobble.
        /// </summary>
        [InspectorShowIf("showAdvncedMode")]
        [InspectorOrder(2.3f)]
        // true -> frame skip в самой задаче
        public bool asyncTouch = false;

        /// <summary>
        /// Delay handed to the coroutine helper before the async DoTouch; zero or less calls
        /// DoTouch inside Touch.
        /// </summary>
        [InspectorShowIf("showAdvncedMode")]
        [InspectorOrder(2.35f)]
        public int asyncFrameRunTouch = 2;

    }

    public ButtonWidgetSettings widgetSettings;
   
    private Vector3 _initialScale = Vector3.one;
    private Vector3 _selectedScale = Vector3.one;
    private Vector3 _deltaScale = Vector3.zero;

    protected bool _isWidgetTouch = false;
    protected bool _isWidgetTouchComplete = true;

    protected int _countFrame = 0;
    private bool _isReaction = false;

    private float _startTime;
    private bool _isLeaveMouse = false;

    // counter of process widget
    protected static int __countTouchInProcess = 0;
    /// <summary>
    /// Zeroes the shared count, so buttons with ignoreMultiTouch accept touches again even if a
    /// touch never completed.
    /// </summary>
    public static void ResetTouchInProcess()
    {
        __countTouchInProcess = 0;
    }
    public static int countTouchInProcess
    {
        get { return __countTouchInProcess; }
    }


    public bool isWidgetTouch
    {
        get { return _isWidgetTouch; }
    }

    public bool isWidgetTouchComplete
    {
        get { return _isWidgetTouchComplete; }
    }

    /// <summary>
    /// Takes the widget's current scale as the new base and drops any pending shrink step from the
    /// last touch.
    /// </summary>
    public void RefreshWidgetScale()
    {
        _initialScale = widgetSettings.widget.transform.localScale;
        _selectedScale = _initialScale;
        _deltaScale = Vector3.zero;
    }

    public void UpdateWidgetScale(Vector3 widgetLocalScale)
    {
        widgetSettings.widget.transform.localScale = widgetLocalScale;
        RefreshWidgetScale();
    }

    #region PROTECTED VIRTUAL METHODS
    protected virtual void DoAwake()
    {}

    protected virtual void DoStart()
    {}

    // break calling touch
    protected virtual bool DoBreakTouch()
    {
        return !widgetSettings.canExecute;
    }

    protected virtual void DoTouch()
    {}

    protected virtual void DoDestroy()
    {}
    #endregion

    #region TOUCH MANAGER

    /// <summary>
    /// Checks run in this order: the shared counter (only with ignoreMultiTouch), this button's
    /// unfinished touch, then DoBreakTouch. A rejected touch plays no sound and changes no state.
    /// Example: while another button wobbles the counter is 1, so a second ignoreMultiTouch button
    /// returns at the first check.
    /// </summary>
    protected void Touch()
    { 
        // Antispam
        if (widgetSettings.ignoreMultiTouch && __countTouchInProcess > 0)
            return;

        // анти многократные обработки нажатий
        if (_isWidgetTouch && !_isWidgetTouchComplete)
            return;

        // Отменяем?
        if (DoBreakTouch()) return;

        // обработка touch звука
        if (widgetSettings.isAudioEffect)
            MgAudioHelper.Click();


        // начали обработку нажатия
        _isWidgetTouch = true;
        _isWidgetTouchComplete = false;

        __countTouchInProcess++;

        if (widgetSettings.isTouchEffect)
        {
            // The wobble and the later shrink-back are measured from the scale at the moment of
            // touch.
            _initialScale = widgetSettings.widget.transform.localScale;
            _startTime = Time.time;
            _isReaction = true;

            //  запускаем  DoTouch();
            if (widgetSettings.asyncTouch)
            {
                if (widgetSettings.asyncFrameRunTouch <= 0)
                    DoTouch();
                else
                {
                    StartCoroutine(
                        MgCoroutineHelper.WaitThenCallback(widgetSettings.asyncFrameRunTouch,
                        () => {
                            DoTouch();
                            }));
                }
            }
        }
        else {
            // Без перехода отрабатываем сразу
            DoTouch();

            // The touch completes here; LateUpdate still clears _isWidgetTouch afterwards, once
            // afterTouchSkipFrames frames have passed.
            _isWidgetTouchComplete = true;

            --__countTouchInProcess;
            if (__countTouchInProcess < 0)
                __countTouchInProcess = 0;
        }
    }

    // type WOBBLE + PERIOD
    protected void ReactionEffect()
    {
        // Target scale is the initial scale times extraScale per axis, e.g. (2,2,2) by (1.2,1.2,1)
        // gives (2.4,2.4,2); WobbleReaction adjusts it and returns whether the effect is still
        // running. Progress 0.25 s after a touch with duration 0.5 is 0.5.
        Vector3 toScale = Vector3.Scale(_initialScale, widgetSettings.touchEffect.extraScale);
        // Progress in 0...1
        float progress = (Time.time - _startTime) / widgetSettings.touchEffect.duration;

        // Reaction
        _isReaction = widgetSettings.touchEffect.WobbleReaction(progress, ref toScale);
        if (_isReaction)
        {
            if (widgetSettings.widget)
                widgetSettings.widget.transform.localScale = toScale;      
        }
        else
        {
            /// отрабатываем последующую обработку через кадры
            _deltaScale = widgetSettings.widget.transform.localScale - _initialScale;
            
            // The offset left by the wobble is split into afterTouchSkipFrames equal steps that
            // LateUpdate subtracts one per frame. For example, scale 1.3 over a base of 1.0 with 3
            // frames gives 0.1 per frame. With 0 the offset is kept whole and LateUpdate snaps
            // straight back to _initialScale.
            if (widgetSettings.afterTouchSkipFrames > 0)
                _deltaScale = (1.0f / widgetSettings.afterTouchSkipFrames) * _deltaScale;

            //  отрабатываем DoTouch();
            if (!widgetSettings.asyncTouch)
                DoTouch();

            // With asyncTouch this completion does not wait for the delayed DoTouch to have run.
            _isWidgetTouchComplete = true;
			
            --__countTouchInProcess;
            if (__countTouchInProcess < 0)
                __countTouchInProcess = 0;
        }
    }

    #endregion

    #region MONO BEHAVIOUR

    /// <summary>
    /// If no widget is set, this GameObject is scaled; the collider is always taken from this
    /// GameObject, not from the widget.
    /// </summary>
    private void Awake()
    {
        _countFrame = 0;
        _isWidgetTouch = false;
        _isWidgetTouchComplete = true;

        // не указан widget, определяем сам
        if (widgetSettings.widget == null)
        {
            widgetSettings.widget = gameObject;
        }


        widgetSettings.widgetCollider = gameObject.GetComponent<Collider>();
        _initialScale = widgetSettings.widget.transform.localScale;
        _selectedScale = _initialScale;

        DoAwake();
    }

    private void Start()
    {
        _initialScale = widgetSettings.widget.transform.localScale;
        _selectedScale = _initialScale;

        DoStart();
    }

    void OnMouseDownMT()
    {
        if (!widgetSettings.canExecute)
            return;

        // With useMouseDown the touch fires on press and no pressed scale is shown; otherwise the
        // press only shows selectedScale and the touch waits for release.
        if (widgetSettings.useMouseDown)
            Touch();
        else
        {
            _selectedScale = Vector3.Scale(_initialScale, widgetSettings.touchEffect.selectedScale);
            if (widgetSettings.widget)
                widgetSettings.widget.transform.localScale = _selectedScale;
        }

        _isLeaveMouse = true;
    }

    void OnMouseExitMT()
    {
        // Skipped while a wobble runs, since ReactionEffect sets the scale itself each frame.
        if (!widgetSettings.useMouseDown && !_isReaction)
        {
            if (widgetSettings.widget)
                widgetSettings.widget.transform.localScale = _initialScale;
        }

        _isLeaveMouse = false;
    }

    void OnMouseUpAsButtonMT()
    {
        // A release counts only after a press on this button with no exit in between, and only
        // when useMouseDown is off.
        if (!widgetSettings.useMouseDown && _isLeaveMouse)
        {
            if (widgetSettings.widget)
                widgetSettings.widget.transform.localScale = _initialScale;
            Touch();
        }
    }

    /// <summary>
    /// The shrink-back runs before ReactionEffect, so a wobble that ends in this frame starts
    /// shrinking on the next one. After the last step the scale is set exactly to _initialScale,
    /// dropping any rounding left by the steps.
    /// </summary>
    void LateUpdate()
    {
        // Жизненный цикл TOUCH заврешен
        if (_isWidgetTouch && _isWidgetTouchComplete)
        { 
            // при afterTouchSkipFrames > 0 -> анимация размеров виджета
            if (_countFrame >= widgetSettings.afterTouchSkipFrames)
            {
                _countFrame = 0;
                _isWidgetTouch = false;
                if (widgetSettings.widget)
                    widgetSettings.widget.transform.localScale = _initialScale;
            }
            else {
                widgetSettings.widget.transform.localScale -= _deltaScale;
                _countFrame++;
            }
        }
        if (_isReaction)
        {
            ReactionEffect();
        }
    }

	void OnDestroy()
	{
        // убиваем виджет и надо восстановить глобальные параметры в процессе обработки.
        if (!_isWidgetTouchComplete)
        {
            // A widget destroyed mid-touch gives back its share of the counter, so
            // ignoreMultiTouch buttons are not blocked by it.
            __countTouchInProcess--;
            if (__countTouchInProcess < 0)
                __countTouchInProcess = 0;
        }

        DoDestroy();
	}

    #endregion
}
