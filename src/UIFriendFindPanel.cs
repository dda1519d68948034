/*
 * Builds the friend-search panel: finds one player by exact title display name and shows a few
 * suggested players taken from a leaderboard kept on the PlayFabManager singleton. Searches and
 * suggestions both end in ShowFoundUser. It calls the "getTitleInfo" cloud script, reads the reply
 * by position into a FriendInfoResult, and adds a UIFriendFindUserItem under the suggestion or
 * result panel. The pending icon under resultPanel and findButton.interactable are shared by every
 * request, so whichever reply arrives last decides their final state.
 */
using PlayFab;
using PlayFab.ClientModels;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIFriendFindPanel : MonoBehaviour {

    public Text nickname;

    public TMPro.TextMeshProUGUI info;

    public Button findButton;

    public GameObject info_noresult;

    public GameObject resultItemPrefab;

    public Transform resultPanel;
    public Transform suggestionPanel;

    /// <summary>
    /// Upper limit on how many suggested players are shown.
    /// </summary>
    int suggestionCount = 5;
    /// <summary>
    /// Chosen suggestions, keyed by PlayFab ID with the display name as value, matching how
    /// OnEnable passes them to ShowFoundUser.
    /// </summary>
    Dictionary<string, string> suggestionList = new Dictionary<string, string>();

    void OnEnable()
    {
        // Suggestions are sampled only once per component; if nothing was picked, for example
        // because the leaderboard was empty, the next enable tries again.
        if (suggestionList.Count == 0)
        {
            int i = 0;
            foreach (var pair in Singleton<PlayFabManager>.Instance.nearDailyLeaderboardForFriendSuggestion)
            {
                if (suggestionList.Count >= suggestionCount)
                    break;
                // Selection sampling: the chance is slots still needed over entries still unseen.
                // With 8 entries the first is taken at 5/8, then the second at 4/7 if taken or 5/7
                // if not. Once needed equals unseen the chance reaches 1, so exactly min(5, count)
                // entries are picked, in leaderboard order.
                var probability = (float)(suggestionCount - suggestionList.Count) / (float)(Singleton<PlayFabManager>.Instance.nearDailyLeaderboardForFriendSuggestion.Count - i);

                if (Random.Range(0f, 1f) <= probability)
                {
                    suggestionList[pair.Key] = pair.Value;
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.LOW))
                        Debug.Log("<color=#3b93ab>[Friend] </color>" + "Pick friend " + i + " from suggestion list");
                }
                ++i;
            }

            // Each suggestion sends its own cloud-script call, so items appear in whatever order
            // the replies arrive.
            foreach (var pair in suggestionList)
            {
                ShowFoundUser(pair.Key, pair.Value, true);
            }
        }
    }

    void OnDisable()
    {
        // The true argument also finds inactive children, which the normally hidden icon needs;
        // hiding it here keeps a stale spinner from showing when the panel reopens.
        resultPanel.GetComponentInChildren<UIPendingIconPanel>(true).gameObject.SetActive(false);
    }

    public void OnClickFind()
    {
        info_noresult.SetActive(false);
        info_noresult.GetComponent<TMPro.TextMeshProUGUI>().text = Singleton<TextDatabase>.Instance.uielementData.noresult;
        // Disabled until a reply or the empty-input check re-enables it, so a second search can't
        // overlap the first.
        findButton.interactable = false;

        if (nickname.text.Length <= 0)
        {
            info.text = Singleton<TextDatabase>.Instance.uielementData.inputnotvalid;
            findButton.interactable = true;
            return;
        }

        resultPanel.GetComponentInChildren<UIPendingIconPanel>(true).gameObject.SetActive(true);

        // Clears earlier search results but keeps suggested items; without the true argument, only
        // active items are found.
        foreach (var item in resultPanel.GetComponentsInChildren<UIFriendFindUserItem>())
        {
            if (!item.isSuggested)
                Destroy(item.gameObject);
        }

        // Looks up the account whose title display name equals the typed text; the reply callback
        // reads nickname.text again when it arrives.
        GetAccountInfoRequest acctIDReq = new GetAccountInfoRequest { TitleDisplayName = nickname.text };

        PlayFabClientAPI.GetAccountInfo(acctIDReq, (result) =>
        {
            ShowFoundUser(result.AccountInfo.PlayFabId, nickname.text, false);

        }, (error) =>
        {
            // Any failure, including no matching name, hides the info text and shows the no-result
            // message.
            resultPanel.GetComponentInChildren<UIPendingIconPanel>(true).gameObject.SetActive(false);
            info.gameObject.SetActive(false);
            info_noresult.SetActive(true);
            findButton.interactable = true;
        });
    }

    /// <summary>
    /// userID becomes the cloud-script parameter name through the anonymous type. The reply is
    /// expected to be a list whose first four entries are title info, hero data, basic data and
    /// signature; fields for missing entries keep FriendInfoResult's defaults.
    /// </summary>
    void ShowFoundUser(string userID, string displayname, bool isSuggested)
    {
        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest {
            FunctionName = "getTitleInfo",
            FunctionParameter = new
            {
                userID                
            },
            GeneratePlayStreamEvent = true
        };
        PlayFabClientAPI.ExecuteCloudScript(request, (ExecuteCloudScriptResult result) =>
        {
            info.text = string.Empty;
            PlayFabManager.FriendInfoResult friendInfo = new PlayFabManager.FriendInfoResult();


            System.Collections.IEnumerable fr;
            try
            {
                // An "as" cast returns null instead of throwing, so a non-list result is caught by
                // the null check below.
                fr = result.FunctionResult as System.Collections.IEnumerable;
            }
            catch (System.Exception e)
            {
                return;
            }
            // A reply that is not a list ends the request with no item and the controls restored.
            if (fr == null)
            {
                resultPanel.GetComponentInChildren<UIPendingIconPanel>(true).gameObject.SetActive(false);
                findButton.interactable = true;
                return;
            }

            int ix = 0;
            foreach (object ob in fr)
            {
                if (ix == 0)//titleDisplayName
                {
                    // The first entry is turned back into a JSON string, not parsed, and stored as
                    // is.
                    friendInfo.titleInfo = PlayFab.Json.JsonWrapper.SerializeObject(ob);
                }
                else if (ix == 1)//hero
                {
                    try
                    {
                        // A non-object entry makes this cast throw, so the catch substitutes empty
                        // hero data; a missing "Value" key leaves heroData at its default.
                        PlayFab.Json.JsonObject jsonResult = (PlayFab.Json.JsonObject)ob;
                        object herosMetaDataJson = null;
                        if (jsonResult.TryGetValue("Value", out herosMetaDataJson))
                        {
                            // The "Value" payload is turned into text and then deserialized.
                            friendInfo.heroData = JsonIO.Deserialization<PlayerSave.HerosData>(herosMetaDataJson.ToString());
                        }
                    }
                    catch (System.Exception e)
                    {
                        friendInfo.heroData = new PlayerSave.HerosData();
                        Debug.LogError(e.Message);
                    }
                } else if (ix == 2)//basic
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
                        Debug.LogError(e.Message);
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
            // Suggestion replies also run this, so loading suggestions can re-enable the find
            // button.
            resultPanel.GetComponentInChildren<UIPendingIconPanel>(true).gameObject.SetActive(false);

            findButton.interactable = true;
            GameObject _btnObj = Instantiate(resultItemPrefab);
            // Passing false keeps the prefab's local layout instead of its world position.
            _btnObj.transform.SetParent(isSuggested ? suggestionPanel : resultPanel, false);
            _btnObj.GetComponent<UIFriendFindUserItem>().Init(displayname, userID, isSuggested, friendInfo);

            // Suggestions stack in arrival order, and a new search result goes to the top.
            if (isSuggested)
                _btnObj.transform.SetAsLastSibling();
            else
                _btnObj.transform.SetAsFirstSibling();

        },
        (error) =>
        {
            resultPanel.GetComponentInChildren<UIPendingIconPanel>(true).gameObject.SetActive(false);
            info.gameObject.SetActive(false);
            info_noresult.SetActive(true);
            findButton.interactable = true;
        });
    }
}
