using System;
using UnityEngine;

/// <summary>
/// reject is optional. A caller that passes none is told only of success.
/// </summary>
public interface IParentalGateService {

	// asks an adult's question: success(gate) on a right answer, reject(gate) on a wrong one or a close;
	// ignored while the gate is open
	void CreateUIView(Action<MonoBehaviour> success, Action<MonoBehaviour> reject = null);
}
