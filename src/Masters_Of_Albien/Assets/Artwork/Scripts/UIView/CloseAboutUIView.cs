using UnityEngine;

/**
	Кнопка закрытия окна About (UI/AboutMelrovik, открывает SupportButton).
	uiViewMode - режим SupportButton.modeUIView.
 */
[DisallowMultipleComponent]
public class CloseAboutUIView : CloseUIView
{
}
