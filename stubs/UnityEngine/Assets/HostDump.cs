// Stand-in for the Unity engine (UnityEngine): the host's Dump (the scene as text; not a Unity API)
using System.Globalization;
using System.Text;

namespace UnityEngine
{
	public static partial class Host
	{
		/// Every root object (inactive ones too) and its children, two spaces a level, one line each:
		/// `name [active|inactive] pos=(x, y, z) scale=(x, y, z)` (world position, local scale), then for a
		/// renderer ` renderer=on|off material="name" texture="name"` (its shared material and main texture).
		public static string Dump()
		{
			var sb = new StringBuilder();
			foreach (GameObject go in Runtime.SceneRoots()) {
				DumpObject(sb, go.transform, 0);
			}
			return sb.ToString();
		}

		static void DumpObject(StringBuilder sb, Transform t, int depth)
		{
			GameObject go = t.gameObject;
			sb.Append(' ', depth * 2);
			sb.Append(go.name);
			sb.Append(go.activeSelf ? " [active]" : " [inactive]");
			sb.Append(" pos=").Append(Format(t.position));
			sb.Append(" scale=").Append(Format(t.localScale));
			Renderer r = go.GetComponent<Renderer>();
			if (r != null) {
				Material m = r.sharedMaterial;
				Texture tex = m != null && m.HasProperty("_MainTex") ? m.mainTexture : null;
				sb.Append(" renderer=").Append(r.enabled ? "on" : "off");
				sb.Append(" material=\"").Append(m != null ? m.name : "").Append('"');
				sb.Append(" texture=\"").Append(tex != null ? tex.name : "").Append('"');
			}
			sb.Append('\n');
			for (int i = 0; i < t.childCount; i++) {
				DumpObject(sb, t.GetChild(i), depth + 1);
			}
		}

		static string Format(Vector3 v)
		{
			return "(" + F(v.x) + ", " + F(v.y) + ", " + F(v.z) + ")";
		}

		static string F(float f)
		{
			string s = f.ToString("0.###", CultureInfo.InvariantCulture);
			return s == "-0" ? "0" : s;
		}
	}
}
