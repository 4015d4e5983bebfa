/*
 * Holds the project settings as a ScriptableObject. It is loaded lazily from the resource
 * Settings/PrjSettings.asset, and a blank in-memory instance is used if loading throws. Its
 * container stores a brand and a dictionary of PrjPlatformSettings keyed by RuntimePlatform.
 * activePlatformSettings returns the entry for the platform that MgUnityHelper reports, first
 * seeding a missing entry with a shallow copy of the default template.
 * GetAssetNameToActivePlatform reads that entry to suffix asset names.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using FullInspector;

public class PrjSettings : ScriptableObject
{
	/// <summary>
	/// Combined with the ".asset" extension passed in the getter, these name the resource looked up
	/// under the Settings folder.
	/// </summary>
	const string assetName = "PrjSettings";
	const string subPath = "Settings/";

	/// <summary>
	/// Cached singleton; it stays null until the first read of instance.
	/// </summary>
	static PrjSettings _instance;

	[InspectorOrder(2),
		Header("Параметры настройки проетка")]
	public PrjSettingsContainer settings;

	public static PrjSettings instance{
		get{
			// If loading throws, a new instance created in memory is cached, so later reads return
			// it instead of retrying the load; if the loader returns null without throwing, the
			// next read tries again.
			try{
				if (_instance == null){
					_instance = MgUnityHelper.CreateFromResources<PrjSettings>(PrjSettings.subPath, PrjSettings.assetName, ".asset");
				}
			}catch{
				_instance = ScriptableObject.CreateInstance<PrjSettings>();
			}
			return _instance;
		}
	}

	#region static members

	/// <summary>
	/// Для текущей платформы добавить к имени файла постфикс имени отформатированный как _[Platform]_[AppStore]
	/// </summary>
	public static string GetAssetNameToActivePlatform(string assetName){
		var pSettings = instance.settings;
		// The parameter hides the class constant of the same name, so the caller's value is used.
		// For example, "Music" running on Android with app store Default gives
		// "Music_Android_Default".
		return assetName + "_" + pSettings.activeRuntimePlatformStr + "_" + pSettings.activePlatformSettings.appStore;
	}
	#endregion

	[Serializable]
	public class PrjSettingsContainer : BaseObject{
		/// <summary>
		/// Per-platform entries; the activePlatformSettings accessors create this dictionary when
		/// it is null.
		/// </summary>
		[InspectorOrder(2), InspectorHidePrimary, SerializeField]
		Dictionary<RuntimePlatform, PrjPlatformSettings> _platformSettings;
		[ShowInInspector]
		[InspectorOrder(1.1f)]
		public MageAppBrand brand{
			get { return _brand; }
			set {
				_brand = value;
			}
		}
		[InspectorHidePrimary, InspectorOrder(1), SerializeField]
		MageAppBrand _brand = MageAppBrand.MAGE;
		[ShowInInspector]
		[InspectorOrder(1.2f), NotSerialized]
		public RuntimePlatform activeRuntimePlatform{
			// Computed on every read and not serialized, so it follows whatever platform
			// MgUnityHelper reports at that moment.
			get {
				return MgUnityHelper.GetRuntimePlatform();
			}
		}

		[NotSerialized] public string activeRuntimePlatformStr{
			// Enum.GetName yields the member name, e.g. Android, and null for a value that has no
			// named member.
			get{ return Enum.GetName(typeof(RuntimePlatform), activeRuntimePlatform); }
		}

		/// <summary>
		/// Template copied into the dictionary the first time a platform is seen; editing it later
		/// does not change entries already added.
		/// </summary>
		[InspectorOrder(2.2f), InspectorMargin(16), InspectorHidePrimary, SerializeField]
		PrjPlatformSettings _defaultSettings = new PrjPlatformSettings();

		[ShowInInspector, InspectorDivider, InspectorOrder(2.1f), InspectorHeader("Platform dependency settings"), InspectorMargin(16)]
		public PrjPlatformSettings activePlatformSettings{
			get {
				// This getter has side effects: reading it can create the dictionary and add an
				// entry for the current platform.
				var key = activeRuntimePlatform;
				if (_platformSettings == null){
					_platformSettings = new Dictionary<RuntimePlatform, PrjPlatformSettings>{
						{ key, _defaultSettings.ShallowCopy() }
					};
				}
				// Covers a dictionary that exists but lacks this platform, e.g. one holding only
				// IPhonePlayer when read while running as Android.
				if (!_platformSettings.ContainsKey(key)){
					_platformSettings.Add(key, _defaultSettings.ShallowCopy());
				}
				return _platformSettings[key];
			}
			// The private setter also builds the dictionary if needed, then hands the value to
			// SafeSet under the current platform key.
			private set {
				var key = activeRuntimePlatform;
				if (this._platformSettings == null){
					_platformSettings = new Dictionary<RuntimePlatform, PrjPlatformSettings>{
						{ key, _defaultSettings.ShallowCopy() }
					};
				}
				_platformSettings.SafeSet(key, value);
			}
		}
	}

	/// <summary>
	/// Flag set for one platform; each public property passes straight through to its serialized
	/// private field, and the attributes only shape how the inspector orders, labels and explains
	/// them.
	/// </summary>
	[Serializable]
	public class PrjPlatformSettings : BaseObject
	{
		[InspectorOrder(1), InspectorHidePrimary, SerializeField]
		MageAppStore _appStore = MageAppStore.Default;
		[InspectorOrder(1.1f), ShowInInspector]
		public MageAppStore appStore{
			get { return _appStore; }
			set { _appStore = value; }
		}

		/// <summary>
		/// MemberwiseClone copies the bool fields by value, so toggling a flag on a copy leaves the
		/// template unchanged.
		/// </summary>
		public PrjPlatformSettings ShallowCopy(){
			return (PrjPlatformSettings)MemberwiseClone();
		}

		[InspectorOrder(2), InspectorHidePrimary, SerializeField]
		bool _usingUnityAnalytics;
		[ShowInInspector,
			InspectorOrder(2.1f),
			InspectorHeader("Unity packages"),
			InspectorTooltip("MAGE_ANALYTICS - Включение/Отключение Unity Analytics"),
			InspectorMargin(4)]
		public bool usingUnityAnalytics{
			get { return _usingUnityAnalytics; }
			set {
				_usingUnityAnalytics = value;
			}
		}

		/// <summary>
		/// InputMT, PlayMaker, Uni2d and Push default to true; the other package flags default to
		/// false.
		/// </summary>
		[InspectorOrder(3), SerializeField, InspectorHidePrimary]
		bool _usingInputMT = true;
		[ShowInInspector,
			InspectorOrder(3.1f),
			InspectorHeader("Mage packages"),
			InspectorTooltip("MAGE_MT - InputMT для поддержки мультитач в проектах без мультитач"),
			InspectorMargin(8)]
		public bool usingInputMT{
			get { return _usingInputMT; }
			set {
				_usingInputMT = value;
			}
		}
		[SerializeField, InspectorOrder(4), InspectorHidePrimary]
		bool _usingIAP;
		[ShowInInspector,
			InspectorOrder(4.1f),
			InspectorName("using IAP"),
			InspectorHeader("3rd party packages"),
			InspectorMargin(8)]
		public bool usingIAP{
			get { return _usingIAP; }
			set {
				_usingIAP = value;
			}
		}
		[SerializeField, InspectorOrder(5), InspectorHidePrimary]
		bool _usingPlayMaker = true;
		[ShowInInspector,
			InspectorOrder(5.1f)]
		public bool usingPlayMaker{
			get { return _usingPlayMaker; }
			set {
				_usingPlayMaker = value;
			}
		}
		[SerializeField, InspectorOrder(6), InspectorHidePrimary]
		bool _usingUni2d = true;
		[ShowInInspector,
			InspectorOrder(6.1f)]
		public bool usingUni2d{
			get { return _usingUni2d; }
			set {
				_usingUni2d = value;
			}
		}
		[SerializeField, InspectorOrder(7), InspectorHidePrimary]
		bool _usingPush = true;
		[ShowInInspector,
			InspectorOrder(7.1f)]
		public bool usingPush{
			get { return _usingPush; }
			set {
				_usingPush = value;
			}
		}
		[SerializeField, InspectorOrder(7.5f), InspectorHidePrimary]
		bool _usingGalleryScreenshot;
		[ShowInInspector,
			InspectorOrder(7.51f)]
		public bool usingGalleryScreenshot{
			get { return _usingGalleryScreenshot; }
			set {
				_usingGalleryScreenshot = value;
			}
		}
		[SerializeField, InspectorOrder(8), InspectorHidePrimary]
		bool _usingOBB;
		[ShowInInspector,
			InspectorOrder(8.1f),
			InspectorName("using OBB")]
		public bool usingOBB{
			get { return _usingOBB; }
			set {
				_usingOBB = value;
			}
		}
		/// <summary>
		/// The debug flags from here down all default to false and appear under the Debug settings
		/// header.
		/// </summary>
		[SerializeField, InspectorOrder(20), InspectorHidePrimary]
		bool _fileLog;
		[ShowInInspector,
			InspectorOrder(20.1f),
			InspectorHeader("Debug settings"),
			InspectorTooltip("MAGE_FILE_LOG - запись сообщений unity console в файл Application.persistentDataPath/AppLogs.txt"),
			InspectorMargin(8)]
		public bool fileLog{
			get { return _fileLog; }
			set {
				_fileLog = value;
			}
		}
		[SerializeField, InspectorOrder(21), InspectorHidePrimary]
		bool _mageDebug;
		[ShowInInspector,
			InspectorOrder(21.1f),
			InspectorTooltip("MAGE_DEBUG - расширенный вывод сообщений в консоль")]
		public bool mageDebug{
			get { return _mageDebug; }
			set {
				_mageDebug = value;
			}
		}
		[SerializeField, InspectorOrder(22), InspectorHidePrimary]
		bool _IAPDebug;
		[ShowInInspector,
			InspectorOrder(22.1f),
			InspectorName("IAP Debug"),
			InspectorTooltip("MAGE_IAP_DEBUG - тестовый режим для проверки IAP")]
		public bool IAPDebug{
			get { return _IAPDebug; }
			set {
				_IAPDebug = value;
			}
		}
		[SerializeField, InspectorOrder(22), InspectorHidePrimary]
		bool _DLCDebug;
		[ShowInInspector,
			InspectorOrder(22.1f),
			InspectorName("DLC Debug"),
			InspectorTooltip("MAGE_DLC_DEBUG - тестовый режим для проверки DLC")]
		public bool DLCDebug{
			get { return _DLCDebug; }
			set {
				_DLCDebug = value;
			}
		}

		[SerializeField, InspectorOrder(23), InspectorHidePrimary]
		bool _pushDebug;
		[ShowInInspector,
			InspectorOrder(23.1f),
			InspectorTooltip("MAGE_PUSH_DEBUG - тестовый режим для проверки push notification")]
		public bool pushDebug{
			get { return _pushDebug; }
			set {
				_pushDebug = value;
			}
		}
	}
}
