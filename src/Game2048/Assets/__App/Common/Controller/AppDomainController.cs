using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps a per-app-key cache of whether the linked app is installed. The cache is refreshed at
/// startup, after a delay, and optionally on resume.
/// </summary>
public class AppDomainController : GlobalSingletonBehaviour<AppDomainController>
{
	Dictionary<string, AppSettings.AppDomainSettings> _appDomains;
	Dictionary<string, bool> _appLinkLocal;
	bool _refreshStatus;

	/// <summary>
	/// Unknown keys return false. With forceCheck the device is queried first and the cache is
	/// updated.
	/// </summary>
	public bool AppIsInstalled(string appKey, bool forceCheck = false)
	{
		if (forceCheck)
		{
			CheckAppLink(appKey);
		}
		if (_appLinkLocal.ContainsKey(appKey))
		{
			return _appLinkLocal[appKey];
		}
		return false;
	}

	public void RefreshAppLinks()
	{
		// Iterates over a copy of the keys, because CheckAppLink writes into _appLinkLocal while
		// the loop runs.
		foreach (var appKey in new List<string>(_appLinkLocal.Keys))
		{
			bool state = _appLinkLocal[appKey];

			CheckAppLink(appKey);

			//если состояние изменилось, то сообщить
			if (state != _appLinkLocal[appKey])
			{
				if (Messenger.eventTable.ContainsKey(AppState.EventTypes.adChangeStateAppLink))
				{
					Messenger.Broadcast(AppState.EventTypes.adChangeStateAppLink, appKey, _appLinkLocal[appKey]);
				}
			}
		}
	}

