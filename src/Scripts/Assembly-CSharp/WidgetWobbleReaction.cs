/*
 * Plays a squash-and-stretch wobble on the SpriteGUIWidget of the same object. It rewrites the
 * widget's NormalizationScale every frame, starting from the scale read in Start multiplied by
 * ExtraScale. Update first checks the pointer for a trigger, then advances any running reaction.
 */
using System;
using UnityEngine;
using Beldero.Utils;

public class WidgetWobbleReaction : MonoBehaviour {

    private SpriteGUIWidget widget;
    private Vector2 initial_scale = Vector2.one;
    private bool is_reacting = false;
    private float start_time = 0.0f;

    public float Duration = 0.5f;
    public int Cycles = 5;
    public float PowerDecay = 1.0f;
    public float Amplitude = 0.125f;
    public Vector2 ExtraScale = Vector2.one;
    public float RefractoryTime = 0.5f;
    public bool Locked;
    public bool ReactToClickOnly;

    public bool IsReacting {
        get { return is_reacting; }
    }

    /// <summary>
    /// Set by TriggerReaction and cleared at the top of each Update.
    /// </summary>
    public bool ReactionStarted { get; private set; }
    public bool ReactionEnded { get; private set; }
    public bool IsReady {
        get { return !IsReacting || ReactionStarted; }
    }

    // Use this for initialization
    void Start() {
        widget = GetComponent<SpriteGUIWidget>();
        if(widget != null) {
            initial_scale = widget.NormalizationScale;
        }
    }
    
    // Update is called once per frame
    void Update() {
        if(widget == null) return;
        
        MouseEmulator me = MouseEmulator.Instance;
        SpriteGUIWidget uw = SpriteGUIController.Instance.WidgetUnderMouse;
        SpriteGUIWidget pw = SpriteGUIController.Instance.PrevWidgetUnderMouse;
        SpriteGUIWidget cw = SpriteGUIController.Instance.ClickedWidget;

        ReactionStarted = false;

        if(uw == widget) {
            bool reaction_trigger = me.GetButtonDown(0);
            // While the button is held, it also triggers if this is the clicked widget, or
            // otherwise if the pointer has just moved onto this widget.
            if(ReactToClickOnly) reaction_trigger |= me.GetButton(0) && cw == widget;
            else reaction_trigger |= me.GetButton(0) && pw != widget;
            if(reaction_trigger) TriggerReaction();
        }

        ReactionEnded = false;

        Vector2 scale = Vector2.Scale(initial_scale, ExtraScale);

        if(is_reacting) {
            float time = (Time.time - start_time) / Duration;

            if(time < 1.0f) {
                // Phase runs from π/2 to (Cycles + 1)π, so the first frame stretches x fully and
                // the wobble ends at zero.
                float phase = (0.5f + time * (Cycles + 0.5f)) * (float)Math.PI;
                float power = Mathf.Pow(time, PowerDecay);
                // The envelope falls from 1 to 0; e.g. at time 0 with Amplitude 0.125, x is scaled
                // by 1.125 and y by 0.875.
                float sin = Amplitude * (1.0f - power) * Mathf.Sin(phase);
                scale.x *= 1.0f + sin;
                scale.y *= 1.0f - sin;
            } else {
                ReactionEnded = true;
                is_reacting = false;
            }
        }

        widget.NormalizationScale = scale;
    }

    public void TriggerReaction() {
        // With the defaults, a new reaction needs more than 0.5 × 0.5 = 0.25 s since the last
        // start; start_time begins at 0.
        bool refractory_time_passed = Time.time - start_time > RefractoryTime * Duration;
        if(refractory_time_passed && !Locked) {
            ReactionStarted = true;
            is_reacting = true;
            start_time = Time.time;
        }
    }

}
