/*
 * Holds app-wide runtime state on one singleton: stored flags, the UI view mode, the screen
 * aspect, the UI container under the main camera, and the UI language. On awake it registers the
 * parental gate service and starts the other singleton controllers that AppSettings turns on. It
 * then sets the frame rate and the default scene to load. Most values are cached lazily in fields
 * that start at a marker value (-1, AspectOthers or none) and are filled from PlayerPrefs or
 * MgCommonUtils on first read. Setters that store a value write PlayerPrefs and save at once.
 * Changes to the view mode and the language are broadcast through Messenger, and the nested
 * EventTypes and PMEvents classes hold the event name strings.
 */
using UnityEngine;
using System;

public class AppState : GlobalSingletonBehaviour<AppState> {

	#region dependencies

	/// <summary>
	/// Cached in DoAwake and read by RunServices, Init, ResetState and the language properties, so
	/// those rely on DoAwake having run first.
	/// </summary>
	private AppSettings _appSettings;
	/// <summary>
	/// Filled lazily by the UIContainer getter. A destroyed Unity object compares equal to null, so
	/// after destruction the getter looks the container up again.
	/// </summary>
	private GameObject _UIContainer;

	/// <summary>
	/// Bit flags combined with | and &amp;. IsShowUIView treats NormalView and a bare DummyView as
	/// the states where no view is shown.
	/// </summary>
	private MageAppUIViewMode _uiViewMode;
	/// <summary>
	/// none means not read yet; in multi-language mode CurrentLang fills this from PlayerPrefs on
	/// first read.
	/// </summary>
	[NonSerialized]
	private MageAppUILang _currentLang;
	
	[NonSerialized]
	public bool lockWidgets;
	/// <summary>
	/// -1 means not read yet; the checkDUID getter loads it from PlayerPrefs on first access.
	/// </summary>
	[NonSerialized]
	private int _checkDUID = -1;
	/// <summary>
	/// -1 means not read yet; ReadInAppPatch fills it on first access to inAppPatch.
	/// </summary>
	[NonSerialized]
	private int _inAppPatch = -1;
	/// <summary>
	/// Stays -1 until Init sets it to the settings' main scene index; ResetState restores that same
	/// value.
	/// </summary>
	[NonSerialized]
	public int loadingSceneIndex = -1;
	/// <summary>
	/// AspectOthers also serves as the not-computed marker, so if MgCommonUtils itself returns
	/// AspectOthers, every read of aspect asks it again.
	/// </summary>
	[NonSerialized]
	private MageAppAspectRatio _aspect = MageAppAspectRatio.AspectOthers;
	[NonSerialized]
	private int _aspectIndex = -1;
	
	/// <summary>
	/// When false, UIContainer returns null if the main camera has no UIContainer child.
	/// </summary>
	[NonSerialized]
	public bool forceCreateUIContainer = true;
	/// <summary>
	/// Local position given to a container created by UIContainer, 10 units along the camera's
	/// local z by default.
	/// </summary>
	[NonSerialized]
	public Vector3 UIContainerLocalPos = new Vector3 (0f, 0f, 10f);

	#endregion

	#region in-app patch

	/// <summary>
	/// Falls back to 1 when the key is absent. The setter writes through to PlayerPrefs and saves
	/// immediately.
	/// </summary>
	public int checkDUID {
		get {
			if (_checkDUID < 0) {
				_checkDUID = PlayerPrefs.GetInt ("mg_CheckDUID", 1);
			}
			return _checkDUID;
		}
		set {
			_checkDUID = value;
			PlayerPrefs.SetInt ("mg_CheckDUID", _checkDUID);
			PlayerPrefs.Save ();
		}
	}

	/// <summary>
	/// On first access the stored value is read, and an absent key gives 0, unlike checkDUID's
	/// default of 1.
	/// </summary>
	public int inAppPatch {
		get {
			if (_inAppPatch < 0) {
				ReadInAppPatch ();
			}
			return _inAppPatch;
		}
	}

	/// <summary>
	/// Caches the value and saves it at once; called with no argument it stores 1.
	/// </summary>
	public void ApplyInAppPatch(int patch = 1)
	{
		_inAppPatch = patch;
		PlayerPrefs.SetInt ("mg_InAppPatch", _inAppPatch);
		PlayerPrefs.Save ();
	}

