using UnityEngine;

/// <summary>
/// A sprite of the GUI (a child of SpriteGUIController) that the pointer can touch
/// </summary>
public class SpriteGUIWidget : MonoBehaviour
{
    public enum CollisionModes
    {
        None,
        Mesh,
        Alpha
    }

    /// <summary>
    /// Alpha of the texture that counts as a touch in the Alpha mode
    /// </summary>
    public const float CollisionAlpha = 0.5f;

    public CollisionModes CollisionMode = CollisionModes.Mesh;

    /// <summary>
    /// Multiplier of the widget's own size (reactions animate it)
    /// </summary>
    public Vector2 NormalizationScale = Vector2.one;

    Vector3 base_scale;

    void Awake()
    {
        base_scale = transform.localScale;
    }

    void LateUpdate()
    {
        transform.localScale = new Vector3(base_scale.x * NormalizationScale.x, base_scale.y * NormalizationScale.y, base_scale.z);
    }
}
