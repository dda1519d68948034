/*
 * Builds and refreshes the friend message list and handles the accept-all and ignore-all buttons.
 * A refresh asks PlayFabManager for messages and subscribes to OnRetrievedMessageList. The handler
 * unsubscribes, clears old rows and creates a UIFriendMessageItem for each entry in
 * PlayFabManager.messageList. Refreshes come from enabling the panel, from a pull-down followed by
 * release, and from accept-all and ignore-all replies. Two helpers at the end roll a random gift
 * and map gift types to rewards.
 */
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;
using UnityEngine;
using UnityEngine.UI;

public class UIFriendMessagesPanel : MonoBehaviour
{
    public GameObject messageListItemPrefab;
    public Transform listPanel;
    public Text msgExpire;

    /// <summary>
    /// Shape of the JSON returned by the accept CloudScript functions, which UIFriendMessageItem
    /// also uses for gift offers. It is serializable so that JsonUtility can fill giftList.
    /// </summary>
    [System.Serializable]
    public struct GiftRequestResult      
    {
        public int code;
        public string msg;
        public List<Reward> giftList;
    }
    
    /// <summary>
    /// Created on first use by OpenAGift and appended to on every call.
    /// </summary>
    private List<Reward> giftList;

    void OnEnable()
    {        
        msgExpire.text = Singleton<TextDatabase>.Instance.uielementData.msgExpire;
        RefreshMessageList();
    }

    public void RefreshMessageList()
    {
        Singleton<PlayFabManager>.Instance.GetMessageList();
        // The handler removes itself when it fires, so each refresh adds one subscription that
        // lasts for one delivery.
        PlayFabManager.OnRetrievedMessageList += OnRetrieveMessageList;
    }

    /// <summary>
    /// Time.time at which the last list arrived. Together with mininterval it keeps pull-to-refresh
    /// from firing again within 3 seconds.
    /// </summary>
    private float lastRefreshTime = 0;
    private float mininterval = 3.0f;
    
    private bool refreshable = false;
    /// <summary>
    /// Called while the list is dragged. It only marks the panel when its local y is below -200,
    /// and Update does the refresh on release.
    /// </summary>
    public void OnPullDown(Vector2 pos)
    {
        if (((RectTransform)transform).localPosition.y < -200)
        {                       
            refreshable = true;
        }
    }

    private void Update()
    {
        // A refresh needs a marked pull, a release of mouse button 0, and more than 3 seconds
        // since the last list arrived. For example, if the list arrived at 10.0 s, a release at
        // 12.5 s is ignored and refreshable stays true, so a release at 13.1 s refreshes.
        if (refreshable && Input.GetMouseButtonUp(0) && Time.time - lastRefreshTime > mininterval)
        {
            refreshable = false;
            RefreshMessageList();
        }
    }
    
    private void OnRetrieveMessageList()
    {
        PlayFabManager.OnRetrievedMessageList -= OnRetrieveMessageList;
        
        var messageList = Singleton<PlayFabManager>.Instance.messageList;
        lastRefreshTime = Time.time;
        
        foreach (Transform child in listPanel)
        {
            // Only untagged rows without a UIFriendMessageItemFake component are destroyed. Tagged
            // children and fake rows survive every refresh.
            if (child.tag == "Untagged" && child.GetComponent<UIFriendMessageItemFake>() == null)
            {            
                Destroy(child.gameObject);
            }
        }
        

        foreach (var mi in messageList)
        {
            var _mainView = Instantiate(messageListItemPrefab);
            _mainView.transform.SetParent(listPanel, false);
            // Each new row moves to the top, so rows appear in reverse list order and the last
            // message is shown first.
            _mainView.transform.SetAsFirstSibling();
            var _item = _mainView.GetComponent<UIFriendMessageItem>();
            _item.Init(mi);
        }
    }    
    
    public void OnAcceptAllClicked(Button btn)
    {
        btn.interactable = false;
        Singleton<PlayFabManager>.Instance.displayLoadingPanel(true);
        
        // One CloudScript call accepts everything. Its reply is serialized back to JSON and read
        // as GiftRequestResult to fill the reward panel. Success re-enables the button and
        // refreshes the list and currency, while a reply that fails to parse shows the accept-gift
        // error.
        var requestA = new ExecuteCloudScriptRequest {FunctionName = "acceptAllFriendMessagesNew", GeneratePlayStreamEvent = true};
        PlayFabClientAPI.ExecuteCloudScript(requestA, result =>
        {          
            try
            {
                Singleton<PlayFabManager>.Instance.hideLoadingPanel();
                SingleInstance<UI_RewardPanel>.Instance.resetPanel();
            
                string jj =
                    PlayFabSimpleJson.SerializeObject(result.FunctionResult, null);
                var aa = JsonUtility.FromJson<GiftRequestResult>(jj);
                foreach (var reward in aa.giftList)
                {
                    SingleInstance<UI_RewardPanel>.Instance.addList(reward,true);
                }
                SingleInstance<UI_RewardPanel>.Instance.showPanelWithoutCompress();
            
                btn.interactable = true;
                RefreshMessageList();
            
                Singleton<PlayFabManager>.Instance.getVirtualCurrency(true);
            }
            catch
            {
                Singleton<UIGlobalCanvas>.Instance.ShowLog<UIFriendMessagesPanel>(Singleton<TextDatabase>.Instance.uielementData.error_acceptGift, this, false, false, false, false, false, null, "confirm", null);
            }
            
        }, error =>
        {  
            // On a server error the list is refreshed and the error text is shown under the
            // localized message.
            RefreshMessageList();
            Singleton<PlayFabManager>.Instance.hideLoadingPanel();
            Singleton<UIGlobalCanvas>.Instance.ShowLog<UIFriendMessagesPanel>(Singleton<TextDatabase>.Instance.uielementData.error_acceptGift + "\n" + error.Error, this, false, false, false, false, false, null, "confirm", null);
            btn.interactable = true;
        });        
    }
    