	public void ReadInAppPatch()
	{
		_inAppPatch = PlayerPrefs.GetInt ("mg_InAppPatch", 0);
	}

	/// <summary>
	/// Stores patch 0 and puts checkDUID back to its default of 1, and both are saved to
	/// PlayerPrefs.
	/// </summary>
	public void ResetInAppPatch()
	{
		ApplyInAppPatch (0);
		checkDUID = 1;
	}

	#endregion

	/// <summary>
	/// Assigned in RunServices from MgSvcFactory, so it stays null until DoAwake has run.
	/// </summary>
	public IParentalGateService parentalGateSvc {
		get;
		private set;
	}

	#region GlobalSingletonBehaviour

	/// <summary>
	/// The order matters. _appSettings must be set before RunServices reads its sections, and Init
	/// reads Scene.MainIndex from it.
	/// </summary>
	protected override void DoAwake()
	{
		base.DoAwake();

		_appSettings = AppSettings.instance;
		RunServices();
		Init ();
	}

	protected override void DoDestroy()
	{
		base.DoDestroy();
	}

	#endregion

	#region Services

	private void RunServices()
	{
		// The implementation class must be registered before the factory instance is requested on
		// the next line.
		MgSvcFactory<IParentalGateService>.RegisterClass<ParentalGateService>();
		parentalGateSvc = MgSvcFactory<IParentalGateService>.instance;

		if (_appSettings == null) {
			_appSettings = AppSettings.instance;
		}

		Screen.sleepTimeout = _appSettings.UI.sleepTimeout;

		if (_appSettings.PNS.enabled) {
			GlobalSingletonBehaviour<AppPushController>.Run ();
		}

		GlobalSingletonBehaviour<AppDomainController>.Run ();

		// Only non-Full app types start a purchase-related controller: IAPProxyService when IAP is
		// enabled, otherwise GFVController. A Lite app with trackFullVersion also starts
		// FVTSwitchAppController; for example, Lite with IAP disabled and trackFullVersion on runs
		// GFVController and FVTSwitchAppController.
		if (_appSettings.appInfo.activeAppType != MageAppType.Full) {
			if (_appSettings.IAP.enabled) {
				GlobalSingletonBehaviour<IAPProxyService>.Run ();
			} else {
				GlobalSingletonBehaviour<GFVController>.Run ();
			}

			if (_appSettings.appInfo.activeAppType == MageAppType.Lite && _appSettings.IAP.trackFullVersion) {
				GlobalSingletonBehaviour<FVTSwitchAppController>.Run ();
			}
		}

		if (_appSettings.usingInputMT) {
			Input.multiTouchEnabled = true;

			// An InputMT object is created only when none with that name is found, and the new one
			// survives scene loads.
			GameObject hObject = GameObject.Find ("InputMT");
			if (hObject == null) {
				hObject = new GameObject ("InputMT", typeof(InputMT));
				DontDestroyOnLoad (hObject);
			}
		}

		GlobalSingletonBehaviour<CPStateController>.Run();
	}

	#endregion

	#region private methods

	/// <summary>
	/// Caps the frame rate at 60 and selects the main scene as the default scene to load.
	/// </summary>
	private void Init ()
	{
		Application.targetFrameRate = 60;
		loadingSceneIndex = _appSettings.Scene.MainIndex; // default
		
		// Writes 1 only when the key is 0 or absent, so later launches skip the write and the
		// save.
		if (PlayerPrefs.GetInt ("UA_ScreenDeviceInfo", 0) == 0) {
			PlayerPrefs.SetInt ("UA_ScreenDeviceInfo", 1);
			PlayerPrefs.Save ();
		}
	}

	#endregion

	#region public methods

	/// <summary>
	/// Returns the scene index, widget lock, view mode and aspect caches to their defaults. The
	/// view mode is set through the field, so no UIViewMode broadcast is sent.
	/// </summary>
	public void ResetState()
	{
		loadingSceneIndex = _appSettings.Scene.MainIndex; // default

		lockWidgets = false;
		_uiViewMode = MageAppUIViewMode.NormalView;
		ResetAspect ();
	}

