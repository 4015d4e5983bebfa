using System;

namespace Mage.Effects {

	public enum MageAppFadingMode {
		/// <summary>from the fader's colour to the scene</summary>
		In,
		/// <summary>from the scene to the fader's colour, which stays</summary>
		OutContinued
	}

	[Serializable]
	public class FadingParams {
		public MageAppFadingMode mode = MageAppFadingMode.In;
		public float duration = 0.5f;
		/// <summary>set FadingView in AppState.UIViewMode while fading</summary>
		public bool isAutoSetUIViewMode = true;

		public FadingParams ShallowCopy()
		{
			return (FadingParams)MemberwiseClone ();
		}
	}

	/// <summary>Darkening plane behind a view (MgPlaneFader's parameters)</summary>
	[Serializable]
	public class BackScreenParams {
		public float planeZ = 0.1f;
		public float endAlpha = 0.85f;
	}
}
