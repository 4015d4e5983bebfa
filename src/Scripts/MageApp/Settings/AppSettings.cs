/*
 * Holds the application's configuration as one ScriptableObject asset, split into nested settings
 * objects that FullInspector shows in categories (Main, ACS, DLC, UI, IAP, Scene). Many values are
 * kept in dictionaries keyed by MageAppType and read or written through appInfo's active type, so
 * changing appInfo.activeAppType changes what PNS, productName, shortBundleId, bundleVersion,
 * splitBinary and the like return. Those dictionaries are created lazily inside getters, so
 * reading a property can change stored state. The static instance accessor loads the asset from
 * Resources under a platform-dependent name, and two properties read the current platform from
 * PrjSettings.
 */
using FullInspector;
using UnityEngine;

using System.Text.RegularExpressions;
using System;
using System.Collections.Generic;

using Mage;
using Mage.Effects;

/// <summary>
/// Settings AppSettings - fullinspector sample
/// </summary>
public class AppSettings : BaseScriptableObject<FullSerializerSerializer> {
	#region CONST
	const string appConfigFolderPath = "Assets/AppConfig/";
	/// <summary>Имя файла конфигурации</summary>
	const string assetName = "AppSettings";
	/// <summary>Путь к файлу конфигурации в Resources</summary>
	const string subPath = "Settings/";

	/// <summary>
	/// Anchored on both ends, so it matches only strings made entirely of digits and dots. For
	/// example "1.2.3" matches and "1.2b" does not. Strings such as "1..2" also match, so
	/// GetVersion must still guard the System.Version parse.
	/// </summary>
	const string bundleVersionPattern = @"^([\d\.]+)$";
	#endregion

	#region Properties
	/// <summary>
	/// Serialized backing store for per-app-type push settings; it may come back null after
	/// deserialization, so every accessor below recreates it with one empty entry per app type.
	/// </summary>
	[SerializeField]
	[InspectorKeyWidth(0.1f)]
	[InspectorHidePrimary]
	Dictionary<MageAppType, PNSSettings> _PNSList;
	[InspectorCategory("ACS")]
	[InspectorOrder(20.2)]
	[ShowInInspector]
	[InspectorTooltip("При выходе из фона обновлять статус AppLinks")]
	public bool refreshAppLinksInResume = true;
	#endregion

	#region PNS
	/// <summary>Push Notification Service Settings
	/// </summary>
	[Serializable]
	public class PNSSettings:BaseObject {
		public bool enabled;
		[InspectorShowIf("enabled")]
		public string appId;
		[InspectorShowIf("enabled")]
		public string googleProjectNumber;
	}

	/// <summary>
	/// Needs the dictionary and appInfo to be present. It seeds the three default entries when the
	/// dictionary is null, then returns the entry for appInfo.activeAppType.
	/// </summary>
	public PNSSettings PNS {
		get {
			if (_PNSList == null) {
				_PNSList = new Dictionary<MageAppType, AppSettings.PNSSettings> () {
					{ MageAppType.Freemium, new AppSettings.PNSSettings () },
					{ MageAppType.Full, new AppSettings.PNSSettings () },
					{MageAppType.Lite, new AppSettings.PNSSettings()}
				};
			}

			// appInfo must already be assigned; if it is null this line throws before any entry is
			// returned.
			var atyp = appInfo.activeAppType;
			// Covers app types beyond the three seeded ones, or a deserialized dictionary that
			// lacks one. An empty PNSSettings is stored, so repeated reads return the same object.
			if (!_PNSList.ContainsKey (atyp)) {
				_PNSList.Add (atyp, new AppSettings.PNSSettings ());
			}

			return _PNSList [atyp];
		}
	}

	/// <summary>
	/// Inspector-facing view of the whole per-type map, with the same lazy seeding as PNS.
	/// </summary>
	[ShowInInspector]
	[InspectorMargin(20)]
	[InspectorHeader("Push Notification Service (PNS)")]
	[InspectorOrder(20)]
	[InspectorKeyWidth(0.1f)]
	[InspectorCategory("ACS")]
	public Dictionary<MageAppType, PNSSettings> PNSList {
		get {
			if (_PNSList == null) {
				_PNSList = new Dictionary<MageAppType, AppSettings.PNSSettings> () {
					{ MageAppType.Freemium, new AppSettings.PNSSettings () },
					{ MageAppType.Full, new AppSettings.PNSSettings () },
					{MageAppType.Lite, new AppSettings.PNSSettings()}
				};
			}

			return _PNSList;
		}
		// A null assignment never clears existing data. It only seeds defaults when nothing is
		// stored yet. Any non-null dictionary replaces the store by reference.
		set {
			if (value == null) {
				if (_PNSList == null) {
					_PNSList = new Dictionary<MageAppType, AppSettings.PNSSettings> () {
						{ MageAppType.Freemium, new AppSettings.PNSSettings () },
						{ MageAppType.Full, new AppSettings.PNSSettings () },
						{MageAppType.Lite, new AppSettings.PNSSettings()}
					};
				}
			} else {
				_PNSList = value;
			}
		}
	}
	#endregion

	#region AppLinks
	/// <summary>AppLinks Settings
	/// </summary>
	[Serializable]
	public class AppLinkSettings:BaseObject {
		public string appId;
	}

