// Stands in for Uni2D (the 2D sprite plug-in of the Unity Asset Store): Uni2DSprite, the component that
// builds a sprite's mesh from its texture, with only what the project reads: SpriteSettings.PivotCoords.
using System;
using UnityEngine;

public class Uni2DSprite : MonoBehaviour
{
	public Uni2DEditorSpriteSettings SpriteSettings = new Uni2DEditorSpriteSettings();
}

[Serializable]
public class Uni2DEditorSpriteSettings
{
	// The pivot in texture pixels, from the top left corner
	public Vector2 PivotCoords;
}
