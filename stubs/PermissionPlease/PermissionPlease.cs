// Stands in for the PermissionPlease Android permission plugin: there is no player here to ask, so the permission is granted at once.
using System;

namespace Plugins.Android.PermissionPlease
{
    public class PermissionPlease
    {
        public enum AndroidPermission { WRITE_EXTERNAL_STORAGE }

        public static void GrantPermission(AndroidPermission permission, string title, string message, string okText, string cancelText,
            string deniedTitle, string deniedMessage, string settingsText, string exitText, Action<bool> callback)
            => callback?.Invoke(true);
    }
}
