/*
 * Attribute with three flags fixed at construction; Inherited = true lets a subclass use its base
 * class's settings unless it declares its own.
 */
using System;

namespace Beldero.Utils
{
	/// <summary>
	/// How MonoBehaviourSingleton finds or makes its instance.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public class MonoBehaviourSingletonAttribute : Attribute
	{
		public bool OnlyActive { get; private set; }
		public bool AutoCreate { get; private set; }
		public bool DontDestroyOnLoad { get; private set; }

		public MonoBehaviourSingletonAttribute( bool onlyActive, bool autoCreate, bool dontDestroyOnLoad )
		{
			OnlyActive = onlyActive;
			AutoCreate = autoCreate;
			DontDestroyOnLoad = dontDestroyOnLoad;
		}
	}
}
