// Stand-in for the Unity engine (UnityEngine): AudioClip, AudioDataLoadState (no sound: length and samples kept)
using System;
using System.IO;

namespace UnityEngine
{
	public enum AudioDataLoadState { Unloaded = 0, Loading = 1, Loaded = 2, Failed = 3 }

	/// A clip is its sample count, channels and frequency (and its samples if they are set).
	public sealed class AudioClip : Object
	{
		int m_Samples;
		int m_Channels = 1;
		int m_Frequency = 44100;
		float[] m_Data;

		AudioClip() { }

		public float length { get { return m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f; } }
		public int samples { get { return m_Samples; } }
		public int channels { get { return m_Channels; } }
		public int frequency { get { return m_Frequency; } }
		public AudioDataLoadState loadState { get { return AudioDataLoadState.Loaded; } }
		public bool preloadAudioData { get { return true; } }

		public bool LoadAudioData() { return true; }
		public bool UnloadAudioData() { return true; }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			if (channels <= 0 || frequency <= 0 || lengthSamples < 0) throw new ArgumentException("AudioClip.Create: bad length, channels or frequency");
			var clip = new AudioClip();
			clip.name = name;
			clip.m_Samples = lengthSamples;
			clip.m_Channels = channels;
			clip.m_Frequency = frequency;
			return clip;
		}

		/// Interleaved samples from offsetSamples (silence where nothing was set).
		public bool GetData(float[] data, int offsetSamples)
		{
			for (int i = 0; i < data.Length; i++) {
				int j = offsetSamples * m_Channels + i;
				data[i] = (m_Data != null && j >= 0 && j < m_Data.Length) ? m_Data[j] : 0f;
			}
			return true;
		}

		public bool SetData(float[] data, int offsetSamples)
		{
			if (m_Data == null) m_Data = new float[m_Samples * m_Channels];
			for (int i = 0; i < data.Length; i++) {
				int j = offsetSamples * m_Channels + i;
				if (j >= 0 && j < m_Data.Length) m_Data[j] = data[i];
			}
			return true;
		}

		/// For Resources.Load: a PCM WAV file (its header gives the length; the samples are not decoded).
		internal static AudioClip LoadWavFile(string file)
		{
			using (var reader = new BinaryReader(File.OpenRead(file))) {
				if (new string(reader.ReadChars(4)) != "RIFF") return null;
				reader.ReadInt32();
				if (new string(reader.ReadChars(4)) != "WAVE") return null;
				int channels = 1, frequency = 44100, bits = 16;
				while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length) {
					string id = new string(reader.ReadChars(4));
					int size = reader.ReadInt32();
					if (id == "fmt ") {
						reader.ReadInt16();
						channels = reader.ReadInt16();
						frequency = reader.ReadInt32();
						reader.ReadInt32();
						reader.ReadInt16();
						bits = reader.ReadInt16();
						reader.BaseStream.Position += size - 16;
					}
					else if (id == "data") {
						int frame = Math.Max(1, channels * bits / 8);
						return Create(Path.GetFileNameWithoutExtension(file), size / frame, Math.Max(1, channels), Math.Max(1, frequency), false);
					}
					else {
						reader.BaseStream.Position += size + (size & 1);
					}
				}
				return null;
			}
		}
	}
}