	/// <summary>AppDomain Settings
	/// </summary>
	[Serializable]
	public class AppDomainSettings:BaseObject {
		/// <summary>
		/// Per-app-type AppLinks for one domain. It is serialized and may be null after load, so
		/// the accessor below rebuilds it.
		/// </summary>
		[InspectorHidePrimary]
		[InspectorKeyWidth(0.1f)]
		[SerializeField]
		Dictionary<MageAppType, AppLinkSettings> _appLinks;
		[InspectorKeyWidth(0.1f)]
		[InspectorMargin(20)]
		[InspectorHeader("Список AppLinks для AppDomain")]
		[ShowInInspector]
		public Dictionary<MageAppType, AppLinkSettings> appLinks {
			// Lazily creates one empty AppLinkSettings for each of Freemium, Full and Lite on the
			// first read.
			get {
				if (_appLinks == null)
					_appLinks = new Dictionary<MageAppType, AppLinkSettings>()
					{
						{MageAppType.Freemium,new AppLinkSettings()},
						{MageAppType.Full,new AppLinkSettings()},
						{MageAppType.Lite,new AppLinkSettings()}
					};

				return _appLinks;
			}
			set {
				// Same null rule as PNSList: null keeps the current map, or seeds defaults if
				// there is none, so the inspector cannot wipe it.
				if (value == null) {
					if (_appLinks == null)
						_appLinks = new Dictionary<MageAppType, AppLinkSettings>()
						{
							{MageAppType.Freemium,new AppLinkSettings()},
							{MageAppType.Full,new AppLinkSettings()},
							{MageAppType.Lite,new AppLinkSettings()}
						};
				} else {
					_appLinks = value;
				}
			}
		}
	}

	/// <summary>
	/// Keyed by domain string. Unlike the per-type maps it starts empty, with no seeded keys.
	/// </summary>
	[InspectorKeyWidth(0.1f)]
	[InspectorHidePrimary]
	[SerializeField]
	Dictionary<string, AppDomainSettings> _appDomains;

	[InspectorHeader("AppLinks для AppDomain активной платформы исполнения")]
	[InspectorCategory("ACS")]
	[InspectorOrder(20.1)]
	[InspectorMargin(20)]
	[ShowInInspector]
	[InspectorKeyWidth(0.1f)]
	public Dictionary<string, AppDomainSettings> appDomain {
		get {
			// Creates an empty dictionary on first read so callers can add domains without a null
			// check.
			if (_appDomains == null)
				_appDomains = new Dictionary<string, AppDomainSettings>();

			return _appDomains;
		}
		set {
			if (value == null) {
				if (_appDomains == null)
					_appDomains = new Dictionary<string, AppDomainSettings>();
			} else {
				_appDomains = value;
			}
		}
	}
	#endregion

	#region DLC
	[System.Serializable]
	public class DLCSettings:BaseObject {
		/// <summary>
		/// suffixContentUri returns only this constant, and there is no setter, so values entered
		/// in the inspector cannot override it.
		/// </summary>
		const string defaultSuffixContentUri = "http://content.example/beldero";

		[ShowInInspector]
		[InspectorOrder(2)]
		public string suffixContentUri {
			// Read-only: the value is recompiled, not serialized.
			get { return defaultSuffixContentUri; }
		}
	} // DLCSettings

	[InspectorCategory("DLC")]
	[InspectorMargin(20)]
	[InspectorOrder(10)]
	[InspectorHeader("Параметры загружаемого контента (DLC)")]
	[ShowInInspector]
	public DLCSettings DLC;

	#endregion

	#region CP
	[System.Serializable]
	public class CPSettings:BaseObject {
		/// <summary>
		/// Test flag for cross-promotion; resetActiveUpdate below is shown only while this is true.
		/// </summary>
		[InspectorOrder(1)]
		[InspectorComment(CommentType.Warning, "TestMode: тестовый режим.")]
		public bool testMode = false;
		[InspectorOrder(2)]
		[InspectorComment(CommentType.None, "!D TestMode: Сброс сохраненных настроек.")]
		[InspectorTooltip("Применяется при testMode == true. Если true то сбрасывает сохраненные настройки!")]
		[InspectorShowIf("testMode")]
		public bool resetActiveUpdate = true;
		[InspectorOrder(0.1)]
		[InspectorComment(CommentType.Warning, "Отключить кросс промоушен")]
		public bool disable = false;
		/// <summary>
		/// -1 means background content loading is never turned off by scene index, for example 3
		/// would stop it from scene 3 on.
		/// </summary>
		[InspectorOrder(4)]
		[InspectorTooltip("Индекс сцены с которой отключается фоновая загрузка контента. Если -1, то работает всегда.")]
		[InspectorComment(CommentType.None, "Индекс сцены с которой отключается фоновая загрузка контента.")]
		public int denyRunUpdateFromLevel = -1;
		[InspectorOrder(5)]
		public MageAppUIViewMode UIViewMode = MageAppUIViewMode.CrossPromotionView;
		[InspectorOrder(5.2)]
		[InspectorComment(CommentType.Warning, "alwaysLandscape: в проекте только префаб для landscape UIView")]
		public bool alwaysLandscape = false;
		/// <summary>
		/// Default 0.25, which matches the lower bound given in the inspector comment.
		/// </summary>
		[InspectorOrder(6)]
		[InspectorComment(CommentType.None, "Пауза перед завершением задачи загрузки изображений. (>=0.25 sec)")]
		public float waitBeforeCompleteImagesLoading = 0.25f;

		/// <summary>
		/// Serialized map from UI language to a Resources path for the cross-promotion view prefab.
		/// </summary>
		[InspectorOrder(5.5)]
		[InspectorHidePrimary]
		[SerializeField]
		Dictionary<MageAppUILang, string> _uriPrefabs = null;
		[ShowInInspector]
		[InspectorOrder(5.51)]
		public Dictionary<MageAppUILang, string> UriPrefabs {
			get {
				// A null or empty map is replaced with defaults for en, ru and cn, so an empty map
				// cannot persist. Clearing every entry brings back the three defaults on the next
				// read.
				if (_uriPrefabs == null || _uriPrefabs.Count < 1) {
					_uriPrefabs = new Dictionary<MageAppUILang, string>() {
						{MageAppUILang.en,"UI/CPUIViewControl"},
						{MageAppUILang.ru,"UI/CPUIViewControl"},
						{MageAppUILang.cn,"UI/CPUIViewControl"}
					};
				}

				return _uriPrefabs;
			}
			set {
				// Accepts null, but the next read then rebuilds the defaults.
				_uriPrefabs = value;
			}
		}
	}

