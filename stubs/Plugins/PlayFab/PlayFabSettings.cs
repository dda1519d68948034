// Stands in for the PlayFab SDK's settings and its Android push (GCM) plugin.
using System;

namespace PlayFab
{
    public static class PlayFabSettings
    {
        /// <summary>This machine stands for the device: its name is the device's id.</summary>
        public static string DeviceUniqueIdentifier
        {
            get { return Environment.MachineName; }
        }
    }

    /// <summary>No push service is here: a token is never handed out.</summary>
    public static class PlayFabGoogleCloudMessaging
    {
        public static void GetToken()
        {
        }
    }
}
