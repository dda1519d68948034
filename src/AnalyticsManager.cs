/*
 * Records gameplay, purchase, video and tutorial events and forwards them to Unity Analytics as
 * named events, each with a dictionary of parameters. Every event method builds its parameters and
 * hands them to sendValues. sendValues first logs the event time into a rolling one-hour list kept
 * on the player's metaInfo, then either calls Analytics.CustomEvent or, when sending is off, takes
 * the debug path. Tutorial events are sent at most once each: AnalyticToggle entries record which
 * event names have fired, are saved to metaInfo after each change, and are reloaded from it once
 * player data exists after Awake. Most methods read shared state through
 * Singleton<GlobalGameController>, so they need a loaded current player.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;

public class AnalyticsManager : MonoBehaviour
{
    /// <summary>
    /// Toggle entries keyed by event name; an entry with status true marks a tutorial event as
    /// already sent. loadMetaInfo rebuilds the list and saveMetaInfo writes it back.
    /// </summary>
    public static List<AnalyticToggle> analyticToggleList = new List<AnalyticToggle>();
    /// <summary>
    /// Read through sendAnalytics. Only setAsDeveloper sets it to false here, which sends every
    /// later event down the debug path in sendValues.
    /// </summary>
    public static bool shouldSendAnalytics = true;
    /// <summary>
    /// These are exclusive bounds for largestLevelID: a finished level id counts only if it is
    /// strictly above minimumID and strictly below maximumID, so with 0 and 200 the ids 1 to 199
    /// count.
    /// </summary>
    public static int minimumID = 0;
    public static int maximumID = 200;
    /// <summary>
    /// Set by the first read of sendAnalytics, so the "Player" user id is assigned once per run.
    /// </summary>
    public static bool hasSentID = false;
    private static bool showDebugInfo = true;

    /// <summary>
    /// The explicit values from 20000 do not overlap the values of the two tutorial enums, which
    /// run from 0 and use 10000 for unknown.
    /// </summary>
    public enum loginFunnelEvent
    {
        Login_Start = 20002,             // 20002
        Login_Success = 20003,           // 20003 
        Login_LoadMapOrBattle = 20004,
        Login_unknown = 20000
    }
    public enum socialMediaType
    {
        facebook
    }
    public enum demographics
    {
        developer,
        betaTester,
        publisher,
        tester,
        player
    }
    /// <summary>
    /// Members take consecutive values from 0, and the trailing comments mark where each group
    /// starts. Each value is sent as TutorialID, so inserting or reordering a member shifts the ids
    /// of every later member. Member names are also stored in metaInfo by saveMetaInfo, and
    /// loadMetaInfo skips a saved name that no longer matches a member.
    /// </summary>
    public enum tutorialFunnelEvent {
	    P_LoadStage,            // 0
        P_ShootBall,
        P_Wave1,
        P_Wave2,
        P_Twins,
        P_BoyDeath,
        P_Blackhole,
        P_Blackscreen,

        L1_Stage1Start,         // 8
        L1_Stage1End,
        L1_TutorialDone,

        I12_ReturnToMap,        // 11
        I12_PressMapButton,
        I12_PrebattleFight,

        L2_Stage1Start,         // 14
        L2_Stage1End,
        L2_Stage2End,
        L2_Stage3End,

        L2_Postbattle,          // 18

        I23_OpenGacha,          // 19
        I23_EquipSkill,
        I23_PrebattleFight,

        L3_Stage1Start,         // 22
        L3_Stage1End,
        L3_Stage2End,
        L3_Stage3End,
        L3_RecruitBear,
        L3_PostBattle,          // 27

        I34_ReturnToMap,        // 28
        I34_AddBearToDeck,
        I34_PrebattleFight,

        L4_Stage1Start,         // 31
        L4_Stage1End,
        L4_Icewall,
        L4_Stage2End,
        L4_DrawCircleWall,
        L4_Stage3End,
        L4_PostBattle,          // 37

        I45_ReturnToMap,        // 38
        I45_OpenGacha,
        I45_EquipPassive,
        I45_PressPreBattle,
        I45_PrebattleFight,

        L5_Stage1Start,         // 43
        L5_Stage1End,
        L5_Stage2End,
        L5_PostBattle,          // 46

        I56_ReturnToMap,        // 47
        I56_Bundle, 
        I56_PrebattleFight,

        L6_Stage1Start,         // 50
        L6_Stage1End,
        L6_Stage2End,
        L6_RecruitClown,
        L6_PostBattle,          // 54

        I67_ReturnToMap,        // 55
        I67_AddClown,
        I67_PrebattleFight,

        L7_Stage1Start,         // 58
        L7_Stage1End,
        L7_Stage2End,
        L7_Stage3End,
        L7_PostBattle,          // 62
        
        /// <summary>
        /// Returned by parseFunnelEvent for any string that is not a member name.
        /// </summary>
        unknown = 10000
    }
    /// <summary>
    /// Its values 0 to 4 overlap the funnel ids, so in the sent data only TutorialType ("Trigger"
    /// versus "Funnel") tells the two kinds apart.
    /// </summary>
    public enum tutorialTriggerEvent
    {
        Opt_BallDrop,           // 0
        Opt_FireSlashGacha,
        Opt_EquipFireSlash,
        Opt_CheckSkillMeteor,
        Opt_DrinkXpPotion,      // 4

        unknown = 10000
    }
    public enum milestoneType
    {
        evolveHero,
        heroLevel,
        eventLimit
    }

    /// <summary>
    /// Player data may not exist yet when this component wakes, so the saved toggles are loaded by
    /// a coroutine that waits for them.
    /// </summary>
    public void Awake()
    {
        StartCoroutine(loadCoroutine());
    }

    /// <summary>
    /// The first read sets the user id to "Player" through setAsPlayer. A setAsDeveloper or
    /// setAsCustom call made before that first read has its user id replaced, while
    /// shouldSendAnalytics keeps whatever value it was given.
    /// </summary>
    public static bool sendAnalytics
    {
        get
        {
            if(hasSentID == false)
            {
                hasSentID = true;
                setAsPlayer();
            }
            return shouldSendAnalytics;
        }
    }

    /// <summary>
    /// Gives "PlayFabId,version", two comma-separated fields. It needs the PlayFabManager singleton
    /// to exist.
    /// </summary>
    public static string getVersion
    {
        get
        {
            return Singleton<PlayFabManager>.Instance.PlayFabId + "," + Application.version;
        }
    }

    /// <summary>
    /// Keeps the leading comma, so the value still splits into two fields with the first one empty.
    /// </summary>
    public static string getVersionNoPlayFabId
    {
        get
        {
            return  "," + Application.version;
        }
    }

    /// <summary>
    /// True until completedTutorialAnalytics is set, which pressContinueTutorial does after the
    /// level 7 post-battle event. Every tutorial trigger method and every checkToggleState overload
    /// test this.
    /// </summary>
    public static bool isInTutorialMode
    {
        get
        {
            return !Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.completedTutorialAnalytics;
        }
    }
    #region Public Methods
    public static void initializeAnalytics()
    {
    }

    public static void setAsPlayer()
    {
        UnityEngine.Analytics.Analytics.SetUserId("Player");
    }

    /// <summary>
    /// Besides setting the user id, this turns real sending off for the rest of the run, since
    /// nothing here sets shouldSendAnalytics back to true.
    /// </summary>
    public static void setAsDeveloper()
    {
        UnityEngine.Analytics.Analytics.SetUserId("Developer");
        shouldSendAnalytics = false;
        showDebugInfo = true;
    }

    public static void setAsCustom(string demographic)
    {
        UnityEngine.Analytics.Analytics.SetUserId(demographic);
    }

    public static void sendLoginFunnelEvent(loginFunnelEvent lfe)
    {
    }

    /// <summary>
    /// checkToggleState returns true if the event already fired or the tutorial is over, which
    /// makes each funnel event go out at most once per save.
    /// </summary>
    public static void sendTutorialFunnelEvent(tutorialFunnelEvent tfe)
    {
        if (checkToggleState(tfe))
        {
            return;
        }
        // TutorialName is the enum member name and TutorialID is its number, so both change if the
        // enum is edited.
        Dictionary<string, object> parameters = new Dictionary<string, object>
        {
            { "PlayerVersion" , getVersion },
            { "TutorialName"  , tfe.ToString() },
            { "TutorialType"  , "Funnel"},
            { "TutorialID"    , (int)tfe},
            { "TimeInvestment", getTimeInvestment() }
        };
        // The toggle is marked and saved before the send, so a repeat call returns early even if
        // this send takes the debug path.
        changeToggleState(tfe, true);
        sendValues("TutorialEvent", parameters);
    }

    /// <summary>
    /// Follows the same once-only flow as sendTutorialFunnelEvent, with TutorialType "Trigger" and
    /// the trigger enum's value as TutorialID.
    /// </summary>
    public static void sendTutorialTriggerEvent(tutorialTriggerEvent tte)
    {
        if (checkToggleState(tte))
        {
            return;
        }
        Dictionary<string, object> parameters = new Dictionary<string, object>
        {
            { "PlayerVersion" , getVersion },
            { "TutorialName"  , tte.ToString() },
            { "TutorialType"  , "Trigger"},
            { "TutorialID"    , (int)tte },
            { "TimeInvestment", getTimeInvestment() }
        };
        changeToggleState(tte, true);
        sendValues("TutorialEvent", parameters);
    }

    #endregion 

    #region video events

    /// <summary>
    /// The bool flags are sent as the strings "True" or "False" through ToString. Level comes from
    /// the global current level point, while Difficulty comes from bc.
    /// </summary>
    public static void reviveVideoEvent(BattleController bc, bool pressedButton, bool videoSuccess,
        int gold, int gems)
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>
        {
            { "PlayerVersion" , getVersion },
            { "PressedButton" , pressedButton.ToString() },
            { "VideoSuccess"  , videoSuccess.ToString() },
            { "Level"         , Singleton<GlobalGameController>.Instance.currentLevelPointData.id },
            { "Difficulty"    , bc.CurrentDifficulty.ToString() },
            { "Gold"          , gold },
            { "Gems"          , gems }
        };
        sendValues("VideoRevive", parameters);
    }

    /// <summary>
    /// Sends the same fields as reviveVideoEvent plus a potion count, under a different event name.
    /// </summary>
    public static void postBattleVideoEvent(BattleController bc, bool pressedButton, bool videoSuccess,
        int gold, int gems, int pots)
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>
        {
            { "PlayerVersion" , getVersion },
            { "PressedButton" , pressedButton.ToString() },
            { "VideoSuccess"  , videoSuccess.ToString() },
            { "Level"         , Singleton<GlobalGameController>.Instance.currentLevelPointData.id },
            { "Difficulty"    , bc.CurrentDifficulty.ToString() },
            { "Gold"          , gold },
            { "Gems"          , gems },
            { "Pots"          , pots }
        };
        sendValues("PostBattleLootVideo", parameters);
    }

    public static void otherVideoEvent(string location, bool videoSuccess)
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>
        {
            { "PlayerVersion" , getVersion },
            { "Location"      , location },
            { "VideoSuccess"  , videoSuccess.ToString() }
        };
        sendValues("OtherVideo", parameters);
    }

    #endregion

    #region Battle events
    /// <summary>
    /// pressFightTutorial runs first, so any tutorial fight-button event is sent before LevelStart.
    /// LevelDifficulty joins the level id and the panel's static current difficulty as
    /// "id,difficulty". Skills1 to Skills3 cover hero slots 0 to 2, and an empty slot gives an
    /// empty string.
    /// </summary>
    public static void levelStartEvent(UI_PrebattlePanelScript pps)
    {
        pressFightTutorial();
        Dictionary<string, object> parameters = new Dictionary<string, object>
        {
            { "PlayerVersion" , getVersion },
            { "LevelDifficulty" , pps.curLevelPoint.id.ToString() + "," + UI_PrebattlePanelScript.currentDifficulty.ToString() },
            { "Heroes" , getHeroesAsString() },
            { "Skills1" , getSkillsOfHero(0)},
            { "Skills2" , getSkillsOfHero(1)},
            { "Skills3" , getSkillsOfHero(2) },
            { "SkillLevels", Singleton<SkillPool>.Instance.getAllSkillLevels() },
            { "PrebattleItems", getPrebattleItems(pps) }
        };
        sendValues("LevelStart", parameters);
    }

    /// <summary>
    /// Only the tutorial funnel is told about the stage start; no StageStart event is sent.
    /// </summary>
    public static void stageStartEvent(BattleController bc)
    {
        stageStartTutorial(bc);
    }

    /// <summary>
    /// The tutorial stage-end step runs before the summary is built. The summary is then sent after
    /// bc's per-stage counters are zeroed, so the next stage counts from zero.
    /// </summary>
    public static void stageEndEvent(BattleController bc)
    {
        stageEndTutorial(bc);
        // With no recorded shots, accuracy stays 100 and the division by zero is skipped. For
        // example, 30 hits and 10 misses give 30 / 40 * 100 = 75. The cast truncates, so 2 hits
        // out of 3 give 66.
        int accuracy = 100;
        if (bc.accuracyHits + bc.accuracyMisses != 0)
        {
            accuracy = (int)((float)bc.accuracyHits / (float)(bc.accuracyHits + bc.accuracyMisses) * 100f);
        }
        // HighestCombo is read from the SingleInstance battle controller rather than from bc;
        // every other figure comes from bc.
        Dictionary<string, object> parameters = new Dictionary<string, object>
        {
            { "PlayerVersion" , getVersion },
            { "LevelStageDifficulty" , Singleton<GlobalGameController>.Instance.currentLevelPointData.id.ToString() +
                    "," + bc.currentStageId.ToString() + "," + bc.CurrentDifficulty.ToString() },
            { "Time" , bc.CurrentBattleTime },
            { "DamageTaken" , bc.totalDamageReceived },
            { "HighestCombo", SingleInstance<BattleController>.Instance.comboManager.HighestCombo },
            { "Accuracy", accuracy},
            { "SkillUsage", bc.skillUsesStage},
            { "DirectShoot", bc.directShoot},
            { "FlipperPresses", bc.flipperPresses},
        };
        // The dictionary already holds the counter values, so clearing the counters here does not
        // change what is sent.
        bc.skillUsesStage = 0;
        bc.accuracyHits = 0;
        bc.accuracyMisses = 0;
        bc.totalDamageReceived = 0;
        bc.directShoot = 0;
        bc.flipperPresses = 0;
        sendValues("StageEnd", parameters);
    }

    public static void levelOverEvent(BattleController bc)
    {
        // StarScore has four comma-separated fields: normal, elite and challenge stars, then the
        // total score.
        string starString = string.Format(
                "{0},{1},{2},{3}",
                bc.starRatingLogic.curNormalStar,
                bc.starRatingLogic.curEliteStar,
                bc.starRatingLogic.curChallengeStar,
                bc.starRatingLogic.totalScore
            );
        string result;
        BattleController.Result battleResult = bc.CurrentBattleResult;
        result = battleResult.ToString();
        // A quit from the pause panel overrides the battle result. The null check lets this run
        // when no pause panel exists.
        if(SingleInstance<GamePausePanel>.Instance != null && SingleInstance<GamePausePanel>.Instance.DidQuit) {
            result = "Quit";
        }
        Dictionary<string, object> parameters = new Dictionary<string, object>
        {
            { "PlayerVersion" , getVersion },
            { "LevelStageDifficulty" , Singleton<GlobalGameController>.Instance.currentLevelPointData.id.ToString()
                    + "," + bc.currentStageId.ToString() + "," + bc.CurrentDifficulty.ToString() },
            { "Result" , result },
            { "Gold" , Singleton<GlobalGameController>.Instance.CurrentPlayer.collectedCoins },
            { "Gems" , Singleton<GlobalGameController>.Instance.CurrentPlayer.collectedDiamonds },
            { "Heroes" , getHeroesAsString() },
            { "Skills1" , getSkillsOfHero(0)},
            { "Skills2" , getSkillsOfHero(1)},
            { "Skills3" , getSkillsOfHero(2) },
            { "StarScore" , starString },
        };
        sendValues("LevelOver", parameters);
    }

    #endregion

    #region Meta events

    //for any purchase with real money
    public static void storePurchaseEvent(string itemName, string currency, int price) // ex. "diamond" "web" 1
    {

        // Price and Currency are sent as the caller passes them. TimeInvestment holds the two time
        // totals from getTimeInvestment.
        Dictionary<string, object> parameters = new Dictionary<string, object>
        {
            {"PlayerVersion" , getVersion },
            { "Item"          , itemName},
            { "Currency"      , currency},
            { "Price"         , price},
            { "TimeInvestment", getTimeInvestment() }
        };
        sendValues("StorePurchase", parameters);
    }

    public static void socialMediaShareEvent(socialMediaType smt)
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>
        {
            {"PlayerVersion" , getVersion },
            { "SocialMediaType", smt.ToString() }
        };
        sendValues("SocialMediaShare", parameters);
    }

    public static void onPromotionShownEvent(int promotionID, string itemID)
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>
        {
            { "PlayerVersion" , getVersion },
            { "PromotionID", promotionID},
            { "ItemID", itemID}
        };
        sendValues("OnPromotionShown", parameters);
    }

    /// <summary>
    /// data is "id,level"; for example, hero 10002 at level 5 gives "10002,5".
    /// </summary>
    public static void milestoneEventHeroLevel(int id, int level)
    {
        milestoneEvent(milestoneType.heroLevel, string.Format("{0},{1}", id.ToString(), level.ToString()));
    }

    /// <summary>
    /// Uses the same format as the level milestone, with the tier in place of the level.
    /// </summary>
    public static void milestoneEventHeroEvolve(int id, int tier)
    {
        milestoneEvent(milestoneType.evolveHero, string.Format("{0},{1}", id.ToString(), tier.ToString()));
    }

    /// <summary>
    /// Also called by logEventTime, with the triggering event's name as data, when the time list
    /// reaches 99 entries.
    /// </summary>
    private static void milestoneEvent(milestoneType mt, string data)
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>
        {
            { "PlayerVersion" , getVersion },
            { "milestoneType", mt.ToString() },
            { "data", data},
            { "TimeInvestment", getTimeInvestment() }
        };
        sendValues("milestoneEvent", parameters);
    }
    
    #endregion

    #region Gacha Events

    public static void gachaPurchaseEvent(GatchaResult gResult, string openType)
    {
    }

    public static void sendGachaCombinedEvent()
    {
    }


    #endregion

    #region Application events

    /// <summary>
    /// When PlayFabManager is missing, verInfo gets the id-free form and the method returns without
    /// sending. Otherwise the full version string is used.
    /// </summary>
    public static void applicationQuitEvent()
    {
        string verInfo;
        if (Singleton<PlayFabManager>.Instance == null)
        {
            verInfo = getVersionNoPlayFabId;
            return;
        }
        else
        {
            verInfo = getVersion;
        }
        // LoadingTime stays -1 unless the loading page reports that it is loading.
        float currentTimer = -1;
        string location = "unknown";
        // Loaded scenes are checked in index order, and each match overwrites location, so with
        // several matching scenes loaded the last one wins. For example, MapCore followed by
        // BattleScene gives "InBattle". Each location switches to its "Loading" variant while the
        // loading page is active.
        for (int i = 0; i < SceneManager.sceneCount; ++i)
        {
            if (SceneManager.GetSceneAt(i).name == "SettingMenu")
            {
                location = "SettingMenu";
                if (Singleton<UIGlobalCanvas>.Instance != null && Singleton<UIGlobalCanvas>.Instance.loadingPage.isLoading == true)
                {
                    location = "LoadingSettingMenu";
                }
            }
            if (SceneManager.GetSceneAt(i).name == "MapCore")
            {
                location = "Map";
                if (Singleton<UIGlobalCanvas>.Instance != null && Singleton<UIGlobalCanvas>.Instance.loadingPage.isLoading == true)
                {
                    location = "LoadingMap";
                }
            }
            if (SceneManager.GetSceneAt(i).name == "BattleScene")
            {
                location = "InBattle";
                if (Singleton<UIGlobalCanvas>.Instance != null && Singleton<UIGlobalCanvas>.Instance.loadingPage.isLoading == true)
                {
                    location = "LoadingBattle";
                }
            }
        }
        if (Singleton<UIGlobalCanvas>.Instance != null && Singleton<UIGlobalCanvas>.Instance.loadingPage.isLoading == true)
        {
            currentTimer = Singleton<UIGlobalCanvas>.Instance.loadingPage.GetCurrentTimer;
        }
        // A smoothDeltaTime of 0.02 seconds gives 50 fps; any result at or below zero is clamped
        // to 0.
        int fps = (int)(1.0f / Time.smoothDeltaTime);
        if (fps <= 0)
        {
            fps = 0;
        }
        Dictionary<string, object> parameters = new Dictionary<string, object>
        {
            { "PlayerVersion" , verInfo },
            { "Location", location },
            { "FPS", fps },
            { "LoadingTime", currentTimer }
        };
        sendValues("OnApplicationQuit", parameters);
    }

    #endregion

    #region Debug Tools
    /// <summary>
    /// Checks each frame until the global controller, its current player, that player's metaInfo
    /// and the saved toggle name list all exist, then loads the toggles once.
    /// </summary>
    private IEnumerator loadCoroutine()
    {
        yield return new WaitUntil(delegate
        {
            if (Singleton<GlobalGameController>.Instance == null ||
                Singleton<GlobalGameController>.Instance.CurrentPlayer == null ||
                Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo == null ||
                Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.analyticToggleList == null)
            {
                return false;
            }
            return true;
        });

        loadMetaInfo(Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.analyticToggleList);
    }
    /// <summary>
    /// When true and sending is off, sendValues appends each event name here, keeping the order in
    /// which events were passed.
    /// </summary>
    public static bool recordOrder = false;
    public static List<string> analyticsList = new List<string>();
    /// <summary>
    /// Per-open-type counters, which addGachaPurchase increments by currency.
    /// </summary>
    public static gachaPurchaseAmount gpaNormal = new gachaPurchaseAmount("normal");
    public static gachaPurchaseAmount gpaPrecious = new gachaPurchaseAmount("precious");
    public static gachaPurchaseAmount gpaUltimate = new gachaPurchaseAmount("ultimate");

    /// <summary>
    /// The event time is logged before the send check, so events count toward the hourly list even
    /// when they are not sent to Analytics.
    /// </summary>
    public static void sendValues(string eventName, Dictionary<string,object> parameters)
    {
        logEventTime(eventName);

        if (sendAnalytics)
        {
            Analytics.CustomEvent(eventName, parameters);
        }
        else
        {
            debugDict(eventName, parameters);
            if (recordOrder)
            {
                analyticsList.Add(eventName);
                debugList();
            }
        }
    }

    public static void debugDict<TKey, TValue>(string analyticName, Dictionary<TKey, TValue> dictionary)
    {
        if (showDebugInfo)
        {
        }
    }
    public static void debugList()
    {
        if (showDebugInfo)
        {
        }
    }

    /// <summary>
    /// Returns the highest finished level id inside the exclusive minimumID and maximumID bounds,
    /// or 0 if there is none or no player is loaded. For example, finished ids 1, 2, 3 and 250 give
    /// 3 with the default bounds.
    /// </summary>
    public static int largestLevelID()
    {
        int returnInt = 0;
        if (Singleton<GlobalGameController>.Instance != null && Singleton<GlobalGameController>.Instance.CurrentPlayer != null)
        {
            foreach (LevelPointProgressData lppd in Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.mapLevelProgressList)
            {
                if (lppd.st == LevelStatus.hasFinished && lppd.id > returnInt && lppd.id > minimumID && lppd.id < maximumID)
                {
                    returnInt = lppd.id;
                }
            }
        }
        return returnInt;
    }

    /// <summary>
    /// Returns two comma-separated fields: the stored metaInfo time plus this run's TotalGameTime,
    /// then getRealTimeInvestment truncated to an int. It needs a loaded player.
    /// </summary>
    public static string getTimeInvestment()
    {
        string returned = string.Format("{0},{1}", 
            Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.timeInvestment + 
            Singleton<GlobalGameController>.Instance.TotalGameTime,
            (int)Singleton<GlobalGameController>.Instance.CurrentPlayer.getRealTimeInvestment());
        return returned;
    }

    /// <summary>
    /// Joins the items with commas and appends CRLF; an empty list gives just the line break.
    /// </summary>
    public static string ListToString(List<string> items)
    {
        return string.Join(",", items.ToArray()) + "\r\n";
    }

    /// <summary>
    /// Formats the pairs as "{key=value,...}" in the dictionary's enumeration order; a null
    /// dictionary gives "{}".
    /// </summary>
    public static string DictToString<TKey, TValue>(Dictionary<TKey, TValue> dictionary)
    {
        if (dictionary != null)
        {
            List<string> items = new List<string>();
            foreach (var pair in dictionary)
            {
                items.Add(string.Format("{0}={1}", pair.Key, pair.Value));
            }

            return "{" + string.Join(",", items.ToArray()) + "}";
        }
        return "{}";
    }

    /// <summary>
    /// Buckets playerRating / levelRating into -2 to 2. For example, 90 against 100 gives 0.9 and
    /// returns 0, 140 against 100 gives 1.4 and returns 1, and 40 against 100 gives 0.4 and returns
    /// -2. The final return 0 is reached only when factor is NaN, as with both ratings 0, because
    /// every comparison with NaN is false.
    /// </summary>
    public static int battleRatingDifference(float levelRating, float playerRating)
    {
        float factor = playerRating / levelRating;
        if (factor < 0.5f)
        {
            return -2;
        }
        else if (factor < 0.75f && factor >= 0.5f)
        {
            return -1;
        }
        else if (factor < 1.25f && factor >= 0.75f)
        {
            return 0;
        }
        else if (factor < 1.50f && factor >= 1.25f)
        {
            return 1;
        }
        else if (factor >= 1.5f)
        {
            return 2;
        }
        return 0;
    }

    /// <summary>
    /// Compares the gacha shop's oldSkillLevel with the skill's level. A positive old level at or
    /// above the skill's level gives "Owned", and a positive old level below it gives "Upgrade". An
    /// old level of 0 or less, or no MapCanvas, gives "New".
    /// </summary>
    public static string getGachaStatus(SkillMetaData smd)
    {
        if (SingleInstance<MapCanvas>.Instance != null && SingleInstance<MapCanvas>.Instance.GatchaShop.oldSkillLevel > 0)
        {
            if (SingleInstance<MapCanvas>.Instance.GatchaShop.oldSkillLevel >= smd.Level)
            {
                return "Owned";
            }
            else
            {
                return "Upgrade";
            }
        }
        return "New";
    }

    /// <summary>
    /// Builds "id:amount" pairs joined by commas; an empty list gives an empty string.
    /// </summary>
    public static string getGachaItems(List<GatchaResult.ItemInfo> griiList)
    {
        string returnStr = string.Empty;
        bool isFirst = true;
        foreach(GatchaResult.ItemInfo gii in griiList)
        {
            if (isFirst)
            {
                returnStr = gii.id + ":" + gii.amount;
            }
            else
            {
                returnStr = returnStr + "," + gii.id + ":" + gii.amount;
            }
            isFirst = false;

        }
        return returnStr;
    }

    /// <summary>
    /// prebattleitemList and prebattleItemPrices are read with the same index, so the prices list
    /// must be at least as long as the item list. Only items that are selected and cost more than 0
    /// are listed, as comma-separated ItemIds.
    /// </summary>
    public static string getPrebattleItems(UI_PrebattlePanelScript pps)
    {
        string returnStr = string.Empty;
        bool isFirst = true;
        for (int i = 0; i < pps.prebattleitemList.Count; ++i)
        {
            if (pps.prebattleitemList[i].isSelected && pps.prebattleItemPrices[i] > 0)
            {
                if (isFirst)
                {
                    returnStr = pps.prebattleitemList[i].ItemId;
                }
                else
                {
                    returnStr = returnStr + "," + pps.prebattleitemList[i].ItemId;
                }
                isFirst = false;
            }
        }
        return returnStr;
    }

    /// <summary>
    /// An index past the hero list, or a null slot, gives an empty string. Each skill that is not
    /// HeroSkilData.None adds "id,level" followed by the GetAllSkills result for that skill's genre
    /// and the hero's ID and element. All of these are joined by commas.
    /// </summary>
    public static string getSkillsOfHero(int index)
    {
        string returnStr = string.Empty;
        if(index >= Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.Count)
        {
            return returnStr;
        }
        bool isFirst = true;
        Hero h = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros[index];
        if(h!=null)
        {
            foreach(HeroSkilData hsd in h.Skills)
            {
                if (!hsd.Equals(HeroSkilData.None))
                {
                    if (isFirst)
                    {
                        returnStr = hsd.id + "," + hsd.level + "," + 
                            Singleton<SkillPool>.Instance.GetAllSkills(Singleton<SkillPool>.Instance.GetSkill(hsd.id).SkillGenre,h.ID, h.Element);
                    }
                    else
                    {
                        returnStr = returnStr + "," + hsd.id + "," + hsd.level + "," +
                            Singleton<SkillPool>.Instance.GetAllSkills(Singleton<SkillPool>.Instance.GetSkill(hsd.id).SkillGenre, h.ID, h.Element);
                    }
                    isFirst = false;
                }
            }
        }
        else
        {
            returnStr = string.Empty;
        }
        return returnStr;
    }

    /// <summary>
    /// Null slots are skipped, and each hero adds "ID_Tier_Level", for example "10002_1_5", joined
    /// by commas.
    /// </summary>
    public static string getHeroesAsString()
    {
        string returnStr = string.Empty;
        bool isFirst = true;
        foreach (Hero h in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
        {
            if (h != null)
            {
                if (isFirst)
                {
                    returnStr = h.ID.ToString() + "_" + h.Tier.ToString() + "_" + h.Level;
                }
                else
                {
                    returnStr = returnStr + "," + h.ID.ToString() + "_" + h.Tier.ToString() + "_" + h.Level;
                }
                isFirst = false;
            }
        }
        return returnStr;
    }

    /// <summary>
    /// Keeps at most 100 event times from the last hour of getRealTimeInvestment. Expired times are
    /// dropped first, and the new time is added only while fewer than 100 remain.
    /// </summary>
    public static void logEventTime(string eventName)
    {
        int currentLoggedTime = (int)Singleton<GlobalGameController>.Instance.CurrentPlayer.getRealTimeInvestment();
        removeExpiredTimes(currentLoggedTime);
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.analyticTimeList.Count < 100)
        {
            Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.analyticTimeList.Add(currentLoggedTime);
            if (showDebugInfo)
            {
            }
        }
        // Fires when an add brings the list to exactly 99. milestoneEvent goes back through
        // sendValues and this method, adds the 100th entry and does not match 99 again, so the
        // recursion stops after one level.
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.analyticTimeList.Count == 99)
        {
            milestoneEvent(milestoneType.eventLimit, eventName);
        }
    }

    /// <summary>
    /// Removes entries that are at least 3600 older than currentLoggedTime. i steps back after
    /// RemoveAt because later entries shift down one place. For example, at time 5000, entries 1000
    /// and 4000 leave only 4000.
    /// </summary>
    public static void removeExpiredTimes(int currentLoggedTime)
    {
        for (int i = 0; i < Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.analyticTimeList.Count; ++i)
        {
            if ((currentLoggedTime - Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.analyticTimeList[i]) >= 3600)
            {
                Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.analyticTimeList.RemoveAt(i);
                --i;
            }
        }
    }

    #endregion

    #region Interaction Triggers

    /// <summary>
    /// Each method in this region returns early once the tutorial is over, then maps one specific
    /// id or value to an event. Repeats are dropped by the toggle list.
    /// </summary>
    public static void openSkillCardTutorial(SkillMetaData smd)
    {
        if (!isInTutorialMode)
        {
            return;
        }
        if (smd.ID == "UltimateSkill_Meteor")
        {
            sendTutorialTriggerEvent(tutorialTriggerEvent.Opt_CheckSkillMeteor);
        }
    }

    /// <summary>
    /// Only the item with this exact ItemId counts as the tutorial pre-battle press.
    /// </summary>
    public static void pressPrebattleButtonItem(PrebattleItem pi)
    {
        if (!isInTutorialMode)
        {
            return;
        }
        if (pi.ItemId == "battle_energy_pk_01")
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.I45_PressPreBattle);
        }
    }

    public static void equipSkillTutorial(SkillMetaData smd)
    {
        if (!isInTutorialMode)
        {
            return;
        }
        if (smd.ID == "BallModifier_Ignite")
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.L1_TutorialDone);
        }
        if (smd.ID == "UltimateSkill_Meteor")
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.I23_EquipSkill);
        }
        if (smd.ID == "PassiveSkill_NapalmBallista")
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.I45_EquipPassive);
        }
        if (smd.ID == "BallModifier_FireSlash")
        {
            sendTutorialTriggerEvent(tutorialTriggerEvent.Opt_EquipFireSlash);
        }
    }

    /// <summary>
    /// Indices 0 and 1 are funnel steps and 2 is the optional trigger; any other index sends
    /// nothing.
    /// </summary>
    public static void openGachaTutorial(int index)
    {
        if (!isInTutorialMode)
        {
            return;
        }
        if (index == 0)
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.I23_OpenGacha);
        }
        if (index == 1)
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.I45_OpenGacha);
        }
        if (index == 2)
        {
            sendTutorialTriggerEvent(tutorialTriggerEvent.Opt_FireSlashGacha);
        }
    }

    /// <summary>
    /// Hero ids 10002 and 10003 map to the two recruit steps; other ids send nothing.
    /// </summary>
    public static void recruitButtonClicked(int heroID)
    {
        if (!isInTutorialMode)
        {
            return;
        }
        if (heroID == 10002)
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.L3_RecruitBear);
        }
        if (heroID == 10003)
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.L6_RecruitClown);
        }
    }

    public static void addToDeckTutorial(int heroID)
    {
        if (!isInTutorialMode)
        {
            return;
        }
        if (heroID == 10002)
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.I34_AddBearToDeck);
        }
        if (heroID == 10003)
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.I67_AddClown);
        }
    }

    /// <summary>
    /// The level comes from the current level point, not from largestLevelID.
    /// </summary>
    public static void pressContinueTutorial(BattleController bc)
    {
        if (!isInTutorialMode)
        {
            return;
        }
        int levelID = Singleton<GlobalGameController>.Instance.currentLevelPointData.id;
        if (levelID == 2)
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.L2_Postbattle);
        }
        if (levelID == 3)
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.L3_PostBattle);
        }
        if (levelID == 4)
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.L4_PostBattle);
        }
        if (levelID == 5) 
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.L5_PostBattle);
        }
        if (levelID == 6)
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.L6_PostBattle);
        }
        if (levelID == 7)
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.L7_PostBattle);
            // This must come after the send: once the flag is true, isInTutorialMode is false, and
            // checkToggleState would block the final event.
            Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.completedTutorialAnalytics = true;
        }
    }

    /// <summary>
    /// Uses largestLevelID, the highest finished level, so pressing fight after finishing level 2
    /// sends I23_PrebattleFight. At level 7 or above nothing is sent.
    /// </summary>
    public static void pressFightTutorial()
    {
        if (!isInTutorialMode)
        {
            return;
        }
        int levelID = largestLevelID();

        if (levelID == 1)
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.I12_PrebattleFight);
        }
        if (levelID == 2)
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.I23_PrebattleFight);
        }
        if (levelID == 3)
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.I34_PrebattleFight);
        }
        if (levelID == 4)
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.I45_PrebattleFight);
        }
        if (levelID == 5)
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.I56_PrebattleFight);
        }
        if (levelID == 6)
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.I67_PrebattleFight);
        }
    }

    /// <summary>
    /// Maps the highest finished level to the return-to-map steps, in the same way
    /// pressFightTutorial does.
    /// </summary>
    public static void returnToMapTutorial()
    {
        if (!isInTutorialMode)
        {
            return;
        }
        int levelID = largestLevelID();
        if (levelID == 1)
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.I12_ReturnToMap);
        }
        if (levelID == 3)
            {
            sendTutorialFunnelEvent(tutorialFunnelEvent.I34_ReturnToMap);
        }
        if (levelID == 4)
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.I45_ReturnToMap);
        }
        if (levelID == 5)
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.I56_ReturnToMap);
        }
        if (levelID == 6)
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.I67_ReturnToMap);
        }
    }

    /// <summary>
    /// Level 1 sends for stages 1 and 2; levels 2 to 7 send only for stage 0.
    /// </summary>
    public static void stageStartTutorial(BattleController bc)
    {
        if (!isInTutorialMode)
        {
            return;
        }
        int levelId = Singleton<GlobalGameController>.Instance.currentLevelPointData.id;
        int stageNum = bc.currentStageId;

        if (levelId == 1 && stageNum == 1)
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.P_LoadStage);
        }
        if (levelId == 1 && stageNum == 2)
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.L1_Stage1Start);
            
        }
        if (levelId == 2 && stageNum == 0)
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.L2_Stage1Start);
        }
        if (levelId == 3 && stageNum == 0)
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.L3_Stage1Start);
        }
        if (levelId == 4 && stageNum == 0)
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.L4_Stage1Start);
        }
        if (levelId == 5 && stageNum == 0)
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.L5_Stage1Start);
        }
        if (levelId == 6 && stageNum == 0)
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.L6_Stage1Start);
        }
        if (levelId == 7 && stageNum == 0)
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.L7_Stage1Start);
        }
    }

    /// <summary>
    /// Each level and stage pair maps to at most one end event; pairs not listed send nothing.
    /// </summary>
    public static void stageEndTutorial(BattleController bc)
    {
        if (!isInTutorialMode)
        {
            return;
        }
        int levelId = Singleton<GlobalGameController>.Instance.currentLevelPointData.id;
        int stageNum = bc.currentStageId;
        if (levelId == 1 && stageNum == 2)
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.L1_Stage1End);
        }
        if (levelId == 2 && stageNum == 0)
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.L2_Stage1End);
        }
        if (levelId == 2 && stageNum == 1)
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.L2_Stage2End);
        }
        if (levelId == 2 && stageNum == 2)
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.L2_Stage3End);
        }
        if (levelId == 3 && stageNum == 0)
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.L3_Stage1End);
        }
        if (levelId == 3 && stageNum == 1)
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.L3_Stage2End);
        }
        if (levelId == 3 && stageNum == 2)
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.L3_Stage3End);
        }
        if (levelId == 4 && stageNum == 0)
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.L4_Stage1End);
        }
        if (levelId == 4 && stageNum == 1)
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.L4_Stage2End);
        }
        if (levelId == 4 && stageNum == 2)
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.L4_Stage3End);
        }
        if (levelId == 5 && stageNum == 0)
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.L5_Stage1End);
        }
        if (levelId == 5 && stageNum == 1)
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.L5_Stage2End);
        }
        if (levelId == 6 && stageNum == 0)
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.L6_Stage1End);
        }
        if (levelId == 6 && stageNum == 1)
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.L6_Stage2End);
        }
        if (levelId == 7 && stageNum == 0)
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.L7_Stage1End);
        }
        if (levelId == 7 && stageNum == 1)
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.L7_Stage2End);
        }
        if (levelId == 7 && stageNum == 2)
        {
            sendTutorialFunnelEvent(tutorialFunnelEvent.L7_Stage3End);
        }
    }

    /// <summary>
    /// Replaces the whole list, so any toggles added before loading are dropped. Every saved name
    /// is restored with status true. Names that are not members of the three enums are skipped and
    /// logged when the debug log utility allows it.
    /// </summary>
    public static void loadMetaInfo(List<string> metaInfoList)
    {
        analyticToggleList = new List<AnalyticToggle>();
        foreach (string s in metaInfoList)
        {
            if(Enum.IsDefined(typeof(tutorialFunnelEvent),s) || 
                Enum.IsDefined(typeof(tutorialTriggerEvent), s) ||
                Enum.IsDefined(typeof(loginFunnelEvent), s))
            {
                analyticToggleList.Add(new AnalyticToggle(s, true));
            }
            else if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.ANALYTIC, DebugLogUtility.Degree.MEDIUM))
                Debug.LogErrorFormat("Tried to load a tutorialEvent Enum with name {0} not defined. Ignoring...", s);
        }
    }

    /// <summary>
    /// Only toggles with status true are saved, so a toggle set to false is not kept and its event
    /// can be sent again after the next load.
    /// </summary>
    public static void saveMetaInfo()
    {
        List<string> metaInfoList = new List<string>();
        foreach (AnalyticToggle ats in analyticToggleList)
        {
            if (ats.status)
            {
                metaInfoList.Add(ats.analytic);
            }
        }
        Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.analyticToggleList = metaInfoList;
    }

    

    /// <summary>
    /// Returns true, meaning skip, when the tutorial is over or the event is already marked. An
    /// unseen name gets a new toggle from the enum-only constructor, and the method returns false.
    /// The three overloads differ only in enum type.
    /// </summary>
    public static bool checkToggleState(loginFunnelEvent lfe)
    {
        if (!isInTutorialMode)
        {
            return true;
        }
        AnalyticToggle ats = analyticToggleList.Find(AnalyticToggle => AnalyticToggle.analytic == lfe.ToString());
        if (ats != null)
        {
            return ats.status;
        }
        else
        {
            analyticToggleList.Add(new AnalyticToggle(lfe));
            return false;
        }
    }

    public static bool checkToggleState(tutorialFunnelEvent tfe)
    {
        if (!isInTutorialMode)
        {
            return true;
        }
        AnalyticToggle ats = analyticToggleList.Find(AnalyticToggle => AnalyticToggle.analytic == tfe.ToString());
        if (ats != null)
        {
            return ats.status;
        }
        else
        {
            analyticToggleList.Add(new AnalyticToggle(tfe));
            return false;
        }
        
    }

    public static bool checkToggleState(tutorialTriggerEvent tte)
    {
        if (!isInTutorialMode)
        {
            return true;
        }
        AnalyticToggle ats = analyticToggleList.Find(AnalyticToggle => AnalyticToggle.analytic == tte.ToString());
        if (ats != null)
        {
            return ats.status;
        }
        else
        {
            analyticToggleList.Add(new AnalyticToggle(tte));
            return false;
        }
    }

    /// <summary>
    /// Updates or adds the toggle, then saves the whole list to metaInfo on every call.
    /// </summary>
    public static void changeToggleState(loginFunnelEvent lfe, bool state)
    {
        AnalyticToggle ats = analyticToggleList.Find(AnalyticToggle => AnalyticToggle.analytic == lfe.ToString());
        if (ats != null)
        {
            ats.status = state;
        }
        else
        {
            analyticToggleList.Add(new AnalyticToggle(lfe, state));
        }
        saveMetaInfo();
    }

    public static void changeToggleState(tutorialFunnelEvent tfe, bool state)
    {
        AnalyticToggle ats = analyticToggleList.Find(AnalyticToggle => AnalyticToggle.analytic == tfe.ToString());
        if (ats != null)
        {
            ats.status = state;
        }
        else
        {
            analyticToggleList.Add(new AnalyticToggle(tfe, state));
        }
        saveMetaInfo();
    }

    public static void changeToggleState(tutorialTriggerEvent tte, bool state)
    {
        AnalyticToggle ats = analyticToggleList.Find(AnalyticToggle => AnalyticToggle.analytic == tte.ToString());
        if (ats != null)
        {
            ats.status = state;
        }
        else
        {
            analyticToggleList.Add(new AnalyticToggle(tte, state));
        }
        saveMetaInfo();
    }

    /// <summary>
    /// Enum.IsDefined with a string matches member names exactly, case included. Any other string
    /// returns unknown before Enum.Parse is reached.
    /// </summary>
    public static tutorialTriggerEvent parseTriggerEvent(string s)
    {
        if (Enum.IsDefined(typeof(tutorialTriggerEvent), s))
        {
            return (tutorialTriggerEvent)Enum.Parse(typeof(tutorialTriggerEvent), s);
        }
        return tutorialTriggerEvent.unknown;
    }

    public static tutorialFunnelEvent parseFunnelEvent(string s)
    {
        if (Enum.IsDefined(typeof(tutorialFunnelEvent), s))
        {
            return (tutorialFunnelEvent)Enum.Parse(typeof(tutorialFunnelEvent), s);
        }
        return tutorialFunnelEvent.unknown;
    }

    /// <summary>
    /// True only for an exact funnel member name.
    /// </summary>
    public static bool isFunnelEvent(string s)
    {
        bool result;
        if (Enum.IsDefined(typeof(tutorialFunnelEvent), s))
        {
            result = true;
        }
        else
        {
            result = false;
        }
        return result;
    }

    public static bool isTriggerEvent(string s)
    {
        bool result;
        if (Enum.IsDefined(typeof(tutorialTriggerEvent), s))
        {
            result = true;
        }
        else
        {
            result = false;
        }
        return result;
    }

    #endregion

    #region gacha methods

    /// <summary>
    /// Only "normal", "precious" and "ultimate" match a counter; other open types change nothing.
    /// </summary>
    public static void addGachaPurchase(string _openType, string _currencyType){
        if (_openType == "normal")
        {
            gpaNormal.increase(_currencyType);
        }
        if (_openType == "precious")
        {
            gpaPrecious.increase(_currencyType);
        }
        if (_openType == "ultimate")
        {
            gpaUltimate.increase(_currencyType);
        }
    }

    #endregion

    /// <summary>
    /// valueToDate and the promotion flag are sent as passed, with the flag defaulting to false.
    /// </summary>
    public static void SendIapEvent(string productId, int price, string currency, int valueToDate,  bool isPromotionItem = false)
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>
        {
            { "PlayerVersion", getVersion },
            { "productId", productId },
            { "price", price},
            { "currency", currency},
            { "valueToDate" , valueToDate},
            {"promotion" , isPromotionItem}
        };
        sendValues("InAppPurchase", parameters);
    }

}
