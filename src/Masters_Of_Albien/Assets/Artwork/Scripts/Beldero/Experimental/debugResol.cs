/*
 * Draws the SpatialResolution, SpatialResolutionMax and PixelsPerCm values of cas as a 24-point
 * blue label on every GUI pass.
 */
using UnityEngine;

public class debugResol : MonoBehaviour
{
	public ContourAnalyzisSettings cas;

	GUIStyle _labelStyle;

	// Use this for initialization
	void Start ()
	{
		_labelStyle = new GUIStyle ();
		_labelStyle.fontSize = 24;
		_labelStyle.normal.textColor = Color.blue;
	}

	void OnGUI()
	{
			GUILayout.Label(string.Format("                     sr {0} src {1} ppc {2}",
	                                      cas.SpatialResolution,cas.SpatialResolutionMax,cas.PixelsPerCm),_labelStyle);
	}

}
