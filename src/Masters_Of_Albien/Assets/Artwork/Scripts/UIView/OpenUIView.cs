/*
 * Opens a window from a prefab on touch. DoBreakTouch turns the touch away when the widget may not
 * execute, no prefab is set, a view is already shown or widgets are locked. DoTouch sets the mode
 * bit and clones the prefab.
 */
using UnityEngine;
using FullInspector;

/**
	Кнопка открытия UIView из префаба (окно выхода и т.п.) в UIContainer.
	Копия называется "<префаб>(Clone)", так ее находит UIViewRecognizer.
 */
[DisallowMultipleComponent]
public class OpenUIView : ButtonWidget
{
	[InspectorMargin(16)]
	[InspectorCategory("Action")]
	public GameObject uiView;

	[InspectorCategory("Action")]
	public MageAppUIViewMode uiViewMode;

	protected override bool DoBreakTouch()
	{
		AppState appState = GlobalSingletonBehaviour<AppState>.instance;
		return !widgetSettings.canExecute || uiView == null || appState.IsShowUIView || appState.lockWidgets;
	}

	protected override void DoTouch()
	{
		AppState appState = GlobalSingletonBehaviour<AppState>.instance;
		appState.UIViewMode |= uiViewMode;

		GameObject view = Instantiate(uiView) as GameObject;
		GameObject parent = appState.UIContainer;
		if (parent != null)
		{
			view.transform.parent = parent.transform;
			// Assigning the parent keeps the clone's world pose, so the prefab's local position
			// and scale are copied back to place it inside the container.
			view.transform.localPosition = uiView.transform.localPosition;
			view.transform.localScale = uiView.transform.localScale;
		}

		if (Messenger.eventTable.ContainsKey(AppState.EventTypes.showUIView))
			Messenger.Broadcast(AppState.EventTypes.showUIView, uiViewMode, true);
	}
}
