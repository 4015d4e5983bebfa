using System;
using UnityEngine;

/// <summary>Parental gate: an adult's question before a gated action</summary>
public interface IParentalGateService {
	/// <summary>Opens the gate: success(gate) on the right answer, reject(gate) otherwise</summary>
	void CreateUIView(Action<MonoBehaviour> success, Action<MonoBehaviour> reject = null);
}