	[InspectorCategory("DLC")]
	[InspectorMargin(20)]
	[InspectorOrder(10.1)]
	[InspectorHeader("Параметры конфигурации cross-promotion (CP)")]
	[ShowInInspector]
	public CPSettings CP;
	#endregion

	#region IAP
	[Serializable]
	public class IAPSettings:BaseObject {
		[InspectorOrder(1)]
		public bool enabled;

		[InspectorOrder(2)]
		[InspectorShowIf("enabled")]
		[InspectorName("UIView Mode")]
		public MageAppUIViewMode UIViewMode = MageAppUIViewMode.InAppView;

		/// <summary>
		/// Shown only when isGetFullVersion is true, which means IAP is disabled.
		/// </summary>
		[InspectorOrder(2)]
		[InspectorShowIf("isGetFullVersion")]
		public MageAppUIViewMode GetFullVersionViewMode = MageAppUIViewMode.BuyFullVersionView;

		[InspectorOrder(2.1)]
		[InspectorName("Broadcast PlayMaker Events")]
		public bool broadcastPMEvents = true;

		[InspectorRange(0.2f, 2f)]
		[InspectorTooltip("Задержка перед закрытием UIView InApp/GetFullVersion для создания эффектов")]
		[InspectorOrder(4.1)]
		public float timeWaitBeforeClose = 0.2f;

		/// <summary>
		/// Plain negation of enabled, used only as the inspector show-if condition for the
		/// GetFullVersion fields.
		/// </summary>
		bool isGetFullVersion {
			get { return !enabled; }
		}

		[InspectorOrder(3)]
		[InspectorHidePrimary]
		[SerializeField]
		Dictionary<MageAppUILang, string> _uriPrefabs = null;
		[ShowInInspector]
		[InspectorShowIf("enabled")]
		[InspectorOrder(3.1)]
		public Dictionary<MageAppUILang, string> UriPrefabs {
			get {
				// Same rebuild rule as the cross-promotion map: null or zero entries restores the
				// three default paths.
				if (_uriPrefabs == null || _uriPrefabs.Count < 1) {
					_uriPrefabs = new Dictionary<MageAppUILang, string>() {
						{MageAppUILang.en,"UI/InAppUIViewControl"},
						{MageAppUILang.ru,"UI/InAppUIViewControl"},
						{MageAppUILang.cn,"UI/InAppUIViewControl"}
					};
				}

				return _uriPrefabs;
			}
			set {
				_uriPrefabs = value;
			}
		}

		[InspectorOrder(3)]
		[InspectorHidePrimary]
		[SerializeField]
		Dictionary<MageAppUILang, string> _uriGfVPrefabs = null;
		[ShowInInspector]
		[InspectorShowIf("isGetFullVersion")]
		[InspectorOrder(3.1)]
		public Dictionary<MageAppUILang, string> GetFullVersionUriPrefabs {
			get {
				// Independent of _uriPrefabs. An empty map falls back to the GetFullVersion view
				// prefab for en, ru and cn.
				if (_uriGfVPrefabs == null || _uriGfVPrefabs.Count < 1) {
					_uriGfVPrefabs = new Dictionary<MageAppUILang, string>() {
						{MageAppUILang.en,"UI/GetFullVersionViewControl"},
						{MageAppUILang.ru,"UI/GetFullVersionViewControl"},
						{MageAppUILang.cn,"UI/GetFullVersionViewControl"}
					};
				}

				return _uriGfVPrefabs;
			}
			set {
				_uriGfVPrefabs = value;
			}
		}

		/// <summary>
		/// Defaults to true; the flag is stored here only, and nothing in this class reads it.
		/// </summary>
		[InspectorHeader("Отслеживать наличие полной врсии на устройстве")]
		[InspectorMargin(12)]
		[InspectorOrder(6)]
		public bool trackFullVersion = true;
	}

	[InspectorHeader("Параметры конфигурации InApp")]
	[InspectorCategory("IAP")]
	[InspectorOrder(25)]
	[ShowInInspector]
	[InspectorMargin(20)]
	public IAPSettings IAP;
	#endregion

	#region SceneSettings
	[Serializable]
	public class SceneSettings:BaseObject {
		/// <summary>
		/// LogoIndex, MainIndex and ContentIndex are fixed at 0, 1 and 2 and are not serialized.
		/// SplahIndex and CleanerIndex have private setters, so outside code can only read them.
		/// </summary>
		[ShowInInspector]
		public int LogoIndex { get { return 0; } }

		[ShowInInspector]
		public int MainIndex { get { return 1; } }

		[ShowInInspector]
		public int ContentIndex { get { return 2; } }

		[InspectorComment(CommentType.None, "Splash scene (custom Logotype)")]
		[InspectorMargin(6)]
		public int SplahIndex { get; private set; }

		[InspectorComment(CommentType.None, "Очистка ресурсов")]
		[InspectorTooltip("Сцена для очистки ресурсов")]
		[InspectorMargin(6)]
		public int CleanerIndex { get; private set; }
	}

	[InspectorOrder(50)]
	[ShowInInspector]
	[InspectorCategory("Scene")]
	[InspectorMargin(20)]
	[InspectorTooltip("Параметры конфигурации сцен")]
	[InspectorDivider]
	[InspectorHeader("Конфигурация сцен")]
	public SceneSettings Scene;
	#endregion

	#region UI

	/// <summary>
	/// Application UI Settings
	/// </summary>
	[Serializable]
	public class UISettings:BaseObject {
		/// <summary>
		/// Количество используемых языков
		/// </summary>
		const int LangCount = 12;

