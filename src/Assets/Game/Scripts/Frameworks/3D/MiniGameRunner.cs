/*
 * Run chains delayed callbacks to hand off from the catalog to a mini game. After the fade-out
 * time plus 0.1 s it removes the catalog banner, the main camera's "Audio:" sources, gallery and
 * main UI view, then starts the fade-in. After the fade-in time plus 0.05 s it clears the
 * gallery's running flag and activates the passed object, scenario, draw GUI and choose-mode
 * panel.
 */
using UnityEngine;
using System;
using Beldero.Utils;
using Mage.Effects;

// Стартер игры при выборе товара из каталога
// Создает анимацию выхода каталога, создает анимацию входа миниигры, 
// включает добавление детали в сцену
public class MiniGameRunner : MonoBehaviour
{
	public void Run(GameObject activeObject, GameObject activeScenario, float fadingOutTime, float fadingInTime)
	{
		// The GUI children are looked up now, before any delay, and the callbacks use these
		// captured references.
		GameObject gui = GameObject.Find("GUI");
		GameObject animDrawGUI = gui.FindChild("AnimDrawGUI_New");
		GameObject choiseMode = gui.FindChild("ChooseScriptMini");
		
		StartCoroutine(MgCoroutineHelper.WaitThenCallback(fadingOutTime + 0.1f, () =>
		{
			GameObject.Destroy(gui.FindChild("CPAppBanner"));
			
			GameObject goMainCamera = Camera.main.gameObject;

			AudioSource[] goAudioSources = goMainCamera.GetComponentsInChildren<AudioSource>();
			foreach (AudioSource goAudioSource in goAudioSources)
			{
				if (goAudioSource && goAudioSource.name.StartsWith("Audio:"))
				{
					GameObject.Destroy(goAudioSource.gameObject);
				}
			}
			
			GameObject.Destroy(goMainCamera.FindChild("gallery"));
			GameObject.Destroy(goMainCamera.FindChild("mainUIView"));
			
			// This 3 s timer starts together with the fade-in, so the settings panel may appear
			// before or after the objects below, depending on fadingInTime.
			StartCoroutine(
				MgCoroutineHelper.WaitThenCallback(3, () =>
				{
					GameObject cAS = gui.FindChild("ContourAnalyzisSettings");
					cAS.SetActive(true);
				}));
			
			MgScreenFaderController.Run(MageAppFadingMode.In, fadingInTime);
			
			StartCoroutine(
				MgCoroutineHelper.WaitThenCallback(fadingInTime + 0.05f, () =>
                {
					// MiniItemController.OnStartGame refuses new taps while this flag is true, so
					// clearing it only here blocks a second start until the whole transition is
					// done.
					MiniGalleryController.isRunningItem = false;
					
					animDrawGUI.SetActive(true);
					activeObject.SetActive(true);
					activeScenario.SetActive(true);
					choiseMode.SetActive(true);
				}));
		}));
	}
}
