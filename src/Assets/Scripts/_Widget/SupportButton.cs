/*
 * Opens a configurable UI view when touched, with an optional parental gate and screen fade.
 * DoTouch adds modeUIView to AppState.UIViewMode and broadcasts beforeCreateUIView. The gate, if
 * on, then leads to OnAction, which runs DoAction directly or between a fade-out and a fade-in
 * while the button is disabled. DoAction instantiates the cached prefab under UIContainer with the
 * set local transform, and broadcasts showUIView with whether a view was made. The mode flag is
 * removed by a closeUIView message for the same mode, or when the gate is refused.
 */
using UnityEngine;
using FullInspector;
using Mage.Effects;
using System;

[DisallowMultipleComponent]
public class SupportButton : ButtonWidget
{
    [InspectorName("UIContainer")]
    [InspectorHeader("Настройки создания UIView")]
    [InspectorTooltip("Родительский объект для загружаемого префаба UIView")]
    [InspectorCategory("Action")]
    public GameObject UIContainer;

    [InspectorName("Auto Bind UIContainer")]
    [InspectorCategory("Action")]
    public bool autoBindUIContainer = true;

    [InspectorCategory("Action")]
    public string uriUIView = "UI/AboutMelrovik";
    /// <summary>
    /// Inspector condition for the transform fields: true when a container is set or auto-bind is
    /// on.
    /// </summary>
    bool isUIContainer
    {
        get
        {
            return (UIContainer != null || autoBindUIContainer);
        }
    }

    [InspectorName("Position UIView")]
    [InspectorShowIf("isUIContainer")]
    [InspectorTooltip("Относительно родительский объект UIContainer")]
    [InspectorCategory("Action")]
    public Vector3 positionUIView = new Vector3(-41.0f, -13.0f, -7.0f);

    [InspectorName("Scale UIView")]
    [InspectorShowIf("isUIContainer")]
    [InspectorTooltip("Относительно родительский объект UIContainer")]
    [InspectorCategory("Action")]
    public Vector3 scaleUIView = Vector3.one;

    [InspectorName("Rotation UIView")]
    [InspectorShowIf("isUIContainer")]
    [InspectorTooltip("Относительно родительский объект UIContainer")]
    [InspectorCategory("Action")]
    public Quaternion rotationUIView = Quaternion.identity;

    [InspectorComment(CommentType.None, "Режим отображения UIView")]
    [InspectorCategory("Action")]
    public MageAppUIViewMode modeUIView;

    [InspectorComment(CommentType.None, "Эффект перехода")]
    [InspectorCategory("Action")]
    public bool fading;

    [InspectorShowIf("fading")]
    [InspectorCategory("Action")]
    public float fadingOutTime = 0.5f;

    [InspectorCategory("Action")]
    [InspectorShowIf("fading")]
    public float fadingInTime = 0.5f;

    /// <summary>
    /// Holds the loaded prefab asset, not an instance; it is loaded once and reused for every
    /// touch.
    /// </summary>
    GameObject _handleView;
    AppState _appState;

    GameObject GetHandleUIView()
    {
        if (_handleView != null) return _handleView;

        if (AppSettings.Instance.appInfo.ActiveAppType == MageAppType.Lite)
        {
            // Lite builds first try the path with the enum name appended, e.g. "UI/AboutMelrovik"
            // becomes "UI/AboutMelrovikLite", then the plain path.
            string uri = uriUIView + Enum.GetName(typeof(MageAppType), MageAppType.Lite);
            _handleView = Resources.Load<GameObject>(uri);
            if (_handleView == null)
                _handleView = Resources.Load<GameObject>(uriUIView);
        }
        else
        {
			_handleView = Resources.Load<GameObject>(uriUIView);
        }
        return _handleView;
    }

    void OnCloseUIView(MageAppUIViewMode mode)
    {
        if (mode != modeUIView) return;
		
        // Clears only this button's mode bits and leaves any other modes in UIViewMode set.
        _appState.UIViewMode &= ~modeUIView;
    }

    protected override void DoAwake()
    {
        base.DoAwake();
        _appState = GlobalSingletonBehaviour<AppState>.Instance;
        Messenger.AddListener<MageAppUIViewMode>(AppState.EventTypes.closeUIView, OnCloseUIView);
        // Looked up by name only when no container is assigned; if none is found the view is
        // created without a parent.
        if (UIContainer == null && autoBindUIContainer)
            UIContainer = GameObject.Find("UIContainer");
    }

    protected override bool DoBreakTouch()
    {
		// Turning off isTouchEffect on every check makes the base Touch take its immediate path,
		// so DoTouch runs inside Touch with no wobble, even if the effect is enabled in the
		// inspector.
		widgetSettings.isTouchEffect = false;
        return !widgetSettings.canExecute;
    }

    protected void DoAction()
    {
        if (_handleView == null) _handleView = GetHandleUIView();

        bool isUIView = _handleView != null;
		
        if (isUIView)
        {

            var uiView = Instantiate(_handleView) as GameObject;
            
            // Without a container, the instance keeps the prefab's own transform at the scene
            // root.
            if (UIContainer)
            {
                    uiView.transform.parent = UIContainer.transform;
                    uiView.transform.localPosition = positionUIView;
                    uiView.transform.localRotation = rotationUIView;
                    uiView.transform.localScale = scaleUIView;
            }
		}

        // Broadcast even when no prefab was found, with false, so listeners learn that nothing was
        // created.
        if (Messenger.eventTable.ContainsKey(AppState.EventTypes.showUIView))
            Messenger.Broadcast(AppState.EventTypes.showUIView, modeUIView, isUIView);
    }

    protected void OnAction()
    {
        if (!fading)
        {
            DoAction();
            return;
        }

        // Disabling canExecute also turns off the collider through its setter. The button is
        // enabled again only after the fade-out time plus 0.2, then a wait of 1, then the fade-in
        // time.
        widgetSettings.canExecute = false;
        MgScreenFaderController.Run(MageAppFadingMode.OutContinued, fadingOutTime);
        StartCoroutine(
            MgCoroutineHelper.WaitThenCallback(fadingOutTime + .2f,
            () => {
                DoAction();
                MgScreenFaderController.Run(MageAppFadingMode.In, fadingInTime);
                StartCoroutine(
                    MgCoroutineHelper.WaitThenCallback(1,
                    () => {
                        StartCoroutine(
                            MgCoroutineHelper.WaitThenCallback(fadingInTime,
                            () => { widgetSettings.canExecute = true; })
                            );
                    })
                    );
            })
            );
    }

    protected override void DoTouch()
    {
        // Set before the gate and the beforeCreateUIView broadcast; the refusal callback below
        // removes it again.
        _appState.UIViewMode |= modeUIView;
		
        if (Messenger.eventTable.ContainsKey(AppState.EventTypes.beforeCreateUIView))
            Messenger.Broadcast(AppState.EventTypes.beforeCreateUIView, modeUIView);

        if (widgetSettings.parentalGate)
        {
            _appState.parentalGateSvc.CreateUIView(
                p => {
                    // запускаем событие присоедения панели в основную сцену к UIContainer
                    OnAction();
                },
                r => {
                    // отменили создание панели
                    _appState.UIViewMode &= ~modeUIView;
                    if (Messenger.eventTable.ContainsKey(AppState.EventTypes.cancelCreateUIView))
                        Messenger.Broadcast(AppState.EventTypes.cancelCreateUIView, modeUIView);
                }
                );
        }
        else
            OnAction();

    }

}
