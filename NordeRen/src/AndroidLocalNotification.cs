using UnityEngine;
using System;
using System.Collections;
using UnityEngine.SceneManagement;

namespace NordeRen
{
public class AndroidLocalNotification : ILocalNotification
{
    private string fullClassName = "com.lanbetec.grantpermissionlib.UnityNotificationManager";

    private string actionClassName = "com.lanbetec.grantpermissionlib.UnityNotificationActionHandler";

    private string bundleIdentifier
    {
        get { return Application.identifier; }
    }

    public void Set(int id, string title, string body, string button, DateTime time)
    {
        // Delay is measured from local now; a past time gives a negative delay, and sub-second
        // parts are cut off.
        var delaySec = (long)(time - DateTime.Now).TotalSeconds;
        Debug.Log("AndroidLocalNotification Set id=" + id + " delaySec=" + delaySec);
        // Priority, sound, vibration, lights, the big icon and the default channel are fixed for
        // every notification set through the interface.
        SendNotification(id, delaySec * 1000, title, body, NotificationPriority.Default,
            true, true, true, "ln_icon_big", null,
            "default");
    }

    public void Cancel(int id)
    {
        // A new Java class handle is made on each call and never disposed.
        var pluginClass = new AndroidJavaClass(fullClassName);
        if (pluginClass != null)
        {
            // Cancelling uses the same integer id passed to Set, so ids must stay stable between
            // scheduling and cancelling.
            pluginClass.CallStatic("CancelPendingNotification", id);
        }
    }

    #region Internal
    /// <summary>
    /// Each action names a GameObject and method so the Java side can send the tap back through
    /// Unity messaging; with no handler both stay null.
    /// </summary>
    private class Action
    {
        public string Identifier;
        public string Title;
        public string Icon;
        public bool Foreground = true;
        public string GameObject;
        public string HandlerMethod;

        public Action(string identifier, string title, MonoBehaviour handler)
        {
            Identifier = identifier;
            Title = title;
            if (handler != null)
            {
                GameObject = handler.gameObject.name;
                HandlerMethod = "OnAction";
            }
        }
    }
    /// <summary>
    /// A value representing the level of interruption for the notification channel.
    /// Set from most to least interruption (and thus importance)
    /// Max sets an alert sound, floating pop-up notification, LED light and vibration
    /// See: https://developer.android.com/reference/android/app/NotificationManager.html
    /// </summary>
    public enum ChanelImportance
    {
        None = 0, //No alert sound or visual & partially hidden notifications in the status bar and the shade.
        Min = 1, //No alert sound or visual indication & silently in the “Other” section.
        Low = 2, //No alert sound with no visual interruptions.
        Default = 3, //Alert sound but has no floating ‘push’ notification.
        High = 4, //Alert sound and floating ‘push’ notification regardless of whether the notification shade is pulled down.
        Max = 5 //Alert sound, floating ‘push’ notification, LED light and vibration.
    }

    /// <summary>
    /// A value representing how prominently the notification should be displayed
    /// </summary>
    public enum NotificationPriority
    {
        Default = 0,
        High = 1,
        Low = -1,
        Max = 2,
        Min = -2
    }
    #endregion
    #region Sending
    /// <summary>
    /// Use this function to send a notification
    /// </summary>
    /// <returns>The id of the notification you sent</returns>
    /// <param name="title">The title to display in the notification</param>
    /// <param name="message">The message to display in the notification</param>
    /// <param name="channel">The channel to use for the notification, do not specify to use default channel</param>
    private int SendNotification(TimeSpan delay, string title, string message, NotificationPriority priority,
                                    bool sound = true, bool vibrate = true, bool lights = true,
                                     string bigIcon = "", string soundName = null,
        string channel = "default",
                                    params Action[] actions)
    {
        // A random id cannot be cancelled later unless the caller keeps the returned value.
        var id = new System.Random().Next();
        // Whole seconds are turned into milliseconds, so 1.8 s becomes 1000 ms.
        return SendNotification(id, (long)delay.TotalSeconds * 1000, title, message, priority, sound, vibrate, lights,
                                    bigIcon, soundName, channel, actions);
    }

