/*
 * Enumerations shared by the app's settings, state and events. MageAppUIViewMode is the flag set
 * that callers combine with | and clear with & ~.
 */
using System;

public enum MageAppType {
	Full,
	Lite,
	Freemium
}

public enum MageAppStore {
	Default
}

public enum MageAppAndroidStore {
	GooglePlay
}

public enum MageAppCategory {
	Game,
	Kids,
	Family,
	GamePack,
	KidsPack,
	FamilyPack
}

public enum MageAppBrand {
	MAGE
}

public enum MageAppAspectRatio {
	Aspect4by3,
	Aspect3by2,
	Aspect16by10,
	Aspect16by9,
	AspectOthers
}

/// <summary>UI languages: AppSettings.UI counts twelve</summary>
public enum MageAppUILang {
	none,
	en,
	ru,
	jp,
	fr,
	sp,
	it,
	pt,
	de,
	cn,
	kr,
	tr
}

/// <summary>Views shown over the app: one bit a view, 0 - none</summary>
[Flags]
public enum MageAppUIViewMode {
	/// <summary>
	/// NormalView, Default and MageApp are one zero value, so a mode with no view bit equals all
	/// three; CPStateController uses Default to mean no window held.
	/// </summary>
	NormalView = 0,
	Default = NormalView,
	MageApp = NormalView,
	InfoView = 1,
	DummyView = 1 << 1,
	FadingView = 1 << 2,
	ParentalGateView = 1 << 3,
	CrossPromotionView = 1 << 4,
	InAppView = 1 << 5,
	InAppActionView = 1 << 6,
	InfoWithInAppView = 1 << 7,
	BuyFullVersionView = 1 << 8,
	PlayMakerView = 1 << 9
}

public enum MageAppUIViewEvent {
	LangUI,
	BeforeCreateUIView,
	CancelCreateUIView,
	CreateUIView,
	ShowUIView,
	CloseUIView,
	AfterCloseUIView
}

/// <summary>Cross-promotion stamps (banners)</summary>
public enum CPStampAction {
	Show
}

public enum IAPAction {
	None,
	Close,
	Purchase,
	Restore
}

/// <summary>Full version tracking</summary>
public enum FVTAction {
	CreateUIView
}
