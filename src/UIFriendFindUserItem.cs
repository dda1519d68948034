/*
 * Shows one row for a found or suggested player. Init labels the row and hides the add button for
 * yourself or an existing friend. sendFriendRequest asks the "sendFriendRequest" cloud script to
 * send a request, and OnClickShowPersonalPage opens the personal page using the FriendInfoResult
 * the find panel built.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIFriendFindUserItem : MonoBehaviour {
    public Button addButton;
    public Text userName;

    private string friendID;

    private PlayFabManager.FriendInfoResult friendInfo;

    [HideInInspector]
    public bool isSuggested;

    public void Init (string name, string ID, bool suggested, PlayFabManager.FriendInfoResult info) {
        userName.text = name;
        friendID = ID;

        isSuggested = suggested;
        friendInfo = info;

        if (isSuggested)
            userName.text = userName.text + " (" + Singleton<TextDatabase>.Instance.uielementData.suggested + ")";

        // Self and existing-friend checks are independent, so both suffixes can be appended.
        if (friendID.Equals(Singleton<PlayFabManager>.Instance.PlayFabId))
        {
            userName.text = userName.text + " " + Singleton<TextDatabase>.Instance.uielementData.thisisyourself;
            addButton.gameObject.SetActive(false);
        }

        if (Singleton<PlayFabManager>.Instance.friendList.FindIndex(x => x.FriendPlayFabId.Equals(friendID)) >= 0)
        {
            userName.text = userName.text + " " + Singleton<TextDatabase>.Instance.uielementData.alreadyfriend;
            addButton.gameObject.SetActive(false);
        }

        
    }
    public void sendFriendRequest()
    {
        // Stops when the friend count has reached GlobalSettings.MAX_FRIEND.
        if (Singleton<PlayFabManager>.Instance.friendList.Count >= GlobalSettings.MAX_FRIEND)
        {
            Singleton<UIGlobalCanvas>.Instance.ShowLog(Singleton<TextDatabase>.Instance.uielementData.error_friendlimit,this);
            return;
        }
        // Greys and locks the button before the call; on success it stays locked so the request
        // isn't sent twice, and an error restores it.
        addButton.gameObject.SetActive(false);
        addButton.GetComponent<UIToggleImageGreyScale>().SetGreyScale(1);
        addButton.interactable = false;
        addButton.gameObject.SetActive(true);
        PlayFab.ClientModels.ExecuteCloudScriptRequest request = new PlayFab.ClientModels.ExecuteCloudScriptRequest {
            FunctionName = "sendFriendRequest",
            FunctionParameter = new
            {
                playfabID = friendID
            },
            GeneratePlayStreamEvent = true
        };
        PlayFab.PlayFabClientAPI.ExecuteCloudScript(request, (result) =>
        {
        },
        (error) =>
        {
            addButton.interactable = true;
            addButton.GetComponent<UIToggleImageGreyScale>().SetGreyScale(0);
        });
        
    }

    public void OnClickShowPersonalPage(Button btn)
    {
        btn.interactable = false;
        SingleInstance<UI_CanvasOverlay>.Instance.UIFriendPersonalPage.playfabID = friendID;
        SingleInstance<UI_CanvasOverlay>.Instance.UIFriendPersonalPage.InitPersonalPage(friendInfo, false);
        StartCoroutine(EnableButton(btn));
    }

    /// <summary>
    /// Re-enables the button once the page reports it is showing, without waiting for it to close.
    /// </summary>
    IEnumerator EnableButton(Button btn)
    {
        yield return new WaitUntil(() => SingleInstance<UI_CanvasOverlay>.Instance.UIFriendPersonalPage.isShowing);
        btn.interactable = true;
    }
}
