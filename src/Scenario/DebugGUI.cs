// Tag of the scenario thread whose log lines follow.
public static class DebugGUI
{
    public static string LogTag = string.Empty;
}