	/// <summary>
	/// Tries Freemium first, then Full (falling back to Lite when Full is not installed), then
	/// Lite. It opens the installed app or its store page and updates the cache as a side effect.
	/// Returns false for a null or empty key, an unknown key, or no links.
	/// </summary>
	public bool GoAppLink(string appKey)
	{
		if (string.IsNullOrEmpty(appKey))
		{
			return false;
		}
		if (!_appDomains.ContainsKey(appKey))
		{
			return false;
		}
		AppSettings.AppDomainSettings dSettings = _appDomains[appKey];
		var links = dSettings.appLinks;

		string appId, fullAppId, appLocalUri;

		//если freemium
		if (links.ContainsKey(MageAppType.Freemium))
		{
			appId = links[MageAppType.Freemium].appId;
			appLocalUri = MgCommonUtils.GetAppLocalUri(appId);
			if (SysUtilsProxy.AppIsInstalled(appLocalUri))
			{
				_appLinkLocal[appKey] = true;
				SysUtilsProxy.OpenApp(appLocalUri, true);
			}
			else
			{
				_appLinkLocal[appKey] = false;
				MgCommonUtils.GetAppInStore(appId);
			}
			return true;
		}

		//в ином случае, если есть full,
		if (links.ContainsKey(MageAppType.Full))
		{
			appId = links[MageAppType.Full].appId;
			appLocalUri = MgCommonUtils.GetAppLocalUri(appId);

			//пытаемся проверить установленно ли приложение
			//если есть то открываем
			if (SysUtilsProxy.AppIsInstalled(appLocalUri))
			{
				_appLinkLocal[appKey] = true;
				SysUtilsProxy.OpenApp(appLocalUri, true);
			}
			else
			{
				//если установленного full не обнаружено и есть lite
				if (links.ContainsKey(MageAppType.Lite))
				{
					// Kept so that a Full app type can send the user to the Full store page even
					// when a Lite link exists.
					fullAppId = appId;
					appId = links[MageAppType.Lite].appId;
					appLocalUri = MgCommonUtils.GetAppLocalUri(appId);
					if (SysUtilsProxy.AppIsInstalled(appLocalUri))
					{
						_appLinkLocal[appKey] = true;
						SysUtilsProxy.OpenApp(appLocalUri, true);
					}
					else
					{
						_appLinkLocal[appKey] = false;
						//для Full брэнда открываем в магазине ссылку на full
						if (AppSettings.instance.appInfo.activeAppType == MageAppType.Full)
						{
							MgCommonUtils.GetAppInStore(fullAppId);
						}
						else
						{
							MgCommonUtils.GetAppInStore(appId);
						}
					}
				}
				else
				{
					//есть только full и его нет на устройстве
					_appLinkLocal[appKey] = false;
					MgCommonUtils.GetAppInStore(appId);
				}
			}
			return true;
		}

		//иначе если есть только lite, то открыть его или его страницу в store
		if (links.ContainsKey(MageAppType.Lite))
		{
			appId = links[MageAppType.Lite].appId;
			appLocalUri = MgCommonUtils.GetAppLocalUri(appId);
			if (SysUtilsProxy.AppIsInstalled(appLocalUri))
			{
				_appLinkLocal[appKey] = true;
				SysUtilsProxy.OpenApp(appLocalUri, true);
			}
			else
			{
				_appLinkLocal[appKey] = false;
				MgCommonUtils.GetAppInStore(appId);
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Uses the same lookup order as GoAppLink but only records the installed state without opening
	/// anything.
	/// </summary>
	bool CheckAppLink(string appKey)
	{
		if (string.IsNullOrEmpty(appKey))
		{
			return false;
		}
		if (!_appDomains.ContainsKey(appKey))
		{
			return false;
		}
		AppSettings.AppDomainSettings dSettings = _appDomains[appKey];

		var links = dSettings.appLinks;
		var appId = string.Empty;
		string appLocalUri;

		//если freemium
		if (links.ContainsKey(MageAppType.Freemium))
		{
			appId = links[MageAppType.Freemium].appId;
			appLocalUri = MgCommonUtils.GetAppLocalUri(appId);
			_appLinkLocal[appKey] = SysUtilsProxy.AppIsInstalled(appLocalUri);
			return true;
		}

		//в ином случае, если есть full,
		if (links.ContainsKey(MageAppType.Full))
		{
			appId = links[MageAppType.Full].appId;
			appLocalUri = MgCommonUtils.GetAppLocalUri(appId);

			//пытаемся проверить установленно ли приложение
			if (SysUtilsProxy.AppIsInstalled(appLocalUri))
			{
				_appLinkLocal[appKey] = true;
			}
			else
			{
				//если установленного full не обнаружено и есть lite
				if (links.ContainsKey(MageAppType.Lite))
				{
					appId = links[MageAppType.Lite].appId;
					appLocalUri = MgCommonUtils.GetAppLocalUri(appId);
					_appLinkLocal[appKey] = SysUtilsProxy.AppIsInstalled(appLocalUri);
				}
				else
				{
					//есть только full и его нет на устройстве
					_appLinkLocal[appKey] = false;
				}
			}
			return true;
		}

		//иначе если есть только lite, то проверить его
		if (links.ContainsKey(MageAppType.Lite))
		{
			appId = links[MageAppType.Lite].appId;
			appLocalUri = MgCommonUtils.GetAppLocalUri(appId);
			_appLinkLocal[appKey] = SysUtilsProxy.AppIsInstalled(appLocalUri);
		}
		return false;
	}

	#region Unity engine callback

	protected override void DoAwake()
	{
		base.DoAwake();

		_appDomains = AppSettings.instance.appDomain;
		_appLinkLocal = new Dictionary<string, bool>();
		_refreshStatus = AppSettings.instance.refreshAppLinksInResume;

		// Every configured key gets an entry, starting at false. RefreshAppLinks only walks keys
		// that already exist in _appLinkLocal.
		foreach (var appKey in _appDomains.Keys)
		{
			_appLinkLocal.Add(appKey, false);
			CheckAppLink(appKey);
		}
	}

	private void Start()
	{
		// A second check 7 seconds after start broadcasts any state that changed since DoAwake.
		StartCoroutine(MgCoroutineHelper.WaitThenCallback(7, () => { RefreshAppLinks(); }));
	}

	private void OnApplicationPause(bool pauseStatus)
	{
		// Runs only on resume (pauseStatus false) and only when refreshAppLinksInResume is
		// enabled.
		if (pauseStatus || !_refreshStatus)
		{
			return;
		}
		//при возврате в приложение обновить состояние ссылок с задержкой
		StartCoroutine(MgCoroutineHelper.WaitThenCallback(3, () => { RefreshAppLinks(); }));
	}

	#endregion

}