		#region Private members
		//Private members

		[SerializeField]
		[InspectorHidePrimary]
		Dictionary<MageAppUILang,bool> _supportedLang;

		/// <summary>
		/// Backing field for isMultiLang; supportedLang is shown in the inspector only while this
		/// is true.
		/// </summary>
		[InspectorHidePrimary]
		[SerializeField]
		bool _isMultiLang = true;

		/// <summary>
		/// Backing field for defaultLang; the private setter below accepts only en, ru or cn.
		/// </summary>
		[SerializeField]
		[InspectorHidePrimary]
		MageAppUILang _defaultLang = MageAppUILang.en;
		/// <summary>
		/// Cache for defaultLangStr. It is filled once from defaultLang, so a later change of
		/// _defaultLang is not reflected while the cache is non-empty.
		/// </summary>
		string _defaultLangStr = string.Empty;

		/// <summary>
		/// Not serialized, so it always starts as the initializer value on construction.
		/// </summary>
		[NonSerialized]
		string _clickName = "SingleClick";
		#endregion

		#region Constants
		//Const

		/// <summary>
		/// тексты
		/// </summary>
		private const string uriTextures = "UI/Textures/";
		private const string uriTexts = "UI/Texts/";
		private const string uriSounds = "UI/Sounds/";
		/// <summary>
		/// ссылка на woc site - home page
		/// </summary>
		private const string defaultUrlHome = "http://kids.example";
		/// <summary>
		/// ссылка на woc site - support
		/// </summary>
		private const string defaultUrlSupport = "http://kids.example";
		#endregion

		#region Properties
		//Properties

		[InspectorComment(CommentType.None, "Screen SleepTimeout.NeverSleep = -1 or SleepTimeout.SystemSetting = -2")]
		public int sleepTimeout = SleepTimeout.NeverSleep;
		#endregion

		[InspectorComment(CommentType.None, "!R")]
		[ShowInInspector]
		public bool isMultiLang {
			get { return _isMultiLang; }
			private set { _isMultiLang = value; }
		}

		[InspectorComment(CommentType.None, "!R")]
		[ShowInInspector]
		public MageAppUILang defaultLang {
			// Returns the stored language without validation, so a deserialized value outside en,
			// ru or cn still comes back here.
			get { return _defaultLang; }
			// Rejects every language except en, ru and cn. A rejected value is logged and the
			// previous language is kept.
			private set {
				if (value == MageAppUILang.en ||
				   value == MageAppUILang.ru ||
				   value == MageAppUILang.cn) {
					_defaultLang = value;
				} else {
					Debug.LogError ("AppSettings:DefaultLang: '".AddTime () + value.ToString () + "' no suppoerted value!");
				}
			}
		}

		[Obsolete ("AppSettings - use property defaultLang")]
		public MageAppUILang DefaultLang {
			get {
				return _defaultLang;
			}
		}

		public string defaultLangStr {
			get {
				// The cache counts as empty when it holds the empty string. The enum name is
				// computed once, for example en gives "en".
				if (string.IsNullOrEmpty (_defaultLangStr)) {
					_defaultLangStr = Enum.GetName (typeof(MageAppUILang), defaultLang);
				}
				return _defaultLangStr;
			}
		}

		[Obsolete ("AppSettings - use property defaultLangStr")]
		public string DefaultLangStr {
			get {
				return defaultLangStr;
			}
		}

		[InspectorShowIf("_isMultiLang")]
		[ShowInInspector]
		public Dictionary<MageAppUILang,bool> supportedLang {
			// The map must hold one entry per language, twelve in all.
			get {
				// A null map, or one with fewer than LangCount entries, is rebuilt with defaults
				// where only en and ru are true.
				if (_supportedLang == null || _supportedLang.Count < LangCount) {
					if (_supportedLang != null) {
						// Clears the old dictionary object before replacing it, so any caller
						// still holding that reference sees it emptied.
						_supportedLang.Clear ();
					}

					_supportedLang = new Dictionary<MageAppUILang, bool>() {
						{MageAppUILang.none,false},
						{MageAppUILang.en,true},
						{MageAppUILang.ru,true},
						{MageAppUILang.jp,false},
						{MageAppUILang.fr,false},
						{MageAppUILang.sp,false},
						{MageAppUILang.it,false},
						{MageAppUILang.pt,false},
						{MageAppUILang.de,false},
						{MageAppUILang.cn,false},
						{MageAppUILang.kr,false},
						{MageAppUILang.tr,false}
					};
				}

				return _supportedLang;
			}
			set {
				// Accepts only a map with exactly LangCount entries. For example, assigning a
				// three-entry map is ignored silently and the current map stays.
				if (value != null && value.Count == LangCount) {
					_supportedLang = value;
				}
			}
		}

		[Obsolete ("AppSettings - use property supportedLang")]
		public Dictionary<MageAppUILang,bool> SupportedLang {
			get {
				return supportedLang;
			}
		}
		
		[InspectorComment(CommentType.None, "Сайт: домашняя страница")]
		[ShowInInspector]
		[InspectorMargin(12)]
		public string UrlHome {
			get { return defaultUrlHome; }
		}

		[ShowInInspector]
		[InspectorComment(CommentType.None, "Сайт: страница поддержки")]
		public string UrlSupport {
			get { return defaultUrlSupport; }
		}

		[InspectorComment(CommentType.None, "Путь к текстовым assets в Resources")]
		[ShowInInspector]
		public string UriTexts {
			get { return uriTexts; }
		}

		[ShowInInspector]
		[InspectorComment(CommentType.None, "Путь к текстурам в Resources")]
		public string UriTextures {
			get { return uriTextures; }
		}

