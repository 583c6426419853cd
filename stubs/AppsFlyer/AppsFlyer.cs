// Stands in for the AppsFlyer analytics SDK (global namespace): setup and events are accepted and dropped.
using System.Collections.Generic;

public class AppsFlyer
{
    public static void setAppsFlyerKey(string key) { }

    public static void setAppID(string appId) { }

    public static void init(string devKey, string callbackObject) { }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues) { }
}
