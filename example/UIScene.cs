// The menu part of the gallery scene: the buttons, views and language switchers that the
// app's scene holds.
using UnityEngine;

public static class UIScene
{
	public static void Build()
	{
	}
}