		[InspectorComment(CommentType.None, "Путь к звуковым эффектам в Resources")]
		[ShowInInspector]
		public string UriSounds {
			get { return uriSounds; }
		}

		[InspectorComment(CommentType.None, "Имя аудиофайла клика")]
		[ShowInInspector]
		public string clickName {
			get {
				return _clickName;
			}
			private set {
				// Null or empty falls back to the default click name, so UriClick always has a
				// file name after the folder.
				if(!string.IsNullOrEmpty(value)){
					_clickName = value;
				}else{
					_clickName = "SingleClick";
				}
			}
		}

		[ShowInInspector]
		public string UriClick {
			get {
				// Builds the Resources path from the sounds folder and the clip name, for example
				// "UI/Sounds/" + "SingleClick" gives "UI/Sounds/SingleClick".
				return UriSounds + clickName;
			}
		}
	}

	[InspectorHeader("Параметры UI: язык, Resources, UIView")]
	[InspectorCategory("UI")]
	[InspectorMargin(20)]
	[InspectorOrder(30)]
	[ShowInInspector]
	public UISettings UI;

	#endregion

	#region Effects
	/// <summary>
	/// Default fading and Parental Gate background parameters, serialized as plain fields.
	/// </summary>
	[Serializable]
	public class EffectSettings:BaseObject {
		[InspectorTooltip("Параметры по умолчанию для ScreenFading")]
		public FadingParams fading;

		[InspectorTooltip("Параметры по умолчанию для фона затемнения Parental Gate")]
		public BackScreenParams parentalGateBackScreen;
	}

	[InspectorHeader("Параметры Effects: fading")]
	[InspectorCategory("UI")]
	[InspectorMargin(20)]
	[InspectorOrder(30.1)]
	[ShowInInspector]
	public EffectSettings Effect;
	#endregion

	#region AppInformation
	[Serializable]
	public class AppInformation:BaseObject {
		enum AppConfigAssetsGroup {
			None,
			Icons,
			SplashImage,
			Manifest}
		;

		string GetAppConfigUriPath (AppConfigAssetsGroup assetsGroup, bool commonConfig = false, string subPath = null) {
			string retVal = string.Empty;

			return retVal;
		}

		#region Constants

		/// <summary>
		/// Префикс для Android/Windows платформы
		/// </summary>
		const string defaultPrefixBundleId = "com.bridetia";
		/// <summary>
		/// Название компании в области Settings/PlayerSetings
		/// </summary>
		const string defaultCompanyName = "Sample Kids Studio Ltd.";

		/// <summary>
		/// Название продукта в области Settings/PlayerSetings
		/// </summary>
		const string defaultProductName = "dummy";
		#endregion

		#region Properties
		// Properties

		[InspectorHidePrimary]
		[SerializeField]
		[InspectorOrder(1.1)]
		Dictionary<MageAppType, string> _productNames;

		/// <summary>
		/// Per-type version strings; bundleVersion reads and writes the entry of the active type.
		/// </summary>
		[InspectorHidePrimary]
		[SerializeField]
		[InspectorOrder(1.3)]
		Dictionary<MageAppType, string> _bundleVersions;

		/// <summary>
		/// Selects which entry of every per-type dictionary in this class is used. The default is
		/// Full, and changing it redirects productName, shortBundleId, bundleVersion, splitBinary
		/// and usePatchOBB together.
		/// </summary>
		[InspectorOrder(1.2)]
		[InspectorHidePrimary]
		[SerializeField]
		MageAppType _activeAppType = MageAppType.Full;

		[InspectorHidePrimary]
		[SerializeField]
		[InspectorOrder(2.1)]
		MageAppCategory _productCategory;

		/// <summary>
		/// возможно используется где-то на серверной стороне
		/// </summary>
		[InspectorHidePrimary]
		[SerializeField]
		[InspectorOrder(3.1)]
		Dictionary<MageAppType, string> _appIds;
		/// <summary>
		/// Not serialized cache for fullVersionAppUrlScheme; it is filled on the first read.
		/// </summary>
		[NonSerialized]
		string _fullVersionAppUrlScheme = string.Empty;

		[InspectorHidePrimary]
		[SerializeField]
		[InspectorOrder(3.3)]
		Dictionary<MageAppType, string> _shortBundleIds;
		/// <summary>
		/// Serialized prefix joined with a short id and a dot to form bundle identifiers.
		/// </summary>
		[SerializeField]
		[InspectorHidePrimary]
		[InspectorOrder(3.35)]
		string _prefixBundleId = defaultPrefixBundleId;
		#endregion

		#region MarketSettings
		[InspectorOrder(7)]
		[InspectorDivider]
		[InspectorHeader("Android settings")]
		[InspectorShowIf("isAndroid")]
		[ShowInInspector]
		[InspectorComment(CommentType.Info, "Магазин распространения:")]
		[InspectorMargin(12)]
		public MageAppAndroidStore androidStore;

		/// <summary>
		/// Per-type APK expansion flag, lazily seeded with false for Full, Lite and Freemium.
		/// </summary>
		[InspectorHidePrimary]
		[SerializeField]
		Dictionary<MageAppType,bool> _splitBinary;

		[InspectorOrder(7.2)]
		[InspectorShowIf("isAndroid")]
		[ShowInInspector]
		[InspectorHeader("APK Expansion")]
		[InspectorMargin(10)]
		public bool splitBinary {
			// Ensures the map exists, then reads the active type's flag with false as the fallback
			// passed to SafeGet.
			get {
				bool retVal;
				if (_splitBinary == null)
					_splitBinary = new Dictionary<MageAppType, bool>() {
							{MageAppType.Full,false},
							{MageAppType.Lite,false},
							{MageAppType.Freemium,false}
					};

				retVal = _splitBinary.SafeGet (_activeAppType, false);

				return retVal;
			}
			private set {
				if (_splitBinary == null)
					_splitBinary = new Dictionary<MageAppType, bool>() {
							{MageAppType.Full,false},
							{MageAppType.Lite,false},
							{MageAppType.Freemium,false}
					};

				// Writes only the active type's entry; the other types keep their own flags.
				_splitBinary.SafeSet (_activeAppType, value);
			}
		}

