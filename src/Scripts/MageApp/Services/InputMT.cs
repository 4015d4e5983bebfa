using UnityEngine;

/// <summary>Multi-touch input object that AppState.RunServices creates (start-up form)</summary>
public class InputMT : MonoBehaviour {
}