	/// <summary>
	/// Clears both local caches so the next read of aspect or aspectIndex recomputes, and resets
	/// the cache in MgCommonUtils as well.
	/// </summary>
	public void ResetAspect()
	{
		_aspect = MageAppAspectRatio.AspectOthers;
		_aspectIndex = -1;
		MgCommonUtils.ResetAspect ();
	}
	
	#endregion

	#region properties

	public MageAppAspectRatio aspect 
	{
		get {
			if(_aspect == MageAppAspectRatio.AspectOthers) {
				_aspect = MgCommonUtils.GetAspectRatio(null);
			}
			return _aspect;
		}
	}

	[Obsolete("use property aspect!")]
	public MageAppAspectRatio Aspect 
	{
		get {
			return aspect;
		}
	}

	/// <summary>
	/// -1 marks not computed; the value is filled from MgCommonUtils on first read after a reset.
	/// </summary>
	public int aspectIndex 
	{
		get {
			if(_aspectIndex < 0) {
				_aspectIndex = MgCommonUtils.GetAspectRatioToIndex(null);
			}
			return _aspectIndex;
		}
	}

	[Obsolete("use property aspectIndex!")]
	public int AspectIndex
	{
		get {
			return aspectIndex;
		}
	}

	/// <summary>
	/// Looks up UIContainer under the main camera's object. If it is not found and
	/// forceCreateUIContainer is set, a new one is built. This needs Camera.main to exist.
	/// </summary>
	public GameObject UIContainer
	{
		get {
			if (_UIContainer == null) {
				_UIContainer = Camera.main.gameObject.FindChild ("UIContainer");

				if (_UIContainer == null && forceCreateUIContainer) {
					_UIContainer = new GameObject ("UIContainer");
					// The parent is set before localPosition and localScale so that both values
					// are relative to the camera.
					_UIContainer.transform.parent = Camera.main.transform;
					_UIContainer.transform.localPosition = UIContainerLocalPos;
					_UIContainer.transform.localScale = Vector3.one;

					_UIContainer.AddComponent<AdaptUIContainer> ();
				}

			}
			return _UIContainer;
		}
	}

	public MageAppUIViewMode UIViewMode 
	{
		get {
			return _uiViewMode;
		}
		// A value is stored and broadcast only when it differs from the current one. The broadcast
		// is skipped when Messenger's event table has no UIViewMode entry.
		set {
			if (_uiViewMode != value) {
				_uiViewMode = value;

				if (Messenger.eventTable.ContainsKey (EventTypes.UIViewMode)) {
					Messenger.Broadcast (EventTypes.UIViewMode, _uiViewMode);
				}
			}
		}
	}

	/// <summary>
	/// With the DummyView bit set, the result is true only if other bits are set too:
	/// DummyView|ParentalGateView gives true and DummyView alone gives false. Without that bit, any
	/// mode other than NormalView counts as showing.
	/// </summary>
	public bool IsShowUIView {
		get {
			if ((_uiViewMode & MageAppUIViewMode.DummyView) == MageAppUIViewMode.DummyView) {
				return (_uiViewMode != MageAppUIViewMode.DummyView);
			}
			return (_uiViewMode != MageAppUIViewMode.NormalView);
		}
	}

	public bool IsShowParentalGate {
		get {
			return (_uiViewMode & MageAppUIViewMode.ParentalGateView) == MageAppUIViewMode.ParentalGateView;
		}
	}

	public bool IsShowCrossPromotion {
		get {
			return (_uiViewMode & MageAppUIViewMode.CrossPromotionView) == MageAppUIViewMode.CrossPromotionView;
		}
	}

	/// <summary>
	/// The mask is read from settings on each call, and every bit of it must be set in the mode.
	/// </summary>
	public bool IsShowBuyFullVersion {
		get {
			return (_uiViewMode & AppSettings.instance.IAP.GetFullVersionViewMode) == AppSettings.instance.IAP.GetFullVersionViewMode;
		}
	}

	/// <summary>
	/// True if any one of the three in-app view flags is fully set.
	/// </summary>
	public bool IsShowInAppUIView {
		get {
			return (_uiViewMode & MageAppUIViewMode.InAppView) == MageAppUIViewMode.InAppView
				|| (_uiViewMode & MageAppUIViewMode.InAppActionView) == MageAppUIViewMode.InAppActionView
				|| (_uiViewMode & MageAppUIViewMode.InfoWithInAppView) == MageAppUIViewMode.InfoWithInAppView;
		}
	}