    /// <summary>
    /// Use this function to send a notification
    /// </summary>
    /// <returns>The id of the notification you sent</returns>
    /// <param name="id">The id you would like to send the notification with</param>
    /// <param name="title">The title to display in the notification</param>
    /// <param name="message">The message to display in the notification</param>
    /// <param name="channel">The channel to use for the notification, do not specify to use default channel</param>
    private int SendNotification(int id, TimeSpan delay, string title, string message, NotificationPriority priority,
                                    bool sound = true, bool vibrate = true, bool lights = true,
                                     string bigIcon = "", string soundName = null,
        string channel = "default",
                                    params Action[] actions)
    {
        return SendNotification(id, (long)delay.TotalSeconds * 1000, title, message, priority, sound, vibrate, lights,
                                    bigIcon, soundName, channel, actions);
    }

    /// <summary>
    /// Use this function to send a notification
    /// </summary>
    /// <returns>The id of the notification you sent</returns>
    /// <param name="id">The id you would like to send the notification with</param>
    /// <param name="delayMs">Delay before displaying this notification (in ms)</param>
    /// <param name="title">The title to display in the notification</param>
    /// <param name="message">The message to display in the notification</param>
    /// <param name="channel">The channel to use for the notification, do not specify to use default channel</param>
    private int SendNotification(int id, long delayMs, string title, string message, NotificationPriority priority,
                                    bool sound = true, bool vibrate = true, bool lights = true,
                                     string bigIcon = "", string soundName = null,
        string channel = "default",
                                    params Action[] actions)
    {
        var pluginClass = new AndroidJavaClass(fullClassName);
        if (pluginClass != null)
        {
            // message is passed twice, once for each of two matching slots in the Java signature,
            // and the small icon name is always the same.
            pluginClass.CallStatic("SetNotification", id, delayMs, title, message, message, (int)priority, sound ? 1 : 0, soundName, vibrate ? 1 : 0, lights ? 1 : 0, bigIcon, "ln_icon_small", bundleIdentifier, channel, PopulateActions(actions));
        }

        return id;
    }

    /// <summary>
    /// Use this function to send a notification
    /// </summary>
    /// <returns>The id of the notification you sent</returns>
    /// <param name="delay">The delay before displaying this notification</param>
    /// <param name="timeout">The timeout before repeating this notification</param>
    /// <param name="title">The title to display in the notification</param>
    /// <param name="message">The message to display in the notification</param>
    /// <param name="channel">The channel to use for the notification, do not specify to use default channel</param>
    private int SendRepeatingNotification(TimeSpan delay, TimeSpan timeout, string title, string message, NotificationPriority priority, Color32 bgColor,
                                          bool sound = true, bool vibrate = true, bool lights = true, string bigIcon = "",
                                          string soundName = null, string channel = "default",
                                          params Action[] actions)
    {
        var id = new System.Random().Next();
        // The timeout is cast to int seconds and passed on as timeoutMs without multiplying by
        // 1000, unlike the delay.
        return SendRepeatingNotification(id, (long)delay.TotalSeconds * 1000, (long)(int)timeout.TotalSeconds,
                                            title, message, priority, bgColor, sound, vibrate, lights,
                                            bigIcon, soundName, channel, actions);
    }

    /// <summary>
    /// Use this function to send a notification
    /// </summary>
    /// <returns>The id of the notification you sent</returns>
    /// <param name="id">The id you would like to send the notification with</param>
    /// <param name="delay">The delay before displaying this notification</param>
    /// <param name="timeout">The timeout before repeating this notification</param>
    /// <param name="title">The title to display in the notification</param>
    /// <param name="message">The message to display in the notification</param>
    /// <param name="channel">The channel to use for the notification, do not specify to use default channel</param>
    private int SendRepeatingNotification(int id, TimeSpan delay, TimeSpan timeout, string title, string message, NotificationPriority priority, Color32 bgColor,
                                          bool sound = true, bool vibrate = true, bool lights = true, string bigIcon = "",
                                          string soundName = null,
        string channel = "default",
                                          params Action[] actions)
    {
        return SendRepeatingNotification(id, (long)delay.TotalSeconds * 1000, (long)(int)timeout.TotalSeconds,
                                            title, message, priority, bgColor, sound, vibrate, lights,
                                            bigIcon, soundName, channel, actions);
    }

