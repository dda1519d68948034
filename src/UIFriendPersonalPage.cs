/*
 * Fills and shows a page about another player from a friend-info result. The page shows the
 * player's name, how long ago they last logged in, three stored statistics, a signature, honor
 * badges and a row of hero icons. A caller sets playfabID and then calls InitPersonalPage, which
 * stores the result in private fields, clears the old hero icons and runs ProcessInfo and
 * InitBadgeGroup. ProcessInfo reads those stored fields, so they must be set before it runs.
 * Friends get communication buttons that call cloud script functions keyed by playfabID. The send
 * button's grey level and interactable flag are kept in step across initialization, sending,
 * failure and hiding.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using PlayFab;
using PlayFab.ClientModels;
using TMPro;
using PlayFab.Json;

public class UIFriendPersonalPage : UI_Panel {

    public bool isShowing = false;
    public bool isFriend = false; //did I click a friend?
    public Image avatar; //may never have this

    public Text username;
    public Text origin;
    public Text lastLoginText;
    public TextMeshProUGUI survivalCount;
    public TextMeshProUGUI survivalScore;
    public TextMeshProUGUI zombieCount;
    public Text signature;

    public Button leftArrow;
    public Button rightArrow;

    public Button sendButton;
    public Button removeButton;

    public Text unfriendText;

    public Transform battleDeck;
    public GameObject heroButtonPrefab;

    public GameObject comButtons;

    public Vector3 horizontalOffset;

    /// <summary>
    /// Must be set by the caller before InitPersonalPage. It decides the send button state and
    /// which badges load, and it is the parameter of every cloud script call here.
    /// </summary>
    [HideInInspector]
    public string playfabID;


    [Header("Badge")]
    public Transform badgeParent;
    public GameObject badgePrefab;
    private customTitleInfo titleInfo;

    private PlayerSave.HerosData heroData;
    private PlayerSave.BasicData basicData;
    private PlayerProfileModel friendProfile;
    private string sigStr;
    private int heroIconIndex = 0; //when view more than 3 heroes, this is the current last hero's index
    /// <summary>
    /// Counts the whole hero list, including borrowed and skipped entries. Above 3, the right arrow
    /// is enabled.
    /// </summary>
    private int maxHeroCount;

    /// <summary>
    /// Filled in Awake. Every change to sendButton.interactable here is paired with setting these
    /// to 1 (greyed, when disabling) or 0 (when enabling).
    /// </summary>
    private UIToggleImageGreyScale[] sendBtnToggleGreyScales;

    /// <summary>
    /// Shape that the friend result's titleInfo JSON string is deserialized into. Only DisplayName
    /// and Origination are read on this page.
    /// </summary>
    public struct customTitleInfo
    {
        public string DisplayName;
        public string Origination;
        public string Created;
        public string LastLogin;
        public string FirstLogin;

        public bool isBanned;
    }

    private void OnEnable()
    {

    }

    private void Awake()
    {
        // Cached in Awake so the toggles exist before InitPersonalPage or hidePanel iterates them.
        sendBtnToggleGreyScales = sendButton.GetComponentsInChildren<UIToggleImageGreyScale>();
    }

    public void Start () {
		// Adds this page's object to the ArkPanelsHandler's preventMovementList once, at Start.
		SingleInstance<MapCanvas>.Instance.ArkPanelsHandler.preventMovementList.Add(gameObject);
    }

    //let my UIFriendPanel handle me since same instance
    public void InitPersonalPage(PlayFabManager.FriendInfoResult friendInfo, bool _isFriend, PlayerProfileModel _friendProfile = null){
        // playfabID is read below to check today's sent list and to load badges, so it must
        // already hold this player's ID.
        isFriend = _isFriend;
        if(isFriend){ //if I'm a friend
            comButtons.SetActive(true);
            PlayerSave.BasicData saveBasic = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData;
            // Sending is blocked when a gift already went to everyone today or this ID is in
            // sentFriends. For example, an ID already in sentFriends greys and disables the
            // button.
            if(saveBasic.sentAllToday || saveBasic.sentFriends.Contains(playfabID)){
                foreach (var item in sendBtnToggleGreyScales)
                {
                    item.SetGreyScale(1.0f);
                }
                sendButton.interactable = false;
            }else{
                foreach (var item in sendBtnToggleGreyScales)
                {
                    item.SetGreyScale(0.0f);
                }
                sendButton.interactable = true;
            }
            unfriendText.text = Singleton<TextDatabase>.Instance.uielementData.unfriend;
        }else{
            comButtons.SetActive(false);
        }
        // Stored into fields before ProcessInfo runs, because ProcessInfo reads these fields
        // instead of taking parameters.
        titleInfo = JsonIO.Deserialization<UIFriendPersonalPage.customTitleInfo>(friendInfo.titleInfo);
        heroData = friendInfo.heroData;
        basicData = friendInfo.basicData;
        sigStr = friendInfo.signature;
        friendProfile = _friendProfile;

        // Removes hero icons left from a previously viewed player, walking from the last child
        // down, before ProcessInfo adds new ones.
        for (int i = battleDeck.childCount - 1; i >= 0; i--)
        {
            Destroy(battleDeck.GetChild(i).gameObject);
        }

        //destroy heros and instantiate

        ProcessInfo(Singleton<PlayFabManager>.Instance.currentServerTime);
        InitBadgeGroup(playfabID);
    }

    private void ProcessInfo(TimeSpan now){

        string originStr = Singleton<TextDatabase>.Instance.uielementData.organicfriend;
        string lastLogin = Singleton<TextDatabase>.Instance.uielementData.lastLogInTime;

        // Any origin other than Organic becomes the origin name followed by the friend label.
        if(!titleInfo.Origination.Equals("Organic")){
            originStr = titleInfo.Origination + " " + Singleton<TextDatabase>.Instance.uielementData.friend;
        }

        if(friendProfile != null && friendProfile.LastLogin != null){
            // Both times become spans since the Unix epoch so they can be subtracted from
            // currentServerTime, which is a TimeSpan. A non-positive span falls back to the
            // account creation time.
            TimeSpan nowsince1970 = (TimeSpan)(friendProfile.LastLogin - new DateTime(1970,1,1));
            if(nowsince1970 <= TimeSpan.Zero){
                nowsince1970 = (TimeSpan)(friendProfile.Created - new DateTime(1970,1,1));
            }
            var diff = Singleton<PlayFabManager>.Instance.currentServerTime - nowsince1970;


            // Picks the first unit whose limit the gap is under, truncating to a whole number. For
            // example, 150 minutes fails the minute test, passes the hour test and appends 2 with
            // hoursAgo; 45 days appends >30 with daysAgo.
            if(diff.TotalSeconds < 60){
                lastLogin += Singleton<TextDatabase>.Instance.uielementData.justNow;
            }else if(diff.TotalMinutes < 60){
                lastLogin += (int)diff.TotalMinutes + Singleton<TextDatabase>.Instance.uielementData.minsAgo;
            }else if(diff.TotalHours < 24){
                lastLogin += (int)diff.TotalHours + Singleton<TextDatabase>.Instance.uielementData.hoursAgo;
            }else if(diff.TotalDays < 30){
                lastLogin += (int)diff.TotalDays + Singleton<TextDatabase>.Instance.uielementData.daysAgo;
            }else{
                lastLogin += ">30" + Singleton<TextDatabase>.Instance.uielementData.daysAgo;
            }

        }else{
            // With no profile or no LastLogin, the text is blank, including the label.
            lastLogin = string.Empty;
        }

        username.text = titleInfo.DisplayName;
        origin.text = string.Empty;
        lastLoginText.text = lastLogin;

        if(heroData != null){
            var heroList = heroData.heros;
            maxHeroCount = heroList.Count;
            if(maxHeroCount > 3){
                rightArrow.interactable = true;
            }else{
                rightArrow.interactable = false;
            }

            // Each remaining hero gets an icon under battleDeck. SetParent with false keeps the
            // prefab's local layout instead of its world position.
            foreach (var hero in heroList)
            {
                //skip borrowed and skip borrowing hero
                if(hero.isBorrowed) { 
					continue; 
				}
				if(hero.id == 10000){
					continue; //dont show borrowingHero ID which is 10000
				}
                
                var h = Instantiate(heroButtonPrefab);
                h.transform.SetParent(battleDeck, false);
                h.GetComponent<UIPersonalPageHeroIcon>().Init(hero);
                // Passed on so the hero's info panel offers borrowing only when viewing a friend.
                h.GetComponent<UIPersonalPageHeroIcon>().isFriend = isFriend;
            }
        }


        // Only these three statistic names are mapped. A field whose statistic is absent from the
        // list keeps whatever text it already had.
        foreach (var statistic in basicData.savedStatistics)
        {
            switch (statistic.statisticName)
            {
                case Statistics.trackedStatistic.Zombie_Score:
                    survivalCount.text = statistic.value.ToString();
                    break;
                case Statistics.trackedStatistic.S_Highest_Survival_Score:
                    survivalScore.text = statistic.value.ToString();
                    break;
                case Statistics.trackedStatistic.S_Zombies_Killed:
                    zombieCount.text = statistic.value.ToString();
                    break;                                                         
            }
        }

        signature.text = sigStr;

        // Shown only after every field is filled; isShowing mirrors the panel's visibility.
        base.showPanel();
        isShowing = true;
    }

    //clicking gift, sos, requestGift, and gotGift
    public void OnComClicked(string fName){
		
		// Every function except sendGiftRequest disables the send button, but without greying it.
		if(fName.Equals("sendGiftRequest")){
			
		}else{
			sendButton.interactable = false;
		}
		
        if(!playfabID.Equals("0000000000000000")){ //not example player
			ExecuteCloudScriptRequest r = new ExecuteCloudScriptRequest ();
			r.FunctionName = fName;
			// The anonymous object becomes the cloud script's arguments, carrying the target
			// player's ID.
			r.FunctionParameter = new { playfabID = playfabID };

			r.GeneratePlayStreamEvent = true;
			PlayFabClientAPI.ExecuteCloudScript(r, result => 
            {

			}, error => {

			});            
        }
    }


    public void OnSendClicked(){
		// The first send of either kind marks the gift step of the tutorial as done.
		if(!Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.hasSentGotGift){
			Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.hasSentGotGift = true;
		}
		
		// Greyed and disabled before the request so a second click cannot send again. Success
		// records the ID in sentFriends, which InitPersonalPage checks next time; failure restores
		// the button.
		foreach (var item in sendBtnToggleGreyScales)
		{
			item.SetGreyScale(1.0f);
		}
		sendButton.interactable = false;
        if(!playfabID.Equals("0000000000000000")){ //not example player
			ExecuteCloudScriptRequest r = new ExecuteCloudScriptRequest ();
			r.FunctionName = "sendGift";
			r.FunctionParameter = new { playfabID = playfabID };

			r.GeneratePlayStreamEvent = true;
			PlayFabClientAPI.ExecuteCloudScript(r, result => 
            {
                Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.sentFriends.Add(playfabID);

			}, error => {
                
				foreach (var item in sendBtnToggleGreyScales)
				{
					item.SetGreyScale(0.0f);
				}
				sendButton.interactable = true;
			});            
        }
    }

    /// <summary>
    /// Slides the deck by one horizontalOffset over 0.5 seconds, relative to its current position,
    /// so repeated clicks add up.
    /// </summary>
    public void OnLeftArrowClicked(){
        iTween.MoveAdd(battleDeck.gameObject, horizontalOffset, 0.5f);
    }

    

    public void OnRightArrowClicked(){
        iTween.MoveAdd(battleDeck.gameObject, -1.0f * horizontalOffset, 0.5f);
	}

    /// <summary>
    /// The remove button is disabled while deleteFriend runs. On success the page hides, then the
    /// passed object's UIFriendPanel component refreshes its list; both outcomes re-enable the
    /// button.
    /// </summary>
    public void OnUnfriendClicked(GameObject UIFriendPanel){
        removeButton.interactable = false;
        ExecuteCloudScriptRequest r = new ExecuteCloudScriptRequest ();
        r.FunctionName = "deleteFriend";
        r.FunctionParameter = new { playfabID = playfabID };

        r.GeneratePlayStreamEvent = true;
        PlayFabClientAPI.ExecuteCloudScript(r, result => 
        { 
        	hidePanel();
            removeButton.interactable = true;
			//update UIFriendPanel after hiding 
			UIFriendPanel.GetComponent<UIFriendPanel>().RefreshFriendList();
        }, error => {
            removeButton.interactable = true;
        });
    }

    
    public void InitBadgeGroup(string playerID)
    {
        // Clears the previous player's badges first, so the row is empty when the manager reports
        // none.
        foreach (Transform oldBadge in this.badgeParent)
        {
            Destroy(oldBadge.gameObject);
        }
        if (Singleton<GlobalGameController>.Instance.CurrentHonorBadgeManager.GetBadgeAmountOfPlayer(playerID) <= 0)
        {
            return;
        }
        var badges = Singleton<GlobalGameController>.Instance.CurrentHonorBadgeManager.GetBadgesOfPlayer(playerID);
        foreach(var badge in badges)
        {
            GameObject badgeGO = Instantiate(badgePrefab, badgeParent);
            UI_LootTemplate lootTemp = badgeGO.GetComponent<UI_LootTemplate>();
            // A prefab without UI_LootTemplate is still instantiated but shows no icon or tooltip.
            if (lootTemp != null)
            {
                lootTemp.setIconAndTooltipOnly(Singleton<GlobalGameController>.Instance.GetIcon(badge), Singleton<GlobalGameController>.Instance.CurrentHonorBadgeManager.GetBadgeDescription(badge));
                lootTemp.bgImage.enabled = false; // Remove background image
            }
        }

    }

	public void hidePanel(){
		// Resets the send button to ungreyed and interactable on every hide, including after
		// unfriending; InitPersonalPage then greys it again if needed.
		foreach (var item in sendBtnToggleGreyScales)
		{
			item.SetGreyScale(0.0f);
		}
		sendButton.interactable = true; 

        base.hidePanel();
        isShowing = false;
    }

}
