/*
 * Opens the home URL taken from AppSettings' UI settings, through the base URL-button flow.
 */
using UnityEngine;

public class UrlHomeButton : BaseOpenUrlButton
{
    public override string GetUri()
    {
        return AppSettings.instance.UI.UrlHome;
    }
}