    /// <summary>
    /// Use this function to send a notification
    /// </summary>
    /// <returns>The id of the notification you sent</returns>
    /// <param name="id">The id you would like to send the notification with</param>
    /// <param name="delayMs">Delay before displaying this notification (in ms)</param>
    /// <param name="timeoutMs">Timeout before repeating this notification (in ms)</param>
    /// <param name="title">The title to display in the notification</param>
    /// <param name="message">The message to display in the notification</param>
    /// <param name="channel">The channel to use for the notification, do not specify to use default channel</param>
    private int SendRepeatingNotification(int id, long delayMs, long timeoutMs, string title, string message, NotificationPriority priority, Color32 bgColor,
                                          bool sound = true, bool vibrate = true, bool lights = true, string bigIcon = "",
                                          string soundName = null,
        string channel = "default",
                                          params Action[] actions)
    {
        var pluginClass = new AndroidJavaClass(fullClassName);
        if (pluginClass != null)
        {
            // The background colour is packed to a 24-bit RGB int by ToInt, and its alpha is
            // dropped.
            pluginClass.CallStatic("SetRepeatingNotification", id, delayMs, title, message, message, timeoutMs, (int)priority, sound ? 1 : 0, soundName, vibrate ? 1 : 0,
                                   lights ? 1 : 0, bigIcon, "ln_icon_small", ToInt(bgColor), bundleIdentifier, channel, PopulateActions(actions));
        }

        return id;
    }

    /// <summary>
    /// Allows you to clear all shown notifications
    /// </summary>
    private void ClearNotifications()
    {
        var pluginClass = new AndroidJavaClass(fullClassName);
        if (pluginClass != null)
        {
            pluginClass.CallStatic("ClearShowingNotifications");
        }
    }
    #endregion
    #region Channels
    /// <summary>
    /// Use this function to create a new channel
    /// </summary>
    private void CreateChannel(string identifier, string name, string description, Color32 lightColor, bool enableLights = true,
        string soundName = null, ChanelImportance importance = ChanelImportance.Default, bool vibrate = true,
        long[] vibrationPattern = null)
    {
        var pluginClass = new AndroidJavaClass(fullClassName);
        if (pluginClass != null)
        {
            // vibrationPattern may be null and is passed to Java as is.
            pluginClass.CallStatic("CreateChannel", identifier, name, description, (int)importance, soundName,
                enableLights ? 1 : 0, ToInt(lightColor), vibrate ? 1 : 0, vibrationPattern, bundleIdentifier);
        }
    }
    #endregion

    static int ToInt(Color32 color)
    {
        // Packs the colour as 0xRRGGBB; for example (255,128,0) gives 16744448.
        return color.r * 256 * 256 + color.g * 256 + color.b;
    }

    AndroidJavaObject PopulateActions(Action[] actions)
    {
        AndroidJavaObject arrayActions = null;

        // With no actions, null is passed to Java instead of an empty list.
        if (actions.Length > 0)
        {
            arrayActions = new AndroidJavaObject("java.util.ArrayList");

            for (int i = 0; i < actions.Length; i++)
            {
                Action action = actions[i];

                // Each Java action object is disposed after it is added; the list still refers to
                // it on the Java side.
                using (AndroidJavaObject swigTmpActions = new AndroidJavaObject(actionClassName))
                {
                    swigTmpActions.Call("setIdentifier", action.Identifier);
                    swigTmpActions.Call("setTitle", action.Title);
                    swigTmpActions.Call("setIcon", action.Icon);
                    swigTmpActions.Call("setForeground", action.Foreground);
                    swigTmpActions.Call("setGameObject", action.GameObject);
                    swigTmpActions.Call("setHandlerMethod", action.HandlerMethod);

                    // add returns a Java boolean, so the generic Call is needed to match the
                    // signature.
                    arrayActions.Call<bool>("add", swigTmpActions);
                }
            }
        }

        return arrayActions;
    }
}
}