    /// <summary>
    /// Inventory callback: it hides the loading panel and shows the inventory error when the
    /// request failed.
    /// </summary>
    private void OnGetCurrentUserInventory(bool success)
    {
        Singleton<PlayFabManager>.Instance.hideLoadingPanel();
        if (!success)
        {
            Singleton<UIGlobalCanvas>.Instance.ShowLog<UIFriendMessagesPanel>(Singleton<TextDatabase>.Instance.uielementData.error_getInventory, this, false, true, false, false, false, null, "confirm", null);
        }
    }


    public void OnIgnoreAllClicked(Button btn)
    {
        btn.interactable = false;
        
        // Unlike accept-all, this shows no loading panel. Success refreshes the list, and failure
        // re-enables the button.
        var requestA = new ExecuteCloudScriptRequest {FunctionName = "deleteAllMessages", GeneratePlayStreamEvent = true};
        PlayFabClientAPI.ExecuteCloudScript(requestA, result =>
        {           
            RefreshMessageList();
        }, error =>
        {
            btn.interactable = true;
        });
    }
    
    
    
    /// <summary>
    /// Rolls a float in [0, 100] and picks a gift by cumulative thresholds. The odds are gold 68 at
    /// 42%, 168 at 20%, 268 at 10%, 668 at 5% and 1888 at 2%; gems 1 at 5%, 2 at 2%, 3 at 1% and 5
    /// at 1%; vitality 2 at 10% and 4 at 2%. For example, a roll of 85.3 fails &lt; 84 and passes
    /// &lt; 86, giving 2 gems.
    /// </summary>
    public FriendMessageType OpenAGift()
    {
        FriendMessageType _m = FriendMessageType.PureText;
        if (giftList == null)
        {
            giftList = new List<Reward>();
        }

        var _rdm = Random.Range(0.0f, 100.0f);
        
        if (_rdm < 42)
        {
            _m = FriendMessageType.gold68;
            giftList.Add(new Reward(ItemType.gold, 68));
        }
        else if (_rdm < 62)
        {
            _m = FriendMessageType.gold168;
            giftList.Add(new Reward(ItemType.gold, 168));
        }
        else if (_rdm < 72)
        {
            _m = FriendMessageType.gold268;
            giftList.Add(new Reward(ItemType.gold, 268));
        }
        else if (_rdm < 77)
        {
            _m = FriendMessageType.gold668;
            giftList.Add(new Reward(ItemType.gold, 668));
        }  else if (_rdm < 79)
        {
            _m = FriendMessageType.gold1888;
            giftList.Add(new Reward(ItemType.gold, 1888));
        }          
        else if (_rdm < 84)
        {
            _m = FriendMessageType.gem1;
            giftList.Add(new Reward(ItemType.gems, 1));
        }
        else if (_rdm < 86)
        {
            _m = FriendMessageType.gem2;
            giftList.Add(new Reward(ItemType.gems, 2));
        }
        else if (_rdm < 87)
        {
            _m = FriendMessageType.gem3;
            giftList.Add(new Reward(ItemType.gems, 3));
        }
        else if (_rdm < 88)
        {
            _m = FriendMessageType.gem5;
            giftList.Add(new Reward(ItemType.gems, 5));
        }
        else if (_rdm < 98)
        {
            _m = FriendMessageType.vt2;
            giftList.Add(new Reward(ItemType.vitality, 2));
        }
        else if (_rdm <= 100)
        {
            _m = FriendMessageType.vt4;
            giftList.Add(new Reward(ItemType.vitality, 4));
        }
        return _m;
    }
    
    
    /// <summary>
    /// Maps a gift type to the same item and amount that OpenAGift uses. Any other type, such as a
    /// message kind, falls through and returns the Reward exactly as new Reward() built it.
    /// </summary>
    public Reward GiftToReward(FriendMessageType gift)
    {
        Reward r = new Reward();
        switch (gift)
        {
            case FriendMessageType.gold68:
                r.myRewardType = ItemType.gold;
                r.amount = 68;
                break;
            case FriendMessageType.gold168:
                r.myRewardType = ItemType.gold;
                r.amount = 168;
                break;
            case FriendMessageType.gold268:
                r.myRewardType = ItemType.gold;
                r.amount = 268;
                break;
            case FriendMessageType.gold668:
                r.myRewardType = ItemType.gold;
                r.amount = 668;
                break;
            case FriendMessageType.gold1888:
                r.myRewardType = ItemType.gold;
                r.amount = 1888;
                break;
            case FriendMessageType.gem1:
                r.myRewardType = ItemType.gems;
                r.amount = 1;
                break;
            case FriendMessageType.gem2:
                r.myRewardType = ItemType.gems;
                r.amount = 2;
                break;
            case FriendMessageType.gem3:
                r.myRewardType = ItemType.gems;
                r.amount = 3;
                break;
            case FriendMessageType.gem5:
                r.myRewardType = ItemType.gems;
                r.amount = 5;
                break;
            case FriendMessageType.vt2:
                r.myRewardType = ItemType.vitality;
                r.amount = 2;
                break;
            case FriendMessageType.vt4:
                r.myRewardType = ItemType.vitality;
                r.amount = 4;
                break;
        }        
        return r;
    }
}
