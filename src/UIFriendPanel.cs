/*
 * Shows the friend list, the friend count and a send-all button that gifts every friend. Enabling
 * the panel or a pull-down release requests the list from PlayFabManager and subscribes once to
 * OnRetrievedFriendList. The handler unsubscribes, rebuilds the rows and updates the count.
 * Send-all saves a flag, greys out the button and sends gifts in batches of maxPerRequest friends,
 * then refreshes the list after the last batch's reply.
 */
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;

public class UIFriendPanel : MonoBehaviour
{
    public Transform friendListTransform;             // panel transform
    public GameObject friendListItemPrefab;
    public GameObject catfishBall;
    public Text friendCount;
    public Text oncePerDayInfo;
    public Button sendAllBtn;
    void OnEnable()
    {
        RefreshFriendList();
        // When the save's sentAllToday flag is set, the button opens greyed out and not
        // interactable.
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.sentAllToday)
        {
            foreach (var c in sendAllBtn.GetComponentsInChildren<UIToggleImageGreyScale>())
            {
                c.SetGreyScale(1.0f);
            }
            sendAllBtn.interactable = false;
        }

        oncePerDayInfo.text = Singleton<TextDatabase>.Instance.uielementData.onceperday;
    }
    
    private void OnRetrievedFriendList()
    {        
        PlayFabManager.OnRetrievedFriendList -= OnRetrievedFriendList;
        
        var friendList = Singleton<PlayFabManager>.Instance.friendList;        

        foreach (Transform child in friendListTransform)
        {
            // Rows holding a UIFriendListItemCatfishBalls component are kept, and every other
            // child is destroyed before the rebuild.
            if ( child.GetComponent<UIFriendListItemCatfishBalls>() == null)
            {            
                Destroy(child.gameObject);
            }
        }
        
        if (friendList != null)
        {
            foreach (var fr in friendList)
            {
                var _mainView = Instantiate(friendListItemPrefab);
                _mainView.transform.SetParent(friendListTransform, false);            
                _mainView.GetComponent<UIFriendListItem>().InitFriendListItem(fr);
            }

            // Shows the count against the limit followed by the localized word, for example "12/"
            // + MAX_FRIEND + " " + friend.
            friendCount.text = friendList.Count + "/" + GlobalSettings.MAX_FRIEND + " " +
                               Singleton<TextDatabase>.Instance.uielementData.friend;
        }
    }

    public void OnSendAllClicked()
    {
            
        if (!Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.hasSentGotGift)
        {
            Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.hasSentGotGift = true;
        }
        // The flag is saved before any gift request goes out, so it stays set even when a request
        // fails.
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.sentAllToday = true;
        Singleton<GlobalGameController>.Instance.CurrentPlayer.SaveData(true);
        foreach (var c in sendAllBtn.GetComponentsInChildren<UIToggleImageGreyScale>())
        {
            c.SetGreyScale(1.0f);
        }
        sendAllBtn.interactable = false;
        // Turning the GameObject off and on runs its OnDisable and OnEnable again.
        sendAllBtn.gameObject.SetActive(false);
        sendAllBtn.gameObject.SetActive(true);
        var friendList = Singleton<PlayFabManager>.Instance.friendList;
        // Friends are split into batches of maxPerRequest. With 12 friends and 5 per request there
        // are ceil(12/5) = 3 batches, covering indices 0–4, 5–9 and 10–11. IDs already in
        // sentFriends are skipped, so a batch can be sent with an empty array.
        for (int i = 0; i < Mathf.CeilToInt((float) friendList.Count / (float) maxPerRequest); i++)
        {
            // Copies the loop counter so each callback keeps its own batch number. A lambda that
            // captured i would read the shared variable, which has reached the batch count once
            // the loop ends.
            int batch = i;
            List<string> _idList = new List<string>();
            for (int j = i * maxPerRequest; j < Mathf.Min(friendList.Count, (i + 1) * maxPerRequest); j++)
            {
                if (!Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.sentFriends.Contains(friendList[j].FriendPlayFabId))
                {
                    _idList.Add(friendList[j].FriendPlayFabId);
                }
            }
            var _jsonPar = _idList.ToArray();
            var request = new ExecuteCloudScriptRequest {FunctionName = "sendMultipleGifts", FunctionParameter = new {friendsToGift = _jsonPar}, GeneratePlayStreamEvent = true};
            PlayFabClientAPI.ExecuteCloudScript(request, result =>
            {
                // Only the reply for the last batch refreshes the list; in the 12-friend example
                // that is batch 2.
                if (batch == Mathf.CeilToInt((float) friendList.Count / (float) maxPerRequest) - 1)
                {
                    RefreshFriendList();
                }
            }, error =>
            {
                // A failed batch only resets the greyscale. The button's interactable state and
                // the saved flag keep their values.
                foreach (var c in sendAllBtn.GetComponentsInChildren<UIToggleImageGreyScale>())
                {
                    c.SetGreyScale(0.0f);
                }
            });
            
        }
        
    }  
    
    

    public void OnPullDown(Vector2 pos)
    {
        if (((RectTransform)transform).localPosition.y < -200)
        {                       
            refreshable = true;
        }
    }

    private float lastRefreshTime = 0;
    private float mininterval = 3.0f;
    
    private bool refreshable = false;
    private int maxPerRequest = 5;
    
    
    private void Update()
    {
        if (refreshable && Input.GetMouseButtonUp(0) && Time.time - lastRefreshTime > mininterval)
        {
            refreshable = false;
            RefreshFriendList();
        }
    }

    public void RefreshFriendList()
    {
        // The time is set when the request goes out, so the 3 second interval counts from the
        // request rather than from the list's arrival.
        lastRefreshTime = Time.time;
        Singleton<PlayFabManager>.Instance.GetFriendsList();
        PlayFabManager.OnRetrievedFriendList += OnRetrievedFriendList;
        // Toggling the catfish ball off and on runs its OnDisable and OnEnable again.
        catfishBall.SetActive(false);
        catfishBall.SetActive(true);
    }
}
