/*
 * A catalog item with three states: loaded, previewed in the catalog, and started. Awake splits
 * the child ScenarioPlayers into a passive one (name without "_ACT") and an active one ("_ACT"),
 * hides both, shrinks the item and makes sure there is a "sandBox" child. After the first frame
 * the item listens for "MiniOnActiveItem", which clones the active scenario into sandBox once, and
 * "MiniOnStartGame", which hands the passive scenario to MiniGameRunner. Both handlers ignore
 * broadcasts whose sender is another item.
 */
using UnityEngine;
using System.Collections.Generic;
using Mage.Effects;

#pragma warning disable 168

// Контроллер мини-игры
// 3 основных состояния: загружена, превью, играется (показывается детадь или сценарий)
public class MiniItemController : MonoBehaviour
{
    // в превью смещение детали на необходимое для центровки в каталоге
	public Vector3 offsetPreview;

	/// <summary>
	/// The item that is searched for scenarios on start, whose controller is removed, and which the
	/// runner activates after the fade-in.
	/// </summary>
	public GameObject source;

	public int packIndex;
	
    // акитвный сценаий в детали-превью 
	ScenarioPlayer _activeScenario;
	
	/// <summary>
	/// In Awake, x and y are set outright, while z is multiplied; for example, a z of 2 becomes
	/// 0.2.
	/// </summary>
	public float scaleToGallery = 0.33f;
	public float scaleZToGallery = 0.1f;

    // Контейнер для отображения в просмотреее в каталоге (sand_box)
	GameObject _sandBox; 

	// срабатывает при старте превью детали в каталоге - создает копию действующего сценария позволяя
	// анимировать первоначальный сценарий сцены в просмотре каталога
	public void OnActiveItem(GameObject sender)
	{
		if (sender != gameObject || _activeScenario == null)
		{
			return;
		}

		// Only the first activation clones the scenario; later previews reuse the clone already in
		// sandBox.
		if (_sandBox.transform.childCount < 1) {
			var targetActive = (GameObject)Instantiate(_activeScenario.gameObject);
			if (targetActive) {
				targetActive.transform.parent = _sandBox.transform;
				targetActive.SetActive(true);
			}
		}
	}

	// событие при нажатии на деталь в каталоге, отобразить деталь как на крупном плане
	public void OnStartGame (GameObject sender)
	{
		if (sender != gameObject) {
			return;
		}

		// Set below and cleared by MiniGameRunner after the fade-in, so only one item can start at
		// a time.
		if (MiniGalleryController.isRunningItem) {
			return;
		}

		var gui = GameObject.Find ("GUI");
		if(gui == null) { 
			return;
		}

		if (_activeScenario == null) {
			return;
		}

		// This creates the same clone as OnActiveItem, in case the item is started without ever
		// being previewed.
		if (_sandBox.transform.childCount <= 0) {
			var objectActive = (GameObject)Instantiate (_activeScenario.gameObject);
			if (objectActive) {
				objectActive.transform.parent = _sandBox.transform;
				objectActive.SetActive(true);
			}
		}

		List<ScenarioPlayer> scripts = new List<ScenarioPlayer> (this.source.GetComponentsInChildren<ScenarioPlayer> (true));
		// The passive scenario is the one activated for play; the "_ACT" one only animates the
		// preview.
		ScenarioPlayer script = scripts.Find (x => !x.gameObject.name.Contains ("_ACT"));
		if (script == null) {
			return;
		}

		GameObject item = script.gameObject;
		GameObject tappedObject = source;

		MiniGalleryController.isRunningItem = true;

		MiniItemController mic = source.GetComponent<MiniItemController>();
		mic.enabled = false;
		// Destroying the controller runs its OnDestroy, which removes its Messenger listeners.
		DestroyObject(mic);

		// время фейда, разделяем анимацию фейда закрытия каталога и открытия деталированного отображения детали
		float fadingTime = 3; 

		// The runner waits this same 3 s, plus 0.1 s, before removing the catalog, so the teardown
		// happens behind the fade.
		MgScreenFaderController.Run(MageAppFadingMode.OutContinued, fadingTime);
		// An object tagged GameController with a MiniGameRunner must exist in the scene.
		MiniGameRunner mgr = GameObject.FindGameObjectWithTag("GameController").GetComponent<MiniGameRunner>();
		mgr.Run(tappedObject, item, fadingTime, 0.25f);
	}
	
	void Awake ()
	{
		var scripts = new List<ScenarioPlayer>(gameObject.GetComponentsInChildren<ScenarioPlayer>(true));
		ScenarioPlayer passivScenario = scripts.Find(x => !x.gameObject.name.Contains("_ACT"));
		_activeScenario = scripts.Find(x => x.gameObject.name.Contains("_ACT"));

		transform.localScale = new Vector3(scaleToGallery, scaleToGallery, scaleZToGallery*transform.localScale.z);

		if (passivScenario) {
			passivScenario.gameObject.SetActive(false);
		}
		if (_activeScenario) {
			_activeScenario.gameObject.SetActive(false);
		}
		
		GameObject targetPreview = null;
		// Stops at the first child without a ScenarioPlayer. If every child has one, the last
		// child is used. At least one child is needed for the line after the loop.
		for (int i = 0; i < gameObject.transform.childCount; i++) {
			targetPreview = gameObject.transform.GetChild (i).gameObject;
			ScenarioPlayer sp = targetPreview.GetComponent<ScenarioPlayer>();
			if (sp == null) {
				break;
			}
		}

		targetPreview.transform.localPosition = Vector3.zero + offsetPreview;

		_sandBox = gameObject.FindChild ("sandBox");
		if (_sandBox == null) {
			_sandBox = new GameObject ("sandBox");
			_sandBox.transform.parent = gameObject.transform;
		}
	}

	void Start() {	
		// The listeners are added only after the first frame ends, so broadcasts during that frame
		// do not reach this item.
		StartCoroutine(MgCoroutineHelper.WaitEndOfFrameThenCallback(() => 
		{
			Messenger.AddListener<GameObject>("MiniOnActiveItem", OnActiveItem);
			Messenger.AddListener<GameObject>("MiniOnStartGame", OnStartGame);
		}));
	}

	void OnDestroy ()
	{
		if (Messenger.eventTable.ContainsKey("MiniOnActiveItem")) {
			Messenger.RemoveListener<GameObject> ("MiniOnActiveItem", OnActiveItem);
		}
		
		if (Messenger.eventTable.ContainsKey("MiniOnStartGame")) {
			Messenger.RemoveListener<GameObject> ("MiniOnStartGame", OnStartGame);
		}
	}
}