	public bool IsShowDummyView {
		get {
			return (_uiViewMode & MageAppUIViewMode.DummyView) == MageAppUIViewMode.DummyView;
		}
	}

	public bool IsShowFadingView {
		get {
			return (_uiViewMode & MageAppUIViewMode.FadingView) == MageAppUIViewMode.FadingView;
		}
	}

	/// <summary>
	/// Adds PlayMakerView only when no other view shows, and returns whether it did. After a
	/// successful call IsShowUIView is normally true, so a second call returns false. It writes the
	/// field directly, so no broadcast is sent.
	/// </summary>
	public bool ApplyPlayMakerUIView()
	{
		if (IsShowUIView) {
			return false;
		}

		_uiViewMode |= MageAppUIViewMode.PlayMakerView;

		return true;
	}

	/// <summary>
	/// Clears only the PlayMakerView bit and leaves the other flags; like ApplyPlayMakerUIView, it
	/// sends no broadcast.
	/// </summary>
	public void ResetPlayMakerUIView()
	{
		_uiViewMode &= ~MageAppUIViewMode.PlayMakerView;
	}

	/// <summary>
	/// In multi-language mode the system language is mapped to an enum value and kept only if
	/// supportedLang marks it true; otherwise defaultLang is used, or en when that is none. For
	/// example, a German system with de absent or false gives defaultLang, or en. In
	/// single-language mode the result is defaultLang, or ru when that is none.
	/// </summary>
	public MageAppUILang DefaultLang {
		get {
			if (_appSettings.UI.isMultiLang) {
				MageAppUILang sysLang = MageAppUILang.none;
				switch (Application.systemLanguage) {
				case SystemLanguage.English:
					sysLang = MageAppUILang.en;
					break;
				case SystemLanguage.Russian:
					sysLang = MageAppUILang.ru;
					break;
				case SystemLanguage.Japanese:
					sysLang = MageAppUILang.jp;
					break;
				case SystemLanguage.French:
					sysLang = MageAppUILang.fr;
					break;
				case SystemLanguage.Spanish:
					sysLang = MageAppUILang.sp;
					break;
				case SystemLanguage.Italian:
					sysLang = MageAppUILang.it;
					break;
				case SystemLanguage.Portuguese:
					sysLang = MageAppUILang.pt;
					break;
				case SystemLanguage.German:
					sysLang = MageAppUILang.de;
					break;
				case SystemLanguage.Chinese:
					sysLang = MageAppUILang.cn;
					break;
				case SystemLanguage.Korean:
					sysLang = MageAppUILang.kr;
					break;
				case SystemLanguage.Turkish:
					sysLang = MageAppUILang.tr;
					break;
				// An unmapped system language starts from defaultLang (or en) and still has to
				// pass the supportedLang check below.
				default:
					sysLang = _appSettings.UI.defaultLang;
					if(sysLang == MageAppUILang.none) {
						sysLang = MageAppUILang.en;
					}
					break;
				}

				// A missing key and a false value both fall through to the default below.
				if (_appSettings.UI.supportedLang.ContainsKey(sysLang)) {
					if (_appSettings.UI.supportedLang[sysLang]) {
						return sysLang;
					}
				}

				sysLang = _appSettings.UI.defaultLang;
				if(sysLang == MageAppUILang.none) {
					sysLang = MageAppUILang.en;
				}
				return sysLang;
			}
			
			MageAppUILang defaultLang = _appSettings.UI.defaultLang;
			return defaultLang == MageAppUILang.none? MageAppUILang.ru: defaultLang;
		}
	}

