using System;
using System.Collections.Generic;
using UnityEngine;
using Mage.Effects;

/// <summary>
/// View of the parental gate (prefab UI/parentalGateUIView_L): an adult's question, answer buttons
/// (ParentalGateButton) and a close button, over the back screen.
/// </summary>
public class ParentalGateUIView : MonoBehaviour {

	// darkened plane behind the view (AppSettings.Effect.parentalGateBackScreen);
	// its collider keeps taps off the buttons behind the gate
	public GameObject backScreen;

	[NonSerialized]
	public int rightAnswer;

	private ParentalGateService _service;
	private bool _answered;

	// poses a new question: a x b, one button gets the product, the others near misses
	public void Pose(ParentalGateService service, BackScreenParams backScreenParams)
	{
		_service = service;
		_answered = false;

		// the darkened plane planeZ behind the view's buttons
		Vector3 pos = backScreen.transform.localPosition;
		pos.z = backScreenParams.planeZ;
		backScreen.transform.localPosition = pos;
		Material back = backScreen.GetComponent<Renderer> ().material;
		Color c = back.color;
		c.a = backScreenParams.endAlpha;
		back.color = c;

		int a = UnityEngine.Random.Range (3, 10);
		int b = UnityEngine.Random.Range (3, 10);
		rightAnswer = a * b;
		string question = a + " x " + b + " = ?";

		List<ParentalGateButton> answers = new List<ParentalGateButton> ();
		foreach (ParentalGateButton btn in GetComponentsInChildren<ParentalGateButton> (true)) {
			if (!btn.closeButton) {
				answers.Add (btn);
			}
		}

		int[] wrong = { rightAnswer + a, rightAnswer - b, rightAnswer + a + b, rightAnswer - a - b };
		int rightIndex = UnityEngine.Random.Range (0, Mathf.Max (answers.Count, 1));
		int w = UnityEngine.Random.Range (0, wrong.Length);
		string[] texts = new string[answers.Count];
		for (int i = 0; i < answers.Count; i++) {
			if (i == rightIndex) {
				answers [i].answer = rightAnswer;
			} else {
				answers [i].answer = wrong [w % wrong.Length];
				w++;
			}
			texts [i] = answers [i].name + "=" + answers [i].answer;
		}

		Debug.Log ("ParentalGate: " + question + " " + string.Join (" ", texts));
	}

	public void Answer(int answer)
	{
		Done (answer == rightAnswer);
	}

	public void Close()
	{
		Done (false);
	}

	void Done(bool success)
	{
		if (_answered) {
			return;
		}
		_answered = true;
		Debug.Log ("ParentalGate: " + (success ? "success" : "reject"));

		if (_service != null) {
			_service.OnResult (this, success);
		} else {
			Destroy (gameObject);
		}
	}
}
