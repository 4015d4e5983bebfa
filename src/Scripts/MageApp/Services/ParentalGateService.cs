using System;
using UnityEngine;
using Mage.Effects;

/// <summary>
/// Parental gate service (start-up form): while a gate is open it holds ParentalGateView
/// and waits for the gate's answer (pgSuccess / pgReject).
/// </summary>
public class ParentalGateService : IParentalGateService {

	BackScreenParams _backScreen;
	Action<MonoBehaviour> _success;
	Action<MonoBehaviour> _reject;

	public ParentalGateService()
	{
		_backScreen = AppSettings.instance.Effect.parentalGateBackScreen;
	}

	public void CreateUIView(Action<MonoBehaviour> success, Action<MonoBehaviour> reject = null)
	{
		AppState appState = AppState.instance;
		if (appState.IsShowParentalGate) {
			return;
		}
		_success = success;
		_reject = reject;
		appState.UIViewMode |= MageAppUIViewMode.ParentalGateView;
		Messenger.AddListener (AppState.EventTypes.pgSuccess, OnSuccess);
		Messenger.AddListener (AppState.EventTypes.pgReject, OnReject);
	}

	void Close(Action<MonoBehaviour> callback)
	{
		Messenger.RemoveListener (AppState.EventTypes.pgSuccess, OnSuccess);
		Messenger.RemoveListener (AppState.EventTypes.pgReject, OnReject);
		AppState.instance.UIViewMode &= ~MageAppUIViewMode.ParentalGateView;
		_success = _reject = null;
		if (callback != null) {
			callback (null);
		}
	}

	void OnSuccess()
	{
		Close (_success);
	}

	void OnReject()
	{
		Close (_reject);
	}
}
