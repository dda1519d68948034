using System.Collections.Generic;
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;
using System.Collections;

//The idea of this class is to handle illegal changes player does in between data and immediately reflect the change in server
//Without sending too many call requests to server
//TLDR, we hold an instance of each data in game that we keep synced-ish to our server. These data map to a key.
//If changes occurs due to in-game mechanics, call push()
//It keeps track of what's the last data pushed and when it's pushed.
//As some changes could happen too many times, it keeps one secondary data where any push() call will replace, however data upload will always
//send the most update value should there be more incoming call to push, or when it finished sending the last time

//You can imagine TitleDataKeyQueue is like a post office at every countries, and Playfab is the government 
//The rule is, every office can send a post bag, or sack (data) to the government
//But every office can only send 1 sack once every so often (we arbitrarily set it to be 1 sack every 2.2f)
//PlayFabTitleDataManager is the middle management, that reminds every officer which post office has provided new documents to deliver
//For sake of efficiency through, the first post office to provide new documents will take responsibility to send an update sack for all the other post office
//Because of this, other post office will never attempt to deliver a sack to the government
//If there isn't any post office that has documents to deliver, the new post office will become the primary sender and take responsibility
//If there are primary posts (offices that provide new documents), then it will forward their documents to the primary posts

//Finally, it handles if a post office has failed to deliver a sack, the officer would still take back the documents and send it over again.
[System.Serializable]
public class TitleDataKeyQueue {

    private string myKey; //The key, typically refering to ItemType.toString()
    private string myData; //The data, typically a primitive value (int, uint) or class serialized as string
    /// <summary>
    /// Empty string means nothing waits behind the upload in flight; push and the pop paths test
    /// this with IsNullOrEmpty.
    /// </summary>
    private string myPendingData = string.Empty; // A way to keep the latest primitive data.
    private float lastUploadTime;
    private float syncTime = .1f; //A lifecyle, during which all data queued will be package within the 1 instance of upload request. 
    private float minUploadTimer = 2.2f; //A timeout between different instance of data upload
    /// <summary>
    /// Stays true while waitingCoroutine runs, so repeated early uploads start only one timer.
    /// </summary>
    private bool isWaiting; //the lock that signify whether or not it's still waiting for the minUploadTimer between lastUploadTime and current time is surpassed
    private Dictionary<string, string> syncData = new Dictionary<string, string>(); //The data that'll be uploaded once this instance is the primary sender
    public bool isPrimarySyncUploader = false;
    public TitleDataKeyQueue(string key)
    {
        myKey = key;
    }

