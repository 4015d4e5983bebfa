/*
 * Activates only the object matching the UI language, on Awake from AppState's current language
 * and again on each langUI message; all three are hidden first, so an unmatched language leaves
 * none active.
 */
using UnityEngine;

public class Select_Lang_GObj : MonoBehaviour
{
	public GameObject ruGO;
	public GameObject enGO;
	public GameObject chGO;

	private void Awake()
	{
		OnChangeLangUI(GlobalSingletonBehaviour<AppState>.instance.CurrentLang);

		Messenger.AddListener<MageAppUILang>(AppState.EventTypes.langUI, OnChangeLangUI);
	}

	private void OnChangeLangUI(MageAppUILang lang)
	{
		bool isRu = lang == MageAppUILang.ru;
		bool isEn = lang == MageAppUILang.en;
		bool isCh = lang == MageAppUILang.cn;


		ruGO.SetActive(false);
		enGO.SetActive(false);
		chGO.SetActive(false);
		
		if (isRu)
			ruGO.SetActive(true);
		if (isEn)
			enGO.SetActive(true);
		if (isCh)
			chGO.SetActive(true);
		
	}

	private void OnDestroy()
	{
		// Removes the listener only while the event table still holds langUI.
		if (Messenger.eventTable.ContainsKey(AppState.EventTypes.langUI))
			Messenger.RemoveListener<MageAppUILang>(AppState.EventTypes.langUI, OnChangeLangUI);
	}

}