		[InspectorHidePrimary]
		[SerializeField]
		Dictionary<MageAppType, bool> _usePatchOBB;
		[InspectorOrder(7.21)]
		[ShowInInspector]
		[InspectorShowIf("isAndroidOBB")]
		public bool usePatchOBB {
			// Result depends on both this type's patch flag and splitBinary.
			get {
				bool retVal;
				if (_usePatchOBB == null)
					_usePatchOBB = new Dictionary<MageAppType, bool>() {
							{MageAppType.Full,false},
							{MageAppType.Lite,false},
							{MageAppType.Freemium,false}
					};

				retVal = _usePatchOBB.SafeGet (_activeAppType, false);

				// Requires both flags, so true only when the patch flag and splitBinary are set.
				// For example, patch true with split false gives false.
				return retVal && splitBinary;
			}
			private set {
				if (_usePatchOBB == null)
					_usePatchOBB = new Dictionary<MageAppType, bool>() {
							{MageAppType.Full,false},
							{MageAppType.Lite,false},
							{MageAppType.Freemium,false}
					};

				_usePatchOBB.SafeSet (_activeAppType, value);
			}
		}
		#endregion

		#region Accessors

		#region Ver
		[InspectorOrder(1.1)]
		[ShowInInspector]
		public string companyName {
			get {
				return defaultCompanyName;
			}
		}
		[InspectorOrder(1.11)]
		[ShowInInspector]
		public string productName {
			// Each app type can have its own product name; defaultProductName is the fallback
			// passed to SafeGet when the active type has none.
			get {
				if (_productNames == null)
					_productNames = new Dictionary<MageAppType, string> ();

				return _productNames.SafeGet (_activeAppType, defaultProductName);
			}
			set {
				if (_productNames == null)
					_productNames = new Dictionary<MageAppType, string> ();
				
				// Stores the name under the active type only, so set activeAppType first to target
				// another type.
				_productNames.SafeSet (_activeAppType, value);
			}
		}
		[ShowInInspector]
		[InspectorOrder(1.21)]
		[InspectorMargin(12)]
		public MageAppType activeAppType {
			// The key used by every per-type accessor in AppInformation; PNS in AppSettings reads
			// it too.
			get {
				return _activeAppType;
			}
			set {
				_activeAppType = value;
			}
		}
		[Obsolete ("use property activeAppType")]
		[InspectorHidePrimary]
		public MageAppType ActiveAppType {
			get {
				return _activeAppType;
			}
		}

		/// <summary>
		/// Enum name of the active type, for example Full gives "Full".
		/// </summary>
		public string activeAppTypeStr {
			get {
				return Enum.GetName (typeof(MageAppType), _activeAppType);
			}
		}
		[Obsolete ("use property activeAppTypeStr")]
		public string ActiveAppTypeStr {
			get {
				return Enum.GetName (typeof(MageAppType), _activeAppType);
			}
		}

		/// <summary>
		/// Parses a dotted version with fallbacks. Missing parts become 0, so "1.2" gives 1.2.0.0.
		/// Anything that fails the pattern or the parse gives 1.0.0.1.
		/// </summary>
		System.Version GetVersion (string ver) {
			System.Version retVal = new System.Version(1,0,0,1);

			// A null argument throws here, because this call is outside the try block.
			if (Regex.IsMatch (ver, AppSettings.bundleVersionPattern)) {

				Match m = Regex.Match (ver, AppSettings.bundleVersionPattern);

				try {
					System.Version tstVer = new System.Version (m.Groups [0].Value);
					// System.Version reports unspecified Build and Revision as -1; these lines map
					// any negative part to 1 for Major and 0 for the rest.
					int vMajor = tstVer.Major < 0 ? 1 : tstVer.Major;
					int vMinor = tstVer.Minor < 0 ? 0 : tstVer.Minor;
					int vBuild = tstVer.Build < 0 ? 0 : tstVer.Build;
					int vRevision = tstVer.Revision < 0 ? 0 : tstVer.Revision;

					retVal = new System.Version (vMajor, vMinor, vBuild, vRevision);

				} catch {
				}
			}

			return retVal;
		}

		int GetBundleCode (System.Version version) {
			int retVal = 1000 * (1000 * version.Major + 100 * version.Minor + version.Build) + version.Revision;

			return retVal;
		}

		/// <summary>
		/// используется в RBS ACS и в Android/iOS и т.д. для кросс версий
		/// </summary>
		[ShowInInspector]
		[InspectorOrder(1.31)]
		public string bundleVersion {
			get {
				if (_bundleVersions == null)
					_bundleVersions = new Dictionary<MageAppType, string> ();

				// The fallback is returned but not stored, so the dictionary stays without an
				// entry until a version is set.
				return _bundleVersions.SafeGet (_activeAppType, "1.0.0.0");
			}
			private set {
				if (_bundleVersions == null)
					_bundleVersions = new Dictionary<MageAppType, string> ();

				_bundleVersions.SafeSet (_activeAppType, value);

				System.Version newVer = GetVersion (value);
			}
		}

		/// <summary>
		/// Update internal bundleVersion
		/// </summary>
		/// <param name="newVersion">New bundle version</param>
		public void UpdateBuildVersion (string newVersion, bool updatePlayerSetings = true) {

			// Goes through the private setter, so the version is stored under the current
			// activeAppType only.
			bundleVersion = newVersion;
		}

