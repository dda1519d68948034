/*
 * Registers an Android device for PlayFab push notifications. OnGCMReady asks
 * PlayFabGoogleCloudMessaging for a token. OnGCMRegistration receives that token, keeps it in the
 * token field and passes it to PlayFab's Android registration call. Every outcome is only logged.
 */
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;

public class RemotePushNotificationManager : Singleton<RemotePushNotificationManager>
{
    public string GoogleProjectId = "YOUR_GCM_SENDER_ID"; //please enter your push notification's sender id from your own Google account here
    public string token = null;

    void Start()
    {
    }

    /// <summary>
    /// A token is requested whatever status is; status is only written to the log.
    /// </summary>
    void OnGCMReady(bool status)
    {
        if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM))
            Debug.Log("GCM Ready? " + status);
        PlayFabGoogleCloudMessaging.GetToken();
    }

    /// <summary>
    /// The token parameter hides the token field of the same name, which is why the field is
    /// written through this.token.
    /// </summary>
    void OnGCMRegistration(string token, string error)
    {
        //You can receive all neccessary information to call PlayFabClientAPI.AndroidDevicePushNotificationRegistration() here.

        //registerd succeed, let's call PlayFabClientAPI to regiter.
        if (!string.IsNullOrEmpty(token))
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM))
                Debug.Log("GCM Init Success");

            var request = new AndroidDevicePushNotificationRegistrationRequest();

            request.DeviceToken = token;
            this.token = token;
            // Only debug builds ask for a confirmation push, while ConfirmationMessage is set on
            // every request.
            if (Debug.isDebugBuild)
            {
                // OPTIONAL: Notify when the push notifcation is configurd correctly
                request.SendPushNotificationConfirmation = true;
            }
            request.ConfirmationMessage = "Thanks for playing!";

            PlayFabClientAPI.AndroidDevicePushNotificationRegistration(request,
            (result) =>
            {
                if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM))
                    Debug.Log("Success register android notification!");
            },
            (err) =>
            {
                if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM))
                    Debug.LogError("Failed to register android notification. Error: " + err.ErrorMessage);
            }, null, null);
        }
        else
        {
            // A null or empty token skips registration and leaves the token field at its previous
            // value.
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM))
                Debug.Log("Push Token was null or empty: ");

        }
    }
}
