using UnityEngine;

/// <summary>
/// Keeps the antialiasing width of the drawable's vector material right for the current zoom
/// </summary>
public class AntialiasUpdater : MonoBehaviour
{
    public ContourDrawable drawable;

    void LateUpdate() {
        if (drawable == null || Camera.main == null) {
            return;
        }
        Renderer rndr = GetComponent<Renderer>();
        if (rndr == null || rndr.sharedMaterial == null) {
            return;
        }
        drawable.UpdateAA(rndr.sharedMaterial);
    }
}