		/// <summary>
		/// Categories: Game,Kids,Family,GamePack,KidsPack,FamilyPack
		/// </summary>
		[InspectorMargin(12)]
		[InspectorOrder(2.11)]
		[InspectorDivider]
		[ShowInInspector]
		public MageAppCategory productCategory {
			get {
				return _productCategory;
			}
			private set {
				_productCategory = value;
			}
		}

		/// <summary>
		/// App ID приложения используется при поиске в AppStore, etc.
		/// </summary>
		[InspectorIndent]
		[InspectorMargin(12)]
		[InspectorHeader("Application ID:")]
		[InspectorDivider]
		[InspectorTooltip("App ID приложения используется при поиске в AppStore, etc.")]
		[InspectorOrder(3.11)]
		[ShowInInspector]
		public string appId {
			// The app id is the full bundle identifier of the active type, prefix plus short id.
			get {
				return bundleIdentifier;
			}
			private set {
			}
		}

		/// <summary>
		/// Same value as appId, so the URL scheme follows the active type's bundle identifier.
		/// </summary>
		public string appUrlScheme {
			get {
				return appId;
			}
		}

		/// <summary>
		/// Используется в Lite версии: GetFullVersion, etc.!
		/// </summary>
		[InspectorIndent]
		[InspectorTooltip("Используется в Lite версии: GetFullVersion, etc.!")]
		[InspectorComment(CommentType.Warning, "App ID полной версии приложения!")]
		[InspectorMargin(12)]
		[ShowInInspector]
		[InspectorOrder(3.2)]
		public string fullVersionAppId {
			// Chooses which type's bundle id to return.
			get {
				// When the active type is Freemium, its own identifier counts as the full version;
				// otherwise Full's identifier is used even when the active type is Lite.
				return activeAppType == MageAppType.Freemium ? GetBundleIdentifier(MageAppType.Freemium) : GetBundleIdentifier (MageAppType.Full);
			}
			private set {
			}
		}

		[InspectorIndent]
		[InspectorMargin(12)]
		[InspectorComment(CommentType.Warning, "App ID лайт версии приложения!")]
		[ShowInInspector]
		[InspectorOrder(3.21)]
		public string liteVersionAppId {
			get {
				// Mirrors fullVersionAppId: Freemium returns its own identifier, and every other
				// type returns Lite's.
				return activeAppType == MageAppType.Freemium ? GetBundleIdentifier(MageAppType.Freemium) : GetBundleIdentifier(MageAppType.Lite);
			}
			private set {
			}
		}

		public string GetFullVersionUri () {
			// Always built from Full's identifier, even when the active type is Freemium, unlike
			// fullVersionAppId.
			string retVal = "market://details?id=" + GetBundleIdentifier(MageAppType.Full);

			return retVal;
		}

		public string GetUriInStore(string appId = null) {
			if (string.IsNullOrEmpty(appId)) {
				appId = this.appId;
			}

			string retVal = "http://kids.example/";

			return retVal;
		}

		/// <summary>
		/// Cached on first read and not serialized.
		/// </summary>
		[NotSerialized]
		public string fullVersionAppUrlScheme {
			get {
				// fullVersionAppId is never empty, since GetBundleIdentifier returns at least the
				// prefix plus ".*", so the first read always fills the cache. Later changes to
				// activeAppType or the short ids are not picked up.
				if (string.IsNullOrEmpty (_fullVersionAppUrlScheme))                                                             {
					_fullVersionAppUrlScheme = fullVersionAppId;
				}

				return _fullVersionAppUrlScheme;
			}
		}

		public string GetFullVersionAppUrl () {
			return fullVersionAppUrlScheme;
		}

		public string GetAppsDevUri () {
			return "http://kids.example/";
		}

		[ShowInInspector]
		[InspectorOrder(3.31)]
		[InspectorMargin(8)]
		[InspectorDivider]
		public string shortBundleId {
			get {
				if (_shortBundleIds == null)
					_shortBundleIds = new Dictionary<MageAppType, string> ();
				
				return _shortBundleIds.SafeGet (_activeAppType, defaultProductName);
			}
			private set {
				if (_shortBundleIds == null)
					_shortBundleIds = new Dictionary<MageAppType, string> ();
				
				_shortBundleIds.SafeSet (_activeAppType, value);
			}
		}

		/// <summary>
		/// Full-version counterpart of shortBundleId, with the same Freemium rule as
		/// fullVersionAppId.
		/// </summary>
		public string fullVersionShortBundleId {
			get {
				if (_shortBundleIds == null)
					_shortBundleIds = new Dictionary<MageAppType, string> ();

				// Freemium reads its own entry; every other type reads Full's entry, and
				// defaultProductName is the fallback.
				return activeAppType == MageAppType.Freemium ? _shortBundleIds.SafeGet (_activeAppType, defaultProductName) : _shortBundleIds.SafeGet (MageAppType.Full, defaultProductName);
			}
		}

		/// <summary>
		/// Always reads Lite's entry, whatever the active type is.
		/// </summary>
		public string liteVersionShortBundleId {
			get {
				if (_shortBundleIds == null)
					_shortBundleIds = new Dictionary<MageAppType, string> ();

				return _shortBundleIds.SafeGet (MageAppType.Lite, defaultProductName);
			}
		}

		/// <summary>
		/// Returns true when the given id equals the stored short id of Lite, Full or Freemium,
		/// checked in that order.
		/// </summary>
		public bool IsCurrentAppProduct (string shortBundleId) {
			bool result = false;

			if (_shortBundleIds == null)
				_shortBundleIds = new Dictionary<MageAppType, string> ();

			// Each check uses defaultProductName as the fallback, so passing that default name can
			// match a type that has no stored entry.
			string check = _shortBundleIds.SafeGet (MageAppType.Lite, defaultProductName);
			if(check == shortBundleId) {
				return true;
			}

			check = _shortBundleIds.SafeGet (MageAppType.Full, defaultProductName);
			if(check == shortBundleId) {
				return true;
			}

			check = _shortBundleIds.SafeGet (MageAppType.Freemium, defaultProductName);
			if(check == shortBundleId) {
				return true;
			}

			return result;
		}
		/// <summary>Префикс Android/Windows приложения</summary>
		[ShowInInspector]
		[InspectorOrder(3.36)]
		public string prefixBundleId {
			get {
				return _prefixBundleId;
			}
			private set {
				_prefixBundleId = value;
			}
		}

