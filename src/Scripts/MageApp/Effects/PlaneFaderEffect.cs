/// <summary>How MgPlaneFader runs its plane's alpha</summary>
public enum PlaneFaderEffect {
	/// <summary>once, startAlpha to endAlpha (the back action at half the time)</summary>
	FadeOnce,
	/// <summary>startAlpha to endAlpha, frameDelay fixed steps, back to startAlpha (the back action between)</summary>
	FadeBoth
}
