using System;
using UnityEngine;

// Wobble effect of a pressed button (ButtonWidget.widgetSettings.touchEffect)
[Serializable]
public class TouchEffectParameters
{
    const int Cycles = 3;
    const float Amplitude = 0.125f;
    const float PowerDecay = 1.0f;

    // scale of the wobble relative to the initial scale
    public Vector3 extraScale = Vector3.one;

    // scale while the button is held down
    public Vector3 selectedScale = new Vector3(0.9f, 0.9f, 1.0f);

    // wobble time, sec
    public float duration = 0.3f;

    // progress in 0...1; scale in: the wobble's base scale, out: the scale of this moment.
    // false once the wobble is over
    public bool WobbleReaction(float progress, ref Vector3 scale)
    {
        if (!(progress < 1.0f))
            return false;
        if (progress < 0.0f)
            progress = 0.0f;

        float phase = (0.5f + progress * (Cycles + 0.5f)) * (float)Math.PI;
        float power = Mathf.Pow(progress, PowerDecay);
        float sin = Amplitude * (1.0f - power) * Mathf.Sin(phase);
        scale.x *= 1.0f + sin;
        scale.y *= 1.0f - sin;
        return true;
    }
}
