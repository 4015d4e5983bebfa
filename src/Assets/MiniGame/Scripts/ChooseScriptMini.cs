/*
 * Each frame, polls the shared scenario variable "[choose]". When it is 1, the scene's first
 * ScenarioPlayer is paused, the "Choose" buttons are shown, and the class waits for TapDrawing or
 * TapDancing, public static flags that this class only ever clears. The chosen branch writes
 * "[toplay]" as 0 for drawing or 1 for dancing and clears "[choose]". Pause then replays the
 * buttons with -1 instead of 1 and re-enables the scenario.
 */
using UnityEngine;
using Beldero.Utils;

public class ChooseScriptMini : MonoBehaviour {

	const string VarToDance = "[toplay]";
	const string VarChoose = "[choose]";
	public static bool TapDancing;
    private GameObject Buttons;
	private GameObject ScenROOT;
	
	private float myTime;
	ScenarioPlayer scene_scenar;
	private bool ButtonOff = true;
	
	public static bool TapDrawing = false;
	
	/// <summary>
	/// A missing key reads as 0, so a choice that was never requested counts as "not choosing".
	/// </summary>
	int GetValue(string NameVar)
	{
		if(!ScenarioPlayer.global_vars.ContainsKey(NameVar)) { return 0;}
		
		return System.Convert.ToInt32(ScenarioPlayer.global_vars[NameVar]);
	}
	
	void SetValue(string NameVar, int VarValue)
	{
		ScenarioPlayer.global_vars[NameVar] = System.Convert.ToString(VarValue);
	}

	/// <summary>
	/// Both flags and both variables are reset here, so a stale tap or choice from an earlier scene
	/// is not acted on.
	/// </summary>
	void Start () 
	{
		Buttons = GameObject.Find("AnimDrawGUI_New");
		ScenROOT = GameObject.Find("ScenROOT");

		TapDrawing = false;
		TapDancing = false;

		SetValue(VarChoose,0);
		SetValue(VarToDance,0);
		
	}
	
	/// <summary>
	/// ButtonOff becomes true again only after the 0.5 s wait, so the buttons can be shown again on
	/// the next "[choose]" request.
	/// </summary>
	System.Collections.IEnumerator Pause(){
		
		yield return new WaitForSeconds(0.5f);
		ScenarioUtils.PlayWithSound(Buttons, "Choose", -1f);
		ButtonOff = true;
		
		yield return new WaitForSeconds(0.05f);
		
		TapDancing = false;
		TapDrawing = false;

		ScenarioPlayer scene_scenar =  SceneObjects.FirstComponent<ScenarioPlayer>(false, true);
		scene_scenar.enabled = true;
		
	}

	void Update () 
	
	{
		myTime += Time.deltaTime; 
				
		if (GetValue(VarChoose)==1){ 
			
			ScenarioPlayer scene_scenar =  SceneObjects.FirstComponent<ScenarioPlayer>(false, true);
			scene_scenar.enabled = false;
			
			// While "[choose]" stays 1, this keeps the show animation from restarting every frame.
			if(ButtonOff==true){
				ScenarioUtils.PlayWithSound(Buttons, "Choose", 1f);
				ButtonOff = false;
			}
			
			
            // Each branch clears both tap flags, so if both are set in one frame only drawing
            // runs. Setting "[choose]" to 0 stops the block from running on later frames.
            if (TapDrawing == true)
			{
				TapDrawing = false;
				TapDancing = false;
				SetValue(VarToDance,0);
				SetValue(VarChoose,0);
				StartCoroutine(Pause());
			}
			
			if (TapDancing == true)
			{
				TapDrawing = false;
				TapDancing = false;
				SetValue(VarToDance,1);			
				SetValue(VarChoose,0);
				StartCoroutine(Pause());
			}
			
		}
		
	}	
	
}
