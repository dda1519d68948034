using PlayFab.ClientModels;
using PlayFab.Json;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIFriendListItemCatfishBalls : MonoBehaviour {

    public Text username;

    [HideInInspector]
    private UIFriendPersonalPage.customTitleInfo titleInfo;

    void OnEnable()
    {
        // The name is reapplied on each enable, so it follows the current text-database value.
        username.text = Singleton<TextDatabase>.Instance.uielementData.fakefriendname;
    }

    public void OnClickShowPersonalPage(Button btn)
    {
        btn.interactable = false;
        // LastLogin is the local device time as a string, and the object is serialized the same
        // way the cloud-script title info is stored.
        titleInfo = new UIFriendPersonalPage.customTitleInfo
        {
            DisplayName = Singleton<TextDatabase>.Instance.uielementData.fakefriendname,
            LastLogin = System.DateTime.Now.ToString(),
            Origination = "Organic"
        };
        PlayFabManager.FriendInfoResult friendInfo = new PlayFabManager.FriendInfoResult();
        friendInfo.titleInfo = PlayFab.Json.JsonWrapper.SerializeObject(titleInfo);
        string playerInfoEquipment = string.Empty;
        // The same out variable is reused for both lookups, and each one overwrites it.
        if (Singleton<PlayFabManager>.Instance.playfabTitleData.TryGetValue("CatfishBallsHero", out playerInfoEquipment))
        {
            friendInfo.heroData = JsonIO.Deserialization<PlayerSave.HerosData>(playerInfoEquipment);
        }
        else
        {
            friendInfo.heroData = new PlayerSave.HerosData();
        }
        if (Singleton<PlayFabManager>.Instance.playfabTitleData.TryGetValue("CatfishBallsBasic", out playerInfoEquipment))
        {
            friendInfo.basicData = JsonIO.Deserialization<PlayerSave.BasicData>(playerInfoEquipment);
        }
        else
        {
            friendInfo.basicData = new PlayerSave.BasicData();
        }
        friendInfo.signature = Singleton<TextDatabase>.Instance.uielementData.fakefriendsig;

        SingleInstance<UI_CanvasOverlay>.Instance.UIFriendPersonalPage.playfabID = "0000000000000000";
        // The personal page opens with the fixed ID set above.
        SingleInstance<UI_CanvasOverlay>.Instance.UIFriendPersonalPage.InitPersonalPage(friendInfo, true);
        StartCoroutine(EnableButton(btn));

        // Hidden after the page is set up, so no remove option is offered for this entry.
        SingleInstance<UI_CanvasOverlay>.Instance.UIFriendPersonalPage.removeButton.gameObject.SetActive(false);

    }

    /// <summary>
    /// Waits for the page to open and then close before re-enabling the button.
    /// </summary>
    IEnumerator EnableButton(Button btn)
    {
        yield return new WaitUntil(() => SingleInstance<UI_CanvasOverlay>.Instance.UIFriendPersonalPage.isShowing);
        yield return new WaitWhile(() => SingleInstance<UI_CanvasOverlay>.Instance.UIFriendPersonalPage.isShowing);
        btn.interactable = true;
    }
}
