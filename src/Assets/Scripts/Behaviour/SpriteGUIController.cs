using UnityEngine;
using Beldero.Utils;

/// <summary>
/// Finds the widget (among its SpriteGUIWidget children) under the pointer of MouseEmulator
/// </summary>
public class SpriteGUIController : MonoBehaviourSingleton<SpriteGUIController>
{
    SpriteGUIWidget widget_under_mouse;
    SpriteGUIWidget prev_widget_under_mouse;
    SpriteGUIWidget clicked_widget;

    SpriteGUIWidget emulated_widget;
    int emulated_updates;
    int synced_frame = -1;

    public SpriteGUIWidget WidgetUnderMouse
    {
        get { Sync(); return widget_under_mouse; }
    }

    /// <summary>
    /// WidgetUnderMouse of the previous frame
    /// </summary>
    public SpriteGUIWidget PrevWidgetUnderMouse
    {
        get { Sync(); return prev_widget_under_mouse; }
    }

    /// <summary>
    /// The widget where button 0 went down, while it is held
    /// </summary>
    public SpriteGUIWidget ClickedWidget
    {
        get { Sync(); return clicked_widget; }
    }

    /// <summary>
    /// The pointer is over (and clicks) this widget during the next 'updates' frames, wherever it is
    /// </summary>
    public void EmulateMouseCollision(SpriteGUIWidget widget, int updates)
    {
        Sync();
        emulated_widget = widget;
        emulated_updates = updates;
        widget_under_mouse = widget;
        clicked_widget = widget;
    }

    void Update()
    {
        Sync();
    }

    // Once a frame, whoever asks first
    void Sync()
    {
        if (synced_frame == Time.frameCount)
        {
            return;
        }
        synced_frame = Time.frameCount;

        prev_widget_under_mouse = widget_under_mouse;
        if (emulated_updates > 0)
        {
            emulated_updates--;
            widget_under_mouse = emulated_widget;
            clicked_widget = emulated_widget;
            return;
        }
        widget_under_mouse = FindWidgetUnderMouse();

        MouseEmulator me = MouseEmulator.Instance;
        if (me == null)
        {
            return;
        }
        if (me.GetButtonDown(0))
        {
            clicked_widget = widget_under_mouse;
        }
        else if (!me.GetButton(0))
        {
            clicked_widget = null;
        }
    }

    // The nearest widget along the pointer's ray
    SpriteGUIWidget FindWidgetUnderMouse()
    {
        MouseEmulator me = MouseEmulator.Instance;
        if (me == null)
        {
            return null;
        }
        Ray ray = new Ray(me.GetPos(), Vector3.forward);

        SpriteGUIWidget nearest = null;
        float nearest_distance = float.MaxValue;
        foreach (SpriteGUIWidget widget in GetComponentsInChildren<SpriteGUIWidget>())
        {
            if (widget.CollisionMode == SpriteGUIWidget.CollisionModes.None)
            {
                continue;
            }
            float alpha = widget.CollisionMode == SpriteGUIWidget.CollisionModes.Alpha ? SpriteGUIWidget.CollisionAlpha : -1f;
            float distance = ObjectUtils.SpriteCollisionDistance(widget.transform, alpha, ray, Mathf.Infinity, default(Bounds));
            if (distance >= 0 && distance < nearest_distance)
            {
                nearest = widget;
                nearest_distance = distance;
            }
        }
        return nearest;
    }
}
