/*
 * A button that asks the get-full-version view to close by broadcasting its close event, but only
 * while something listens. Escape triggers the same touch unless a parental gate is showing.
 */
using UnityEngine;

using FullInspector;


[DisallowMultipleComponent]
public class GFVCloseView : ButtonWidget 
{
	[InspectorHeader("Закрытие Get Full Version UIView:")]
	[InspectorCategory("Action")]
	[InspectorMargin(16)]
	public bool callUnloadAssets = false;

	
	protected override bool DoBreakTouch()
	{
		// The touch is also blocked while GFVController is already closing the view, so a close
		// cannot be requested twice.
		bool result = base.DoBreakTouch ();
		if(!result)
		{
			result = GFVController.instance.isClosingView;
		}
		return result;
	}
	protected override void DoTouch() 
	{
		if(GFVController.instance.isClosingView) return;
		
		if(Messenger.eventTable.ContainsKey(AppState.EventTypes.gfvCloseUIView))
		{
			Messenger.Broadcast(AppState.EventTypes.gfvCloseUIView);
		}
	}
	protected override void DoDestroy()
	{
		// Unloading unused assets is optional and set per button in the inspector.
		if(callUnloadAssets) 
		{
			Resources.UnloadUnusedAssets();
		}
	}
	private void Update()
	{
		if(Input.GetKeyUp (KeyCode.Escape))
		{
			if(!AppState.Instance.IsShowParentalGate)
			{
				Input.ResetInputAxes();
				Touch();
			}
		}
	}
}
