// Stand-in for the Unity engine (UnityEngine): TextAsset
using System.Text;

namespace UnityEngine
{
	/// A text or binary file from Resources (`path.txt`, `path.bytes`...): its bytes, and its text as UTF-8.
	public class TextAsset : Object
	{
		readonly byte[] m_Bytes;

		public TextAsset() : this(new byte[0]) { }

		public TextAsset(byte[] bytes)
		{
			m_Bytes = bytes ?? new byte[0];
			name = "";
		}

		public string text {
			get {
				int skip = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(m_Bytes, skip, m_Bytes.Length - skip);
			}
		}

		public byte[] bytes { get { return (byte[])m_Bytes.Clone(); } }

		public override string ToString() { return text; }
	}
}
