// Stands in for the InAppBrowser plugin (global namespace): there is no in-app browser here, so the page is only logged.
public class InAppBrowser
{
    public class DisplayOptions
    {
        public string pageTitle;
        public bool displayURLAsPageTitle;
    }

    public static void OpenURL(string url, DisplayOptions displayOptions)
        => UnityEngine.Debug.Log("[InAppBrowser] " + url);
}
