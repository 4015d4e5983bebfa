using UnityEngine;


/// Simple script that sends the point light's position, range, color and intensity to the shaders.
[RequireComponent (typeof (Light))]
public class BelderoUberLight : MonoBehaviour
{
	private Light light;

	void Start ()
	{
		this.light = GetComponent<Light>();
	}

	void LateUpdate ()
	{
		// Only point lights are sent; a missing light or any other type leaves the globals
		// unchanged.
		if (!this.light) return;
		if (this.light.type != LightType.Point) return;

		// xyz carry the world position and w carries the inverse squared range, so range 4 gives w
		// = 0.0625.
		var package = (Vector4)this.light.transform.position;
		package.w = 1f / (this.light.range * this.light.range);

		// rgb is the light color and w is the intensity.
		var color = Vector4.zero;
		color.x = this.light.color.r;
		color.y = this.light.color.g;
		color.z = this.light.color.b;
		color.w = this.light.intensity;

		// These are shader globals, so with several such lights the last one updated in a frame
		// wins.
		Shader.SetGlobalVector("_LightPosSize", package);
		Shader.SetGlobalVector("_LightColor", color);
	}
}
