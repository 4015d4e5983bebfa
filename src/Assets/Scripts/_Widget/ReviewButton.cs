/*
 * Supplies the base URL-opening button with a fixed rate address, run through string.Format with
 * the app id as argument.
 */
using UnityEngine;
using FullInspector;

[DisallowMultipleComponent]
public class ReviewButton : BaseOpenUrlButton
{
    const string UrlRate = "http://kids.melrovik.example/";

    public override string GetUri()
    {
        return string.Format(UrlRate, AppSettings.instance.appInfo.appId);
    }
}