	public MageAppUILang CurrentLang {
		get {
			// In multi-language mode the first read parses the name stored under langUI, using
			// DefaultLang's name when the key is absent, and caches it; Enum.Parse throws if the
			// stored string names no member. In single-language mode DefaultLang is returned on
			// every read and never cached.
			if (_currentLang == MageAppUILang.none) {
				MageAppUILang uiLang = DefaultLang;
				if (_appSettings.UI.isMultiLang) {
					_currentLang = (MageAppUILang)Enum.Parse (_currentLang.GetType (), PlayerPrefs.GetString (EventTypes.langUI, Enum.GetName (uiLang.GetType (), uiLang)));
				}
				else {
					return uiLang;
				}
			}
			return _currentLang;
		}
		set {
			// none is rejected with a logged error, and the field keeps its old value.
			if (value == MageAppUILang.none) {
				Debug.LogError (MgUnityExtension.AddTime("CurrentLang: attempt set ") + value);
				return;
			}

			MageAppUILang oldLang = _currentLang;

			_currentLang = value;
			// The broadcast goes out on every accepted set, even an unchanged one, while
			// PlayerPrefs is written only when the value differs from the cached field.
			if (Messenger.eventTable.ContainsKey (EventTypes.langUI)) {
				Messenger.Broadcast (EventTypes.langUI, _currentLang);
			}
			if (_currentLang != oldLang) {
				PlayerPrefs.SetString (EventTypes.langUI, Enum.GetName (_currentLang.GetType (), _currentLang));
				PlayerPrefs.Save ();
			}
		}
	}

	/// <summary>
	/// The getter returns the enum name of CurrentLang. The setter parses a member name, which
	/// throws on an unknown name, and goes through the CurrentLang setter, so it both broadcasts
	/// and saves.
	/// </summary>
	public string CurrentLangStr {
		get {
			return Enum.GetName (_currentLang.GetType (), CurrentLang);
		}
		set {
			CurrentLang = (MageAppUILang)Enum.Parse (typeof(MageAppUILang), value);
		}
	}

	#endregion

	/// <summary>
	/// Message names used with Messenger. Several are built from enum type or member names, so
	/// renaming those enum members changes the strings.
	/// </summary>
	public static class EventTypes {

		// ui 
		public const string uiCameraSizeToUIView = "mg_uiCamSizeToUIView";
		public const string uiActiveMainSceneObjects = "mg_uiActiveMSObjects";
		public const string uiEnableMainScenario = "mg_uiEnableMainScenario";
		public const string uiStartScreenFading = "mg_uiStartFading";
		public const string uiRunScreenFading = "mg_uiRunFading";
		public const string uiEndScreenFading = "mg_uiEndFading";
		public const string uiSPTapActiveItem = "mg_uiSPTapActiveItem";
		public const string uiSPTapNavItem = "mg_uiSPTapNavItem";
		public const string uiSPLongTapNavItem = "mg_uiSPLongTapNavItem";
		public const string uiSPMoveFinished = "mg_uiSPMoveFinished";

		// advertisement
		public const string adChangeStateAppLink = "mg_adChangeStateAppLink";

		#region system

		public static readonly string sysRestartApp = "mg_SysRestartApp";
		
		#endregion SYSTEM
		
		#region UIView

		// UIViewMode
		public static readonly string UIViewMode = typeof(MageAppUIViewMode).Name;

		// UIViewEvent
		public static readonly string langUI = Enum.GetName(typeof(MageAppUIViewEvent), MageAppUIViewEvent.LangUI);

		public static readonly string beforeCreateUIView = Enum.GetName(typeof(MageAppUIViewEvent), MageAppUIViewEvent.BeforeCreateUIView);
		public static readonly string cancelCreateUIView = Enum.GetName(typeof(MageAppUIViewEvent), MageAppUIViewEvent.CancelCreateUIView);
		public static readonly string createUIView = Enum.GetName(typeof(MageAppUIViewEvent), MageAppUIViewEvent.CreateUIView);
		public static readonly string showUIView = Enum.GetName(typeof(MageAppUIViewEvent), MageAppUIViewEvent.ShowUIView);
		/// <summary>
		/// Prefixed with "break" so that it differs from closeUIView, which uses the same enum
		/// member name.
		/// </summary>
		public static readonly string breakCloseUIView = "break" + Enum.GetName(typeof(MageAppUIViewEvent), MageAppUIViewEvent.CloseUIView);
		public static readonly string closeUIView = Enum.GetName(typeof(MageAppUIViewEvent), MageAppUIViewEvent.CloseUIView);
		public static readonly string afterCloseUIView = Enum.GetName(typeof(MageAppUIViewEvent), MageAppUIViewEvent.AfterCloseUIView);

