// Stand-in for the Unity engine (UnityEngine): Debug. Log prints to standard output, warnings and errors to standard error.
using System;

namespace UnityEngine
{
	public sealed partial class Debug
	{
		/// <summary>A development build, as the host runs the app: true.</summary>
		public static bool isDebugBuild { get { return true; } }

		static string Text(object message) { return message == null ? "Null" : message.ToString(); }

		public static void Log(object message) { Console.WriteLine(Text(message)); }

		public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + Text(message)); }

		public static void LogError(object message) { Console.Error.WriteLine("Error: " + Text(message)); }

		/// <summary>Prints the exception and keeps it in Host.Exceptions.</summary>
		public static void LogException(Exception exception)
		{
			Runtime.Exceptions.Add(exception);
			Console.Error.WriteLine("Exception: " + exception);
		}
	}
}