		/// <summary>
		/// Throws if the prefix is null; the serialized field starts as defaultPrefixBundleId.
		/// </summary>
		public string GetLowerInvariantPrefixBundleId() {
			return _prefixBundleId.ToLowerInvariant ();
		}

		[InspectorOrder(3.4)]
		[InspectorTooltip("!C BundleIdentifier = prefixBundleId + shortBundleId")]
		[NotSerialized]
		[InspectorHeader("Application Bundle Identifier:")]
		[InspectorDivider]
		[InspectorMargin(12)]
		[InspectorIndent]
		[ShowInInspector]
		public string bundleIdentifier {
			// Joins the prefix and the active short id.
			get {
				// shortBundleId already falls back to defaultProductName, so the ".*" wildcard
				// below is reached only when the stored entry itself is empty.
				string retVal = shortBundleId;
				if (string.IsNullOrEmpty (retVal)) {
					retVal = prefixBundleId + ".*";
				} else {
					retVal = prefixBundleId + "." + retVal;
				}

				return retVal;
			}
		}

		/// <summary>
		/// Looks up any app type, not just the active one, and uses the raw prefix field.
		/// </summary>
		public string GetBundleIdentifier(MageAppType appType) {
			if (_shortBundleIds == null) {
				return _prefixBundleId + ".*";
			}


			// The fallback here is empty, so a missing or empty entry gives prefix + ".*". For
			// example, with no Full entry, GetBundleIdentifier(Full) gives prefix + ".*" while
			// bundleIdentifier for an active Full gives prefix + "." + defaultProductName.
			string retval = _shortBundleIds.SafeGet(appType, string.Empty);
			if (string.IsNullOrEmpty (retval)) {
				return _prefixBundleId + ".*";
			}

			return _prefixBundleId + "."+retval;
		}
		#endregion

		/// <summary>
		/// Constant true, so the Android fields that show only when isAndroid is true are always
		/// visible in the inspector.
		/// </summary>
		[NotSerialized]
		public bool isAndroid {
			get {
				return true;
			}
		}

		/// <summary>
		/// Constant false, so usePatchOBB, which shows only when isAndroidOBB is true, is always
		/// hidden in the inspector.
		/// </summary>
		[NotSerialized]
		public bool isAndroidOBB {
			get {
				return false;
			}
		}
		#endregion
	}

	[InspectorHeader("Параметры Application")]
	[InspectorCategory("Main")]
	[InspectorOrder(1)]
	[ShowInInspector]
	[InspectorMargin(16)]
	public AppInformation appInfo;
	#endregion

	#region singleton accessors
	/// <summary>
	/// Cached singleton; it stays null until instance loads or creates it.
	/// </summary>
	static AppSettings _instance;

	/// <summary>
	/// Asset name adjusted for the active platform by PrjSettings; instance uses it to find the
	/// asset under subPath in Resources.
	/// </summary>
	public static string assetFullName {
		get {
			return PrjSettings.GetAssetNameToActivePlatform (assetName);
		}
	}

	private static string assetNamePrefix {
		get {
			return PrjSettings.GetAssetNameToActivePlatform (string.Empty);
		}
	}

	/// <summary>Singleton for AppSettings
	/// </summary>
	[Obsolete ("use AppSettings.instance")]
	public static AppSettings Instance {
		get {
			return instance;
		}
	}

	/// <summary>
	/// Lazily loads the asset on first access.
	/// </summary>
	public static AppSettings instance {
		get {
			try {
				if (_instance == null) {
					// If this returns null without throwing, _instance stays null and the next
					// access tries again.
					_instance = MgUnityHelper.CreateFromResources<AppSettings> (subPath, assetFullName, ".asset");
				}
			} catch {
				// Any load exception gives a fresh instance built in memory, not read from the
				// asset, and it is cached, so later accesses do not retry the load.
				_instance = ScriptableObject.CreateInstance<AppSettings>();
			}
			return _instance;
		}
	}
	#endregion

	/// <summary>
	/// Filled on the first read of usingInputMT and kept afterwards.
	/// </summary>
	PrjSettings.PrjPlatformSettings _prjActivePlatformSettings;

	[InspectorDivider]
	[InspectorMargin(12)]
	[InspectorHeader("Multi Touch")]
	[InspectorTooltip("для поддержки проектов без мультитач")]
	[InspectorOrder(48)]
	[InspectorCategory("Main")]
 	[ShowInInspector]
	public bool usingInputMT{ get{ 
			// The platform settings are looked up once; switching the active platform later is not
			// seen until a new AppSettings object is made.
			if (_prjActivePlatformSettings==null)
			_prjActivePlatformSettings = PrjSettings.instance.settings.activePlatformSettings;
			return _prjActivePlatformSettings.usingInputMT; 
		}
	}

	[InspectorHeader("Active Runtime Platform")]
	[InspectorOrder(49)]
	[InspectorCategory("Main")]
	[InspectorCategory("DLC")]
	[ShowInInspector]
	[InspectorDivider]
	[InspectorMargin(12)]
	[InspectorCategory("ACS")]
	public RuntimePlatform activePlatform{ get{ 
			// Read from PrjSettings on every access with no caching, so it always reflects the
			// current active platform.
			return PrjSettings.instance.settings.activeRuntimePlatform; 
		}
	}
}
