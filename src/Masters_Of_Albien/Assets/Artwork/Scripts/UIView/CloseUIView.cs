using UnityEngine;
using FullInspector;

/**
	Кнопка закрытия UIView (info, exit ...): сообщает closeUIView с режимом окна,
	сбрасывает флаг режима в AppState и удаляет окно.
 */
[DisallowMultipleComponent]
public class CloseUIView : ButtonWidget
{
	[InspectorMargin(16)]
	[InspectorCategory("Action")]
	[InspectorTooltip("Закрываемое окно; если не указано - родитель кнопки")]
	public GameObject uiView;

	[InspectorCategory("Action")]
	public MageAppUIViewMode uiViewMode = MageAppUIViewMode.InfoView;

	protected override void DoTouch()
	{
		if (Messenger.eventTable.ContainsKey(AppState.EventTypes.closeUIView))
			Messenger.Broadcast(AppState.EventTypes.closeUIView, uiViewMode);

		GlobalSingletonBehaviour<AppState>.instance.UIViewMode &= ~uiViewMode;

		GameObject view = uiView;
		if (view == null)
			view = transform.parent != null ? transform.parent.gameObject : gameObject;
		Destroy(view);
	}
}
