/*
 * Logs a PlayFab error's message, then, when ErrorDetails is present, each message in every detail
 * list; the detail keys themselves are not logged.
 */
using PlayFab;
using System.Collections.Generic;
using UnityEngine;


public class PlayFabErrorHandler
{
    static public void HandlePlayFabError(PlayFabError error)
    {
        Debug.Log(error.ErrorMessage);

        if (error.ErrorDetails == null)
            return;

        foreach (KeyValuePair<string, List<string>> detail in error.ErrorDetails)
        {
            foreach (string message in detail.Value)
            {
                Debug.Log(message);
            }
        }
    }
}
