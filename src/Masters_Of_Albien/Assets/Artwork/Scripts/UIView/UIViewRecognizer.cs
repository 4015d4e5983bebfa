/*
 * On an Escape key release, closes the first open popup it finds by "(Clone)" name, in a fixed
 * order, by invoking DoTouch on its close button. With no popup it calls CloseView when UIViewMode
 * is not MageApp and no button touch is in progress, or, in MageApp mode with "01_button:home"
 * missing or inactive, calls exitGame on the current Android activity. It also listens for
 * closeUIView and clears ExitViewMode from the shared AppState.
 */
using UnityEngine;

/**
	Класс для работы с кнопкой Exit. 
	Сам подбирает окна, в которых работает и закрывает их по нажатию.
	Вешается на панельку с GUI с окнами. Каждое окно, которое придется ниже, должно закрывать его.
 */


public class UIViewRecognizer: MonoBehaviour {

	// указываем это поле в инспекторе или задаем в наследнике:
	public GameObject exitView;
	public MageAppUIViewMode ExitViewMode;
	

	private AppState _appState;
	private bool _destroyingView = false;
	private GameObject _obj;
	private OpenUIView _exitView;
	private float _timeClose;
	public string cpUIViewName = "CPUIViewControl";
	public string pgUIViewName = "parentalGateUIView_L(Clone)";
	void CloseView() 
	{
		Debug.Log("走到了CloseView");
	}
	void OnBreakCloseUIView(MageAppUIViewMode mode)
	{
	}
	
	void Awake()
	{
		Debug.Log("出现Awake");
		Messenger.AddListener<MageAppUIViewMode>(AppState.EventTypes.closeUIView, OnCloseUIView);
	}

	// Use this for initialization
	void Start () 
	{
		_appState = GlobalSingletonBehaviour<AppState>.Instance;
	
		_exitView = GetComponent<OpenUIView>();
		
	}

	// Update is called once per frame
	void Update () 
	{
		if (_destroyingView){
			
		}
		else if (Input.GetKeyUp (KeyCode.Escape))
		{
			Debug.Log("点击了退出按钮");
	
			// Popups are looked up again by name on each use; the close component is searched in
			// the children of the found child, except for exitView, where it must sit on "Close"
			// itself.
			if (GameObject.Find ("AboutMelrovik(Clone)") != null)
			{
				Debug.Log("走到了AboutMelrovik(Clone)!= null");
				Debug.Log("走到了AboutMelrovik FindChild btn_close 1111:" + GameObject.Find("AboutMelrovik(Clone)").FindChild("btn_close"));
				GameObject.Find("AboutMelrovik(Clone)").FindChild("btn_close").GetComponentInChildren<CloseAboutUIView>().Invoke("DoTouch", 0f);
				Debug.Log("走到了AboutMelrovik FindChild btn_close 2222:" + GameObject.Find("AboutMelrovik(Clone)").FindChild("btn_close"));
				
			}
			else if (GameObject.Find ("infoUIViewLite(Clone)") != null) 
			{

				Debug.Log("走到了GameObject.Find infoUIViewLite(Clone) != null");
				GameObject.Find("infoUIViewLite(Clone)").FindChild("Close").GetComponentInChildren<CloseUIView>().Invoke("DoTouch", 0f);
										
			}
			else if (GameObject.Find ("infoUIView(Clone)") != null) 
			{
				
				Debug.Log("走到了GameObject.FindinfoUIView(Clone) != null");
				GameObject.Find("infoUIView(Clone)").FindChild("Close").GetComponentInChildren<CloseUIView>().Invoke("DoTouch", 0f);
				
			}
			else if (GameObject.Find (exitView.name+ "(Clone)") != null) 
			{
				
				Debug.Log("走到了GameObject.Find(exitView.name Clone != null");
				GameObject.Find(exitView.name+ "(Clone)").FindChild("Close").GetComponent<CloseUIView>().Invoke("DoTouch", 0f);
				
			}	
			else if (_appState.UIViewMode != MageAppUIViewMode.MageApp)
			{
				
				if (ButtonWidget.countTouchInProcess <= 0) {
					
					Debug.Log("走到了ButtonWidget.countTouchInProcess <= 0");
					CloseView();
				}
			}
			else 
			{ 
				//判断是否出现自定义定义退出界面
				if (GameObject.Find ("01_button:home") == null || !GameObject.Find ("01_button:home").activeInHierarchy) 
				{
					Debug.Log("出现自带退出界面");
			
					// Calls the Java method exitGame on the activity that UnityPlayer exposes as
					// currentActivity.
					AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
					AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
					jo.Call("exitGame");
				}
			}
		}
	}	

	void OnCloseUIView(MageAppUIViewMode mode)
	{	
		if(mode == ExitViewMode) 
		{
			// Clears only the ExitViewMode bits; if UIViewMode holds ExitViewMode together with
			// another mode, the other stays set.
			_appState.UIViewMode &= ~ExitViewMode;
		}
	}

	/// <summary>
	/// Drops the listener only if the messenger still has the closeUIView key, then releases cached
	/// references.
	/// </summary>
	void OnDestroy()
	{
		if (Messenger.eventTable.ContainsKey(AppState.EventTypes.closeUIView))
			Messenger.RemoveListener<MageAppUIViewMode>(AppState.EventTypes.closeUIView, OnCloseUIView);
		_appState = null;
		_exitView = null;
		_obj = null;
	}
}
