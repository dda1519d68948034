/*
 * Shows one friend message in the list and lets the player accept or ignore it through PlayFab
 * CloudScript calls. Init must run first, because it stores the message and sets the text by
 * message type. Both click handlers then read that stored message for its type, sender ID and
 * message ID. Each click disables the buttons, shows the shared loading panel and takes the
 * message out of PlayFabManager.messageList before the server call. A successful call runs Hide,
 * which shrinks and destroys the row, and a failed call turns the buttons back on.
 */
using System.Collections;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;
using UnityEngine;
using UnityEngine.UI;

public class UIFriendMessageItem : MonoBehaviour
{
    public Text content;                              
    public Button acceptButton;
    public Button ignoreButton;

    /// <summary>
    /// The message this row stands for. Init sets it and both click handlers read it, so they must
    /// not run before Init.
    /// </summary>
    private MessageDataItem mInfo;

    
    public void Init(MessageDataItem _mInfo)
    {
        mInfo = _mInfo;
        // The text is one of three things: the plain content, the content followed by a localized
        // phrase from TextDatabase, or, for system gifts, a reason read from JSON. Any other type
        // leaves the Text as the prefab had it.
        switch (mInfo.value.type)
        {
            case FriendMessageType.PureText:
                content.text = mInfo.value.content;
                break;
            case FriendMessageType.FriendRequest:
                content.text = mInfo.value.content + " " + Singleton<TextDatabase>.Instance.uielementData.friendrequest;
                break;
            case FriendMessageType.GiftRequest:
                content.text = mInfo.value.content +" " + Singleton<TextDatabase>.Instance.uielementData.wantsagift; 
                break;
            case FriendMessageType.GiftOffer:
                content.text = mInfo.value.content + " " + Singleton<TextDatabase>.Instance.uielementData.sendyougift;
                break;
            case FriendMessageType.SystemGift:
                // For system gifts the content field holds JSON rather than display text.
                // OnAcceptClicked parses the same JSON again to list the gifts.
                SystemGiftData _m = JsonUtility.FromJson<SystemGiftData>(mInfo.value.content);
                // Simplified and traditional Chinese both use reasonZH, and every other language
                // uses reasonEN.
                if (Singleton<TextDatabase>.Instance.currentLanguage == Language.zhCN || Singleton<TextDatabase>.Instance.currentLanguage == Language.zhTW)
                {
                    content.text = _m.reasonZH;
                }
                else
                {
                    content.text = _m.reasonEN;
                }
                // System gifts can only be accepted, so their ignore button is hidden.
                ignoreButton.gameObject.SetActive(false);
                break;
            default:
                break;
        }
    }

    
    public void OnAcceptClicked()
    {
        // The friend limit is checked before any state changes. When friendList.Count has reached
        // GlobalSettings.MAX_FRIEND, a friend request only shows the limit message, and the
        // buttons, the list and the loading panel stay untouched.
        if (mInfo.value.type == FriendMessageType.FriendRequest && Singleton<PlayFabManager>.Instance.friendList.Count >= GlobalSettings.MAX_FRIEND)
        {
            Singleton<UIGlobalCanvas>.Instance.ShowLog<UIFriendMessageItem>(Singleton<TextDatabase>.Instance.uielementData.error_friendlimit, this, false, false, false, false, false, null, "confirm", null);
            return;
        }
        
        Singleton<PlayFabManager>.Instance.displayLoadingPanel(true);
        acceptButton.interactable = false;
        ignoreButton.interactable = false;                
        
        // The message is taken out of the shared list up front. The default branch puts it back
        // when no server call is made.
        Singleton<PlayFabManager>.Instance.messageList.Remove(mInfo);
        
        
        switch (mInfo.value.type)
        {
            case FriendMessageType.GiftRequest:
                // Sends the sender's ID and the message ID to acceptGiftRequest. Success animates
                // the row away, and failure re-enables both buttons.
                var requestA = new ExecuteCloudScriptRequest {FunctionName = "acceptGiftRequest", FunctionParameter = new {friendToGetGift = mInfo.value.senderID, messageId = mInfo.mid}, GeneratePlayStreamEvent = true};
                PlayFabClientAPI.ExecuteCloudScript(requestA, result =>
                {
                    StartCoroutine(Hide());
                    Singleton<PlayFabManager>.Instance.hideLoadingPanel();
                    
                }, error =>
                {
                    ignoreButton.interactable = true;
                    acceptButton.interactable = true;
                    Singleton<PlayFabManager>.Instance.hideLoadingPanel();
                });
                break;
            case FriendMessageType.GiftOffer:
                
                var requestB = new ExecuteCloudScriptRequest {FunctionName = "acceptGiftNew", FunctionParameter = new {friendGiftingToMe = mInfo.value.senderID, messageId = mInfo.mid}, GeneratePlayStreamEvent = true};
                
                PlayFabClientAPI.ExecuteCloudScript(requestB, result =>
                {
                    StartCoroutine(Hide());
                    Singleton<PlayFabManager>.Instance.hideLoadingPanel();
                    SingleInstance<UI_RewardPanel>.Instance.resetPanel();
                    
                    // FunctionResult arrives as a parsed object, so PlayFabSimpleJson turns it
                    // back into a JSON string, because JsonUtility only reads strings. The reward
                    // panel was reset just above, so only these rewards are listed.
                    string jj =
                        PlayFabSimpleJson.SerializeObject(result.FunctionResult, null);
                    var aa = JsonUtility.FromJson<UIFriendMessagesPanel.GiftRequestResult>(jj);
                    foreach (var reward in aa.giftList)
                    {
                        SingleInstance<UI_RewardPanel>.Instance.addList(reward, true);
                    }
                    SingleInstance<UI_RewardPanel>.Instance.showPanel();
                    
                    // Virtual currency is fetched again so the balances include the accepted gift.
                    Singleton<PlayFabManager>.Instance.getVirtualCurrency(true);

                }, error =>
                {
                    ignoreButton.interactable = true;
                    acceptButton.interactable = true;
                    Singleton<PlayFabManager>.Instance.hideLoadingPanel();
                });
                break;
            case FriendMessageType.FriendRequest:
                var request = new ExecuteCloudScriptRequest {FunctionName = "acceptFriendRequest", FunctionParameter = new {friendID = mInfo.value.senderID, messageId = mInfo.mid}, GeneratePlayStreamEvent = true};
                PlayFabClientAPI.ExecuteCloudScript(request, result =>
                {
                    // The friend list is reloaded so the new friend appears and friendList.Count
                    // is current for the next limit check.
                    Singleton<PlayFabManager>.Instance.GetFriendsList();
                    Singleton<PlayFabManager>.Instance.hideLoadingPanel();
                    StartCoroutine(Hide());
                }, error =>
                {
                    acceptButton.interactable = true;
                    ignoreButton.interactable = false;
                    Singleton<PlayFabManager>.Instance.hideLoadingPanel();
                });
                break;
            
            case FriendMessageType.SystemGift:
                var requestSS = new ExecuteCloudScriptRequest {FunctionName = "acceptSystemGift", FunctionParameter = new {messageId = mInfo.mid}, GeneratePlayStreamEvent = true};
                PlayFabClientAPI.ExecuteCloudScript(requestSS, result =>
                {
                    Singleton<PlayFabManager>.Instance.hideLoadingPanel();
                    
                    try
                    {
                        // The reply is read as a GenericResponse. A nonzero code, or a reply that
                        // fails to parse, shows the accept-gift error and returns before any
                        // reward is listed or the row is hidden.
                        var _r = JsonUtility.FromJson<GenericResponse>(result.FunctionResult.ToString());
                        if (_r.code != 0)
                        {
                            Singleton<UIGlobalCanvas>.Instance.ShowLog<UIFriendMessageItem>(Singleton<TextDatabase>.Instance.uielementData.error_acceptGift, this, false, false, false, false, false, null, "confirm", null);
                            return;
                        }
                    }
                    catch
                    {
                        Singleton<UIGlobalCanvas>.Instance.ShowLog<UIFriendMessageItem>(Singleton<TextDatabase>.Instance.uielementData.error_acceptGift, this, false, false, false, false, false, null, "confirm", null);
                        return;
                    }
                    
                    
                    
                    // The rewards shown come from the message's own JSON, not from the server
                    // reply. Each gift key is first tried as a virtual currency code. Only when
                    // that gives ItemType.none is it looked up as an item ID in ItemPool, and the
                    // gift's value becomes the amount.
                    var _msg = JsonUtility.FromJson<SystemGiftData>(mInfo.value.content);
                    foreach (var i in _msg.gifts)
                    {
                        var _itemType = PlayFabManager.virtualCurrencyToItemType(i.key);
                        if (_itemType != ItemType.none)
                        {
                            SingleInstance<UI_RewardPanel>.Instance.addList(new Reward(_itemType, i.value));
                        }
                        else
                        {
                            var _item = Singleton<ItemPool>.Instance.ItemIdToReward(i.key);
                            _item.amount = i.value;
                            SingleInstance<UI_RewardPanel>.Instance.addList(_item);
                        }
                    }
                    SingleInstance<UI_RewardPanel>.Instance.showPanel();
                    // Both currency and inventory are reloaded because a system gift can hold
                    // either.
                    Singleton<PlayFabManager>.Instance.getVirtualCurrency(true);
                    Singleton<PlayFabManager>.Instance.getCurrentUserInventory(null);
                    StartCoroutine(Hide());
                }, error =>
                {
                    // The server's error text goes on its own line under the localized message.
                    Singleton<UIGlobalCanvas>.Instance.ShowLog<UIFriendMessageItem>(Singleton<TextDatabase>.Instance.uielementData.error_acceptGift + "\n" + error.Error, this, false, false, false, false, false, null, "confirm", null);
                    acceptButton.interactable = true;
                    Singleton<PlayFabManager>.Instance.hideLoadingPanel();
                });
                break;
            default:
                // Types with no CloudScript action, such as PureText, make no server call. The
                // message goes back into the shared list, and the buttons and loading panel are
                // restored.
                Singleton<PlayFabManager>.Instance.messageList.Add(mInfo);
                acceptButton.interactable = true;
                ignoreButton.interactable = true;
                Singleton<PlayFabManager>.Instance.hideLoadingPanel();
                break;
        }
    }    

    
    public void OnIgnoreClicked()
    {
        acceptButton.interactable = false;
        ignoreButton.interactable = false;

        Singleton<PlayFabManager>.Instance.messageList.Remove(mInfo);
        
        Singleton<PlayFabManager>.Instance.displayLoadingPanel(true);

        // deleteRequest receives only the message ID, whatever the message type.
        var request = new ExecuteCloudScriptRequest {FunctionName = "deleteRequest", FunctionParameter = new {messageId = mInfo.mid}, GeneratePlayStreamEvent = true};
        PlayFabClientAPI.ExecuteCloudScript(request, result =>
        {
            StartCoroutine(Hide());            
            Singleton<PlayFabManager>.Instance.hideLoadingPanel();
        }, error =>
        {
            ignoreButton.interactable = true;
            acceptButton.interactable = true;
            Singleton<PlayFabManager>.Instance.hideLoadingPanel();
        });
    }


    /// <summary>
    /// Each frame multiplies the scale by a factor that starts at 0.9 and drops by 0.03, then the
    /// row is destroyed. From scale 1, x goes 0.9, 0.783, 0.658 and so on, and on the fifteenth
    /// frame 0.0061 × 0.48 ≈ 0.0029 falls below 0.005. The row therefore disappears in 15 frames.
    /// </summary>
    public IEnumerator Hide()
    {
        float _ratio = 0.9f;
        while (gameObject.transform.localScale.x > 0.005f)
        {
            gameObject.transform.localScale *= _ratio;
            _ratio -= 0.03f;
            yield return null;
        }
        Destroy(gameObject);
    }
}
