/*
 * Shows one entry of the player's friend list: the friend's name and a short "last login" text
 * worked out against the server time held by PlayFabManager. Clicking it fetches the friend's
 * title info through the "getTitleInfo" cloud script and parses the positional reply as the find
 * panel does. It then opens the personal page with the stored FriendInfo profile, and the clicked
 * button stays disabled until that page has opened and closed again.
 */
using PlayFab.ClientModels;
using PlayFab.Json;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIFriendListItem : MonoBehaviour {

    public Text username;

    public Text lastLogin;

    [HideInInspector]
    public FriendInfo friendInfo;

    public void InitFriendListItem(FriendInfo _info)
    {
        friendInfo = _info;
        if (_info.TitleDisplayName != null)
        {
            username.text = _info.TitleDisplayName;
        }
        else
            username.text = Singleton<TextDatabase>.Instance.uielementData.defaultnickname; 

        if (friendInfo.Profile.LastLogin != null)
        {

            string lastLoginString = string.Empty;

            // Login time as a span since the Unix epoch; currentServerTime is subtracted from it
            // below, so both must count from the same origin.
            System.TimeSpan timeBase = (friendInfo.Profile.LastLogin.Value - new System.DateTime(1970, 1, 1));

            // A login at or before the epoch, such as a default value, is replaced by the account
            // creation time.
            if (timeBase <= System.TimeSpan.Zero)
                timeBase = friendInfo.Profile.Created.Value - new System.DateTime(1970, 1, 1);

            System.TimeSpan timeDifferent = Singleton<PlayFabManager>.Instance.currentServerTime - timeBase;

            // Picks the coarsest fitting unit. 90 minutes gives TotalMinutes 90, which is not
            // under 60, then TotalHours 1.5, which is under 24, giving "1" plus hoursAgo. 45 days
            // gives ">30" plus daysAgo.
            if (timeDifferent.TotalSeconds < 60)
            {

                lastLoginString += Singleton<TextDatabase>.Instance.uielementData.justNow;
            }
            else if(timeDifferent.TotalMinutes < 60)
            {
                // The int cast truncates, so 59.9 minutes shows as 59.
                lastLoginString += (int)timeDifferent.TotalMinutes + Singleton<TextDatabase>.Instance.uielementData.minsAgo;
            }
            else if (timeDifferent.TotalHours < 24)
            {
                lastLoginString += (int)timeDifferent.TotalHours + Singleton<TextDatabase>.Instance.uielementData.hoursAgo;
            }
            else if (timeDifferent.TotalDays < 30)
            {
                lastLoginString += (int)timeDifferent.TotalDays + Singleton<TextDatabase>.Instance.uielementData.daysAgo;
            }
            else
                lastLoginString += ">30" + Singleton<TextDatabase>.Instance.uielementData.daysAgo;

            // Label on the first line, relative time on the second.
            lastLogin.text = Singleton<TextDatabase>.Instance.uielementData.lastLogInTime + "\n" + lastLoginString;
        }
        else
            lastLogin.text = string.Empty;             
    }

    public void OnClickShowPersonalPage(Button btn)
    {
        btn.interactable = false;
        PlayFab.ClientModels.ExecuteCloudScriptRequest request = new PlayFab.ClientModels.ExecuteCloudScriptRequest {
            FunctionName = "getTitleInfo",
            FunctionParameter = new
            {
                userID = friendInfo.FriendPlayFabId                
            },
            GeneratePlayStreamEvent = true
        };
        PlayFab.PlayFabClientAPI.ExecuteCloudScript(request, (PlayFab.ClientModels.ExecuteCloudScriptResult result) =>
        {
            // This local shadows the friendInfo field, so the field is reached through
            // this.friendInfo below.
            PlayFabManager.FriendInfoResult friendInfo = new PlayFabManager.FriendInfoResult();
            System.Collections.IEnumerable fr = result.FunctionResult as System.Collections.IEnumerable;
            // A reply that is not a list just re-enables the button and opens nothing.
            if (fr == null)
            {
                btn.interactable = true;
                return;
            }
            int ix = 0;
            foreach (object ob in fr)
            {
                if (ix == 0)//titleDisplayName
                {
                    friendInfo.titleInfo = PlayFab.Json.JsonWrapper.SerializeObject(ob);
                }
                else if (ix == 1)//hero
                {
                    try
                    {
                        PlayFab.Json.JsonObject jsonResult = (PlayFab.Json.JsonObject)ob;
                        object herosMetaDataJson = null;
                        if (jsonResult.TryGetValue("Value", out herosMetaDataJson))
                        {
                            friendInfo.heroData = JsonIO.Deserialization<PlayerSave.HerosData>(herosMetaDataJson.ToString());
                        }
                    }
                    catch (System.Exception e)
                    {
                        friendInfo.heroData = new PlayerSave.HerosData();
                        Debug.LogError(e);
                    }

                }
                else if (ix == 2)//basic
                {
                    try
                    {
                        PlayFab.Json.JsonObject jsonResult = (PlayFab.Json.JsonObject)ob;
                        object basicDataJson = null;
                        if (jsonResult.TryGetValue("Value", out basicDataJson))
                        {
                            friendInfo.basicData = JsonIO.Deserialization<PlayerSave.BasicData>(basicDataJson.ToString());
                        }
                    }
                    catch (System.Exception e)
                    {
                        friendInfo.basicData = new PlayerSave.BasicData();
                        Debug.LogError(e);
                    }
                }
                else if (ix == 3)//signature
                {
                    try
                    {
                        PlayFab.Json.JsonObject jsonResult = (PlayFab.Json.JsonObject)ob;
                        object signatureDataJson = null;
                        if (jsonResult.TryGetValue("Value", out signatureDataJson))
                        {
                            friendInfo.signature = signatureDataJson.ToString();
                        }
                    }
                    catch (System.Exception e)
                    {
                        // Falls back to the default signature text when the entry can't be read.
                        friendInfo.signature = Singleton<TextDatabase>.Instance.uielementData.defaultsig;
                    }
                }
                else
                    break;
                ++ix;
            }
            SingleInstance<UI_CanvasOverlay>.Instance.UIFriendPersonalPage.playfabID = this.friendInfo.FriendPlayFabId;
            // Unlike the find row, this call also passes the stored Profile and true.
            SingleInstance<UI_CanvasOverlay>.Instance.UIFriendPersonalPage.InitPersonalPage(friendInfo, true, this.friendInfo.Profile);            
            StartCoroutine(EnableButton(btn));

        },
        (PlayFab.PlayFabError error) =>
        {
            btn.interactable = true;
        });

        // Runs as soon as the request is sent, before any reply, so the remove button is shown
        // even if the lookup fails.
        SingleInstance<UI_CanvasOverlay>.Instance.UIFriendPersonalPage.removeButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// Waits for the page to open and then close, so each click opens at most one page.
    /// </summary>
    IEnumerator EnableButton(Button btn)
    {
        yield return new WaitUntil(() => SingleInstance<UI_CanvasOverlay>.Instance.UIFriendPersonalPage.isShowing);
        yield return new WaitWhile(() => SingleInstance<UI_CanvasOverlay>.Instance.UIFriendPersonalPage.isShowing);
        btn.interactable = true;
    }
}
