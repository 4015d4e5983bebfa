/*
 * Spins a GUI widget, or cycles its textures, for Duration seconds after a tap, slowing down as
 * time passes. Update starts a reaction on a press or hold over the widget, advances the motion
 * while it runs, and raises ReactionEnded for the single frame in which it stops.
 */
using UnityEngine;
using Beldero.Utils;

public class WidgetSwirlReaction : MonoBehaviour
{
    public float Duration = 0.5f;
    public float PowerDecay = 1f;
    public float Speed = 2000f;
    public float RefractoryTime = 1f;
    public bool rotateTextures;
    public Texture[] textures;

    SpriteGUIWidget widget;

    bool is_reacting = false;
    float start_time;
    float texture_t = 0;

    public bool IsReacting { get{ return is_reacting; } }
    public bool ReactionEnded { get; private set; }

    void Start()
    {
        widget = GetComponent<SpriteGUIWidget>();
    }

    void Update()
    {
        if (widget == null) return;

        MouseEmulator me = MonoBehaviourSingleton<MouseEmulator>.Instance;
        SpriteGUIWidget wum = MonoBehaviourSingleton<SpriteGUIController>.Instance.WidgetUnderMouse;
        SpriteGUIWidget cw = MonoBehaviourSingleton<SpriteGUIController>.Instance.ClickedWidget;
        if (wum != null && wum == widget)
        {
            // A hold also retriggers every frame while this is the clicked widget, and each
            // retrigger restarts start_time, so the spin stays at full speed.
            bool trigger = me.GetButtonDown(0);
            trigger |= me.GetButton(0) && cw == widget;
            if (trigger)
            {
                TriggerReaction();
            }
        }

        // Cleared every frame, so ReactionEnded is true for exactly one Update after expiry.
        ReactionEnded = false;
        if (is_reacting)
        {
            float t = (Time.time - start_time) / Duration;
            if (t < 1f)
            {
                float pt = Mathf.Pow(t, PowerDecay);
                // The step shrinks with the elapsed fraction: with Duration 0.5, PowerDecay 1 and
                // Speed 2000, at 0.25 s t is 0.5 and the rate is 1000 per second.
                float dphi = Speed * (1f - pt) * Time.deltaTime;
                if (rotateTextures)
                {
                    if (textures.Length > 0)
                    {
                        // In texture mode dphi advances a fraction of one texture cycle, wrapped
                        // with % 1 before it is scaled to an index.
                        texture_t = (texture_t + dphi) % 1f;
                        int tid = Mathf.FloorToInt(texture_t * textures.Length);

                        GetComponent<Renderer>().material.mainTexture = textures[tid];
                    }
                }
                else
                {
                    Vector3 angle = transform.localEulerAngles;
                    angle.z += dphi;
                    transform.localEulerAngles = angle;
                }
            }
            else
            {
                ReactionEnded = true;
                is_reacting = false;
            }
        }
    }

    public void TriggerReaction()
    {
        is_reacting = true;
        start_time = Time.time;
    }
}