    //Called by a game data when the data has changed. 
    //When a data instance calls this function, it gets packaged and uploaded to playfab
    public void push(string newData)
    {
        //if we have existing data, it means we are currently flying to playfab,
        //so queue it onto the same slot again
        if (!string.IsNullOrEmpty(myData))
        {
            //Logging to debug
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.LOW))
                Debug.LogFormat("<color=yellow>[TitleData]</color>:<color=red>PUSH</color> key: {0}, old data not cleared yet, add/replace to pending", myKey);
            // Only the newest value is kept; three pushes while a send is in flight leave just the
            // third here.
            myPendingData = newData;
        }
        //There's no pending data upload, so we can push 
        else
        {
            //Logging to debug
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.LOW))
                Debug.LogFormat("<color=yellow>[TitleData]</color>:<color=green>PUSH</color> key: {0}, no data exists, attempt upload", myKey);
            // An empty myData means idle, so pushing an empty string stores nothing and uploadData
            // returns at once.
            myData = newData;
            //Always attempt to send
            uploadData();
        }
    }

    //Called when the data has finish sending
    //Clear the data upon success
    //Check if there are pending data, which we then resend.
    private void pop()
    {
        //Check if there are pending data, we send this one out
        if (!string.IsNullOrEmpty(myPendingData))
        {
            //Logging to debug
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.LOW))
                Debug.LogFormat("<color=yellow>[TitleData]</color>:<color=green>POP</color> key: {0}, pending data exists, upload again", myKey);

            // myData takes the pending value before uploadData reads it, and pending is cleared
            // after, so the next push goes back to pending only while this send is in flight.
            myData = myPendingData;
            uploadData();
            myPendingData = string.Empty;
        }
        else
        {
            //Logging to debug
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.LOW))
                Debug.LogFormat("<color=yellow>[TitleData]</color>:<color=blue>POP</color> key: {0}, no pending data, we are done", myKey);
            myData = string.Empty;
        }
    }

    /// <summary>
    /// Unlike pop, this never clears myData or uploads; the caller then calls uploadData, which
    /// resends the old value when nothing newer was pending.
    /// </summary>
    private void tryPop()
    {
        //Check if there are pending data, it replaces the current data
        if (!string.IsNullOrEmpty(myPendingData))
        {
            //Logging to debug
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.LOW))
                Debug.LogFormat("<color=yellow>[TitleData]</color>:<color=blue>TRYPOP SUCCESS</color> key: {0}, override old pending with new data", myKey);
            myData = myPendingData;
            myPendingData = string.Empty;
            //We did not upload data here, the caller decides when to upload
        }
    }

    /** Typically called from Playfab Singleton after upload success
	 *  as this called is routed through Playfab Singleton since in order to minimize call requests to playfab
	 *  Playfab Singleton has a way to manage which TitleDataKeyQueue do the (when parallel) attempt to push data at the same time
	 * */
    public void dataUploadSuccessful()
    {
        if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.LOW))
            Debug.LogFormat("<color=yellow>[TitleData]</color>:<color=green>UPLOAD SUCCESS</color> key: {0}, data:{1}", myKey, myData);
        pop();
    }
    /** Typically called from Playfab Singleton after upload failed as well
	 *  Marginally different behaviour than on success as we want try to resend the data regardless,
     *  preferring the pending data when there is any
	 * */
    public void dataUploadFailed()
    {
        if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.LOW))
            Debug.LogFormat("<color=yellow>[TitleData]</color>:<color=red>UPLOAD FAILED</color> key: {0}, data:{1}", myKey, myData);
        // The retry sends the newest value, so a stale failed value is dropped when a newer push
        // exists.
        tryPop();
        uploadData();
    }

    /** Upload the data right away if enough time has passed since the last upload,
     *  otherwise start a timer that will upload the data only after waiting
	 * */
    private void uploadData()
    {
        if (string.IsNullOrEmpty(myData))
            return;
        // Zero means never uploaded or forced open by waitingCoroutine. With minUploadTimer 2.2,
        // an upload at time 10.0 blocks direct sends until after 12.2.
        if (lastUploadTime == 0 ||
			Time.time - lastUploadTime > minUploadTimer)
        {
            PlayFabTitleDataManager instance = Singleton<PlayFabTitleDataManager>.Instance;
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            dictionary.Add(myKey, myData);
            //we queue this instance to the primary.
            instance.StartCoroutine(synchronize(dictionary));
            // The stamp is set when the coroutine starts, not when the server answers, so the
            // spacing counts from the attempt.
            lastUploadTime = Time.time;
        }
        else
        {
            //Logging to debug
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.LOW))
                Debug.LogFormat("<color=yellow>[TitleData]</color>:<color=red>QUEUE</color> key: {0}, Too soon, send to timer",
                                                                                                                          myKey);
            if (!isWaiting)
            {
                //This will queue up request to later
                //Create coroutine that call synchronize after <- time
                Singleton<PlayFabTitleDataManager>.Instance.StartCoroutine(waitingCoroutine());
            }
        }
    }

    //When we are the primary sender, we must listen to other data that wants to be sent within our waiting window (syncTime)
    //We typically only want to pack an instance of each player data, so we compress the data with this dictionary
    /** The idea is data manager (A)
	 *  Call push (this) when data changed. Typically you will call push, we wait a bit (x) for more data (B, C) to come in.
     *  B,C typically will not be packaged if we reached syncTime, as it would flag itself (B, C) as primary sender and send another data again, which causes more traffic
     *  Thus, the window of compression.
	 * */
    public void addSyncData(string key, string data)
    {
        if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.LOW))
            Debug.LogFormat("<color=yellow>[TitleData]</color>:<color=green>SYNC UPLOAD</color> key: {0}",
                                                                                                               key);
        // Add throws on a duplicate key, so a key already in the batch cannot be added twice in
        // one window.
        syncData.Add(key, data);
    }

    /** Here's the process that decides if this data is the primary sender in a short window
	 *  primary sender are responsible to compress data and make a call to server.
     *  Otherwise the data is handed over to the current primary sender.
	 * */
    private IEnumerator synchronize(Dictionary<string, string> data)
    {
        //Try getting primary
        TitleDataKeyQueue primaryUploader = Singleton<PlayFabTitleDataManager>.Instance.getPrimaryUploader();
        if (primaryUploader == null) //Am primary, wait for timer and all pending to complete, then submit
        {
            // The primary adopts its own one-entry dictionary as the batch, so later addSyncData
            // calls grow the same dictionary that is uploaded.
            syncData = data;
            isPrimarySyncUploader = true;
            float timer = syncTime;
            // Unscaled time keeps the batching window running while the game is paused or slowed.
            while (timer > 0)
            {
                timer -= Time.unscaledDeltaTime;
                yield return null;
            }
            //Wait for verified session
            PlayFabManager playfabManager = Singleton<PlayFabManager>.Instance;
            // The upload waits as long as the session is unverified, and keeps collecting added
            // keys meanwhile.
            while (playfabManager.isSessionVerified == false)
            {
                yield return null;
            }
            if (data.Count > 1)
            {
                if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.LOW))
                    Debug.LogFormat("<color=yellow>[TitleData]</color>:<color=green>UPLOAD SYNC DATA</color> key Count: {0}, Begin call to server",
                                                                                                                       data.Count);
            }
            else
            {
                if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.LOW))
                    Debug.LogFormat("<color=yellow>[TitleData]</color>:<color=green>UPLOAD SINGLE DATA</color> key: {0}, Begin call to server",
                                                                                                                    myKey);
            }
            uploadDataToServer(data);
        }
        else
        {
            // A non-primary hands its current value to the primary and does no upload of its own.
            primaryUploader.addSyncData(myKey, myData);
        }
        // Also runs after a handoff, though that path never set the flag.
        isPrimarySyncUploader = false;
    }

    //Wait for a bit, and then re-call upload data again
    private IEnumerator waitingCoroutine()
    {
        isWaiting = true;
        // With the last upload at 10.0 and now 11.0, this waits 2.2 - 1.0 = 1.2 seconds.
        float timer = minUploadTimer - ((float)(Time.time - lastUploadTime));

        //Logging to debug
        if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.LOW))
            Debug.LogFormat("<color=yellow>[TitleData]</color>:<color=red>WAIT</color> key: {0}, waiting for time:{1}",
                                                                                                        myKey, timer);
        while (timer > 0)
        {
            timer -= Time.unscaledDeltaTime;
            yield return null;
        }
        // Zeroing the stamp makes the following uploadData pass its time check.
        lastUploadTime = 0; //force the gate to open when we attempt the second call to send data (it will still need to pass through primary check)

        //Logging to debug
        if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.LOW))
            Debug.LogFormat("<color=yellow>[TitleData]</color>:<color=green>WAIT</color> key: {0}, done waiting",
                                                                                                    myKey);
        isWaiting = false;
        tryPop();
        uploadData();
    }

    /** Sends the data to the server, or reports success right away in offline mode
	 * */
    private void uploadDataToServer(Dictionary<string, string> data)
    {
        //Offline simulator
        if (Singleton<GlobalGameController>.Instance.offlineMode)
        {
            // Offline mode reports success at once so queues still drain and pending data still
            // flows.
            Singleton<PlayFabTitleDataManager>.Instance.dataUploadSuccessful(data);
            return;
        }
        PlayFabManager.dicType dic = PlayFabManager.dicType.none;
        // Only a batch that holds the hero key alone is tagged, so the hero transfer callback
        // fires just for a lone hero upload.
        if (data.Count == 1 && data.ContainsKey(PlayFabManager.UserData.Key.HERO))
        {
            dic = PlayFabManager.dicType.heroData;
        }
        var request = new UpdateUserDataRequest()
        {
            Data = data,
            Permission = UserDataPermission.Public
        };
        try
        {
            PlayFabClientAPI.UpdateUserData(request,
            result =>
            {
                // The local copy of the data version is taken from the server result before the
                // queues are told of success.
                Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.localUserTitleDataVersion =
                    result.DataVersion;
                switch (dic)
                {
                    case PlayFabManager.dicType.heroData:
                        Singleton<CommunicationController>.Instance.FinishHeroDataTransfer();
                        break;
                    default: //none or any other branch doesn't do anything
                        break;
                }
                Singleton<PlayFabTitleDataManager>.Instance.dataUploadSuccessful(data);
            },
            error =>
            {
                switch (dic)
                {
                    case PlayFabManager.dicType.heroData:
                        // The hero transfer is finished on failure too, so whatever waits on it is
                        // released either way.
                        Singleton<CommunicationController>.Instance.FinishHeroDataTransfer();
                        break;
                    default: break;
                }
                if (UnityEngine.Debug.isDebugBuild)
                {
                    // Debug builds also set forcingQuit and show the error to the tester.
                    Singleton<GlobalGameController>.Instance.forcingQuit = true;
                    //Debug log to show error
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.HIGH))
                        Singleton<UIGlobalCanvas>.Instance.ShowLog(
                            string.Format("{0} Error: {1} Error Details: {2}", Singleton<TextDatabase>.Instance.uielementData.error_dataUploading, error.Error, error.ErrorMessage),
                            this, false, false, false, false, false, null, "confirm", null);
                }
                Singleton<PlayFabTitleDataManager>.Instance.dataUploadFailed(data);
            },
            null, null);
            //Update the local meta data
            foreach (var pair in data)
            {
                // Upload times are recorded right after the request is sent, before any reply.
                AutoDataUploader.UpdateKeyUploadingTimeFromOtherFunctions(pair.Key);
            }
        }
        catch (System.Exception e)
        {
            Singleton<PlayFabManager>.Instance.ExceptionHandler(e);
            // A throw while the request is built or sent is reported as a failure, which makes
            // each key retry.
            Singleton<PlayFabTitleDataManager>.Instance.dataUploadFailed(data);
        }
    }
}
