/*
 * Translates between shader names of the form "BelderoUber/" + alpha layout + "/" + color source +
 * "/" + base name and an Info struct holding those parts. Set and the Use* methods read a
 * material's current shader into Info, change one part, rebuild the name and fetch that variant
 * with Shader.Find. GrayscaleMode values are also packed into Vector4 channel weights whose w
 * marks the mode.
 */
using UnityEngine;



public static class BelderoUberShader
{
	public const string PREFIX = "BelderoUber/";


	public struct Info
	{
		public string Name;
		public bool UseSeparateAlpha;
		public bool UseConstantColor;
		public bool UseVertexColor;


		/// <summary>
		/// Name is filled only as the last parsing step, so any name that fails the prefix, alpha
		/// or color stage converts to false.
		/// </summary>
		public static implicit operator bool(Info info)
		{
			return !string.IsNullOrEmpty(info.Name);
		}

		public static explicit operator Info(Shader shader)
		{
			if (!shader) return new Info();
			return (Info)shader.name;
		}

		public static explicit operator Info(string shader_name)
		{
			var info = new Info();
			if (string.IsNullOrEmpty(shader_name)) return info;
			if (!shader_name.StartsWith(BelderoUberShader.PREFIX)) return info;

			var start = BelderoUberShader.PREFIX.Length;
			
			// Each IndexOf is bounded to exactly the token's length at start, so it matches only a
			// token sitting right after the previous one. Example: "BelderoUber/RGB+A/TC/Foo"
			// gives separate alpha, constant color, no vertex color and Name "Foo".
			if (shader_name.IndexOf("RGBA/", start, 5) >= 0)
			{
				info.UseSeparateAlpha = false;
				start += 5;
			}
			else if (shader_name.IndexOf("RGB+A/", start, 6) >= 0)
			{
				info.UseSeparateAlpha = true;
				start += 6;
			}
			else return info;

			if (shader_name.IndexOf("T/", start, 2) >= 0)
			{
				info.UseConstantColor = false;
				info.UseVertexColor = false;
				start += 2;
			}
			else if (shader_name.IndexOf("TC/", start, 3) >= 0)
			{
				info.UseConstantColor = true;
				info.UseVertexColor = false;
				start += 3;
			}
			else if (shader_name.IndexOf("TV/", start, 3) >= 0)
			{
				info.UseConstantColor = false;
				info.UseVertexColor = true;
				start += 3;
			}
			else if (shader_name.IndexOf("TVC/", start, 4) >= 0)
			{
				info.UseConstantColor = true;
				info.UseVertexColor = true;
				start += 4;
			}
			else return info;

			info.Name = shader_name.Substring(start);

			return info;
		}

		public static explicit operator Shader(Info info)
		{
			return Shader.Find((string)info);
		}

		public static explicit operator string(Info info)
		{
			var alpha = info.UseSeparateAlpha ? "RGB+A" : "RGBA";
			var colors = "";
			if (info.UseVertexColor) colors = info.UseConstantColor ? "TVC" : "TV";
			else colors = info.UseConstantColor ? "TC" : "T";

			return string.Format("{0}{1}/{2}/{3}", BelderoUberShader.PREFIX, alpha, colors, info.Name);
		}
	};

	/// <summary>
	/// These inferred flags (_MainTex_Alpha for separate alpha, _Color for constant color,
	/// "Particle" in the shader name for vertex color) apply only when the material is not already
	/// on a BelderoUber shader.
	/// </summary>
	public static void Set(Material material, string name)
	{
		if (!material) return;

		var shaderName = material.shader ? material.shader.name : string.Empty;
		Set(material, name,
			material.HasProperty("_MainTex_Alpha"),
			material.HasProperty("_Color"),
			shaderName.Contains("Particle"));
	}

	public static void Set(Material material, string name, bool alpha, bool color, bool vertex)
	{
		if (!material) return;

		var info = (Info)material.shader;

		// An existing BelderoUber shader keeps its flags and swaps only its base name.
		if (info.Name == name) return;

		if (string.IsNullOrEmpty(info.Name))
		{
			info.UseSeparateAlpha = alpha;
			info.UseConstantColor = color;
			info.UseVertexColor = vertex;
		}

		info.Name = name;

		material.shader = (Shader)info;
	}


	/// <summary>
	/// Does nothing unless the material already uses a parsable BelderoUber shader; the two methods
	/// below follow the same pattern.
	/// </summary>
	public static void UseSeparateAlpha(Material material, bool value)
	{
		if (!material) return;

		var info = (Info)material.shader;
		if (string.IsNullOrEmpty(info.Name)) return;
		if (info.UseSeparateAlpha == value) return;

		info.UseSeparateAlpha = value;
		material.shader = (Shader)info;
	}

	public static void UseConstantColor(Material material, bool value)
	{
		if (!material) return;

		var info = (Info)material.shader;
		if (string.IsNullOrEmpty(info.Name)) return;
		if (info.UseConstantColor == value) return;

		info.UseConstantColor = value;
		material.shader = (Shader)info;
	}

	public static void UseVertexColor(Material material, bool value)
	{
		if (!material) return;

		var info = (Info)material.shader;
		if (string.IsNullOrEmpty(info.Name)) return;
		if (info.UseVertexColor == value) return;

		info.UseVertexColor = value;
		material.shader = (Shader)info;
	}
	
	public enum GrayscaleMode
	{
		Lightness,
		Luminosity,
		Average,
		Perceived,
		W3C
	}
	
	
	
	/// <summary>
	/// Reads the markers GrayscaleModeToVector4 writes: negative w is Lightness, positive w is
	/// Perceived; with w = 0, Average has y 0.333 below 0.5, Luminosity has z 0.07 below 0.1, and
	/// W3C (y 0.587, z 0.114) passes both tests.
	/// </summary>
	public static GrayscaleMode Vector4ToGrayscaleMode(Vector4 v)
	{
		if (v.w < 0f) return GrayscaleMode.Lightness;
		if (v.w > 0f) return GrayscaleMode.Perceived;
		
		if (v.y < 0.5f) return GrayscaleMode.Average;
		if (v.z < 0.1f) return GrayscaleMode.Luminosity;
		
		return GrayscaleMode.W3C;
	}
	
	public static Vector4 GrayscaleModeToVector4(GrayscaleMode value)
	{
		switch (value)
		{
		case GrayscaleMode.Lightness:
			return new Vector4(1f, 1f, 1f, -1f);
		case GrayscaleMode.Luminosity:
			return new Vector4(0.21f, 0.72f, 0.07f, +0f);
		case GrayscaleMode.Average:
			return new Vector4(0.33333334f, 0.33333334f, 0.33333334f, +0f);
		case GrayscaleMode.Perceived:
			return new Vector4(0.490918f, 0.831264f, 0.260768f, +1f);
		case GrayscaleMode.W3C:
			return new Vector4(0.299f, 0.587f, 0.114f, +0f);
		}
		// Vector4.zero decodes back as Average, since w is 0 and y is below 0.5.
		return Vector4.zero;
	}
}