		// ParentalGate
		public static readonly string pgShowUIView = "mg_pgShowUIView";
		public static readonly string pgSuccess = "mg_pgSuccess";
		public static readonly string pgReject = "mg_pgReject";

		// CrossPromotion
		public static readonly string cpRemoteUpdateData = "mg_cpRemoteUpdateData";
		public static readonly string cpStampAction = "mg_cpStampAction";
		public static readonly string cpStampUpdate = "mg_cpStampUpdate";
		public static readonly string cpBeforeCreateUIView = "mg_cpBeforeCreateUIView";
		public static readonly string cpCancelCreateUIView = "mg_cpCancelCreateUIView";
		public static readonly string cpCreateUIView = "mg_cpCreateUIView";
		public static readonly string cpShowUIView = "mg_cpShowUIView";
		public static readonly string cpCloseUIView = "mg_cpCloseUIView";
		public static readonly string cpAfterCloseUIView = "mg_cpAfterCloseUIView";

		// GetFullVersion
		public static readonly string fvtAction = "mg_fvtAction";
		public static readonly string gfvBeforeCreateUIView = "mg_gfvBeforeCreateUIView";
		public static readonly string gfvCancelCreateUIView = "mg_gfvCancelCreateUIView";
		public static readonly string gfvCreateUIView = "mg_gfvCreateUIView";
		public static readonly string gfvShowUIView = "mg_gfvShowUIView";
		public static readonly string gfvCloseUIView = "mg_gfvCloseUIView";
		public static readonly string gfvAfterCloseUIView = "mg_gfvAfterCloseUIView";

		// InAppPurchase
		public static readonly string iapRequestProductData = "mg_iapReqProduct";
		public static readonly string iapRequestProductDataComplete = "mg_iapReqProductComplete";
		public static readonly string iapAction = "mg_iapAction";
		public static readonly string iapActionComplete = "mg_iapActionComplete";
		public static readonly string iapIdleRestored = "mg_iapIdleRestored";
		
		public static readonly string iapBeforeCreateUIView = "mg_iapBeforeCreateUIView";
		public static readonly string iapCancelCreateUIView = "mg_iapCancelCreateUIView";
		public static readonly string iapCreateUIView = "mg_iapCreateUIView";
		public static readonly string iapShowUIView = "mg_iapShowUIView";
		public static readonly string iapCloseUIView = "mg_iapCloseUIView";
		public static readonly string iapBeforeCloseUIView = "mg_iapUIViewBeforeClose";
		public static readonly string iapAfterCloseUIView = "mg_iapUIViewAfterClose";
		public static readonly string iapUICommand = "mg_iapUICommand";
		public static readonly string iapUICommandCanExecute = "mg_iapUICmdCanExecute";

		public static readonly string iapUnlockProductComplete = "mg_iapUnlockProductComplete";
		
		#endregion UIView

		#region Push

		public static readonly string pnsNotification = "mg_pnsNotification";
		
		#endregion Push

	}

	/// <summary>
	/// A separate set of upper-case event name constants, apart from the Messenger names in
	/// EventTypes.
	/// </summary>
	public static class PMEvents {
		public const string gfvGetButtonDoTouch = "MG_GFV_BUTTON_DO_TOUCH";
		public const string gfvBeforeCloseUIView = "MG_GFV_BEFORE_CLOSE_UIVIEW";
		public const string gfvCloseUIView = "MG_GFV_CLOSE_UIVIEW";

		public const string cpOpenUIView = "MG_CP_OPEN_UIVIEW";
		public const string cpCloseUIView = "MG_CP_CLOSE_UIVIEW";

		public const string iapOpenUIView = "MG_IAP_OPEN_UIVIEW";
		public const string iapBeforeCloseUIView = "MG_IAP_BEFORE_CLOSE_UIVIEW";
		public const string iapCloseUIView = "MG_IAP_CLOSE_UIVIEW";
		public const string iapUnlockProductComplete = "MG_IAP_UNLOCK_PRODUCT_COMPLETE";

		public const string pgOpenUIView = "MG_PG_OPEN_UIVIEW";
		public const string pgSuccess = "MG_PG_SUCCESS";
		public const string pgReject = "MG_PG_REJECT";
		public const string pgCloseUIView = "MG_PG_CLOSE_UIVIEW";
	}
}
