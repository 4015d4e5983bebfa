/*
 * Opens a URL when touched. Subclasses override GetUri, the base touch flow calls DoTouch, and a
 * null or empty URI does nothing. Touch is refused when the button cannot execute, or when
 * AppState locks widgets and ignoreLockWidget is false. UriOpenButton picks its URL by runtime
 * platform.
 */
using UnityEngine;
using System.Collections.Generic;
using FullInspector;

public class BaseOpenUrlButton : ButtonWidget
{
    [InspectorMargin(16)]
    [InspectorTooltip("Если false то позволяет блокировать обработку Touch через AppState.Instance.lockWidgets")]
    [InspectorCategory("Action")]
    public bool ignoreLockWidget = false;

    public virtual string GetUri()
    {
        return string.Empty;
    }

    protected override bool DoBreakTouch()
    {
        return (!ignoreLockWidget && GlobalSingletonBehaviour<AppState>.instance.lockWidgets)
            || !widgetSettings.canExecute;
    }

    protected override void DoTouch()
    {
        string uri = GetUri();
        if (string.IsNullOrEmpty(uri)) return;

        // With the gate on, the URL opens only from the gate's success callback; no refusal
        // callback is passed.
        if (widgetSettings.parentalGate)
            GlobalSingletonBehaviour<AppState>.instance.parentalGateSvc.CreateUIView(p => { Application.OpenURL(uri); });
        else
            Application.OpenURL(uri);
    }
}

[DisallowMultipleComponent]
public class UriOpenButton : BaseOpenUrlButton
{

    [InspectorCategory("Action")]
    [InspectorMargin(12)]
    [InspectorOrder(1)]
    public string defaultUri;

    [SerializeField]
    [InspectorHidePrimary]
    private Dictionary<RuntimePlatform, string> _uri;

    [ShowInInspector]
    [InspectorCategory("Action")]
    [InspectorOrder(2)]
    public Dictionary<RuntimePlatform, string> uri
    {
        get
        {
            if (_uri == null)
                _uri = new Dictionary<RuntimePlatform, string>();
            // An empty map is rebuilt on read, with iPhone and Android both set to the current
            // defaultUri.
            if (_uri.Count < 1)
            {
                _uri = new Dictionary<RuntimePlatform, string>()
                    {
                        {RuntimePlatform.IPhonePlayer, defaultUri},
                        {RuntimePlatform.Android, defaultUri},
                    };
            }

            return _uri;
        }
        private set
        {
            _uri = value;
        }
    }

    public override string GetUri()
    {
        // Platforms with no entry, such as the editor, rely on defaultUri being passed as the
        // fallback argument.
        return uri.SafeGet(Application.platform, defaultUri);
    }

}
