/// <summary>Cross-promotion state (start-up form): the settings and whether the stamps are shown</summary>
public class CPStateController : GlobalSingletonBehaviour<CPStateController> {

	AppSettings.CPSettings _cpSettings;
	bool _showStamp = true;

	public bool isShowStamp {
		get { return _showStamp; }
	}

	void OnStampAction(CPStampAction action, bool value)
	{
		if (action == CPStampAction.Show) {
			_showStamp = value;
		}
	}

	protected override void DoAwake()
	{
		base.DoAwake ();

		_cpSettings = AppSettings.instance.CP;
		if (!_cpSettings.disable) {
			Messenger.AddListener<CPStampAction, bool> (AppState.EventTypes.cpStampAction, OnStampAction);
		}
	}

	protected override void DoDestroy()
	{
		if (Messenger.eventTable.ContainsKey (AppState.EventTypes.cpStampAction)) {
			Messenger.RemoveListener<CPStampAction, bool> (AppState.EventTypes.cpStampAction, OnStampAction);
		}
		base.DoDestroy ();
	}
}
