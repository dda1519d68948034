/*
 * Represents one selectable point on the map, tying a DynamicLevelGenerater's generation data to
 * the player's saved progress and to the LevelPointScene model beneath it. Awake caches the audio
 * source, scene child and generator. Init must run after that, and only once the current player
 * save and text database exist: it looks up text data by id, fetches or creates progress data
 * (locked by default), builds the floating name label and indicator, and sets the scene's look
 * from the stored status. LevelPointPath objects add themselves to connectedPaths, which
 * EnterBattle reads to pass the ids of still-locked neighbouring points into the battle along with
 * the generation data.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using System.IO;

//parameters for local generation
[RequireComponent(typeof(DynamicLevelGenerater))]
public class LevelPoint : MonoBehaviour
{
    /// <summary>
    /// Returns null when the generator reference is missing, for example if read before Awake has
    /// cached it.
    /// </summary>
    public DynamicLevelGenerationData DynamicLevelData
    {
        get
        {
            if (dynamicLevelGenerater != null)
                return dynamicLevelGenerater.data;
            else
                return null;
        }
    }

    /// <summary>
    /// Null until Init has run, since only Init assigns it.
    /// </summary>
    public LevelPointProgressData LevelProgressData
    {
        get
        {
            return levelProgressData;
        }
    }

    public LevelPointScene LevelPointScene
    {
        get
        {
            return levelPointScene;
        }
    }

    public TextDatabase.LevelDataWiID LevelTextData
    {
        get
        {
            return levelTextData;
        }
    }

    public static MapLevelDataList mapLevelDataList;

    /// <summary>
    /// Key shared by the text database lookup and the saved progress data, and shown on the name
    /// label unless overrideLevelIdUI is set.
    /// </summary>
    public int id;
    public LevelPointType type;
    /// <summary>
    /// Set by LockSection and cleared by UnlockSection together with the collider.
    /// </summary>
    public bool lockedBySectionDoor { get; set; }

    private LevelPointScene levelPointScene;
    private DynamicLevelGenerater dynamicLevelGenerater;

    // The selected level text data
    private TextDatabase.LevelDataWiID levelTextData;

    // Audio component
    AudioSource m_Audio;

    public AudioClip sfx_select;

    [Header("Floating Name Text")]
    public GameObject ui_name_prefab;
    /// <summary>
    /// Rotated by this point's rotation and added to the scene child's position; with no rotation
    /// the label sits 2.65 units above the scene and 0.1 to the left.
    /// </summary>
    public Vector3 ui_name_offset = new Vector3(-0.1f, 2.65f, 0f);
    public Vector3 ui_name_rotationOffset;
    [HideInInspector]
    public GameObject ui_name;
    public bool doesDisplayName = false;

    [Header("Floating Extra Indicator")]
    public GameObject ui_indicator_prefab;
    public Vector3 indicator_offset;
    /// <summary>
    /// Decides which statuses get an indicator in Init: when true only finished levels, when false
    /// only unfinished and just-unlocked ones.
    /// </summary>
    public bool showOnCompleted = false;

    [Header("Stars")]
    public bool shouldDisplayStars = false;
    [HideInInspector]
    public bool didCreateIndicator = false;

    //tickets needed
    [Header("Tickets")]
    public GameObject ticketStructure;
    public GameObject ticketPrefab;
    List<GameObject> ticketList = new List<GameObject>();   // List of tickets that have been generated

    //path and level point
    [Header("Side Path")]
    public bool onSidePath = false;  //tells you whether it is on a side path or not
    public int sidePath_rootLevelId = -1;

    [Header("Level Id Decorator")]
    public bool overrideLevelIdUI = false;
    public string overrideLevelIdUI_text;

    [HideInInspector]
    public List<LevelPointPath> connectedPaths = new List<LevelPointPath>();
    [HideInInspector]
    public List<LevelPointPath> inverseConnectedPaths = new List<LevelPointPath>();

    [HideInInspector]
    public bool visited = false;
    [HideInInspector]
    private LevelPointProgressData levelProgressData;

    /// <summary>
    /// Runs before Init, and Init and the later methods rely on these cached references; the scene
    /// child is searched among inactive children too.
    /// </summary>
    private void Awake()
    {
        m_Audio = GetComponent<AudioSource>();
        levelPointScene = GetComponentInChildren<LevelPointScene>(true);
        dynamicLevelGenerater = GetComponent<DynamicLevelGenerater>();
    }

    //init to cocotrol unity UI action 
    public void Init()
    {
        // Assumes a current player exists; its save supplies the progress data below.
        Player player = GlobalGameController.Instance.CurrentPlayer;

        //set the level data reference by level id here
        levelTextData = TextDatabase.Instance.uielementData.levelDataList.Find(
            (TextDatabase.LevelDataWiID ld) =>
        {
            // The first entry whose ID equals this point's id is used; when none matches, Find
            // returns the element type's default value.
            return ld.ID == id;
        }
        );

        // Only weekly points reroll their generation data, and only when a generator is present.
        if (dynamicLevelGenerater != null && dynamicLevelGenerater.data.levelMode == LevelMode.weekly)
            InitWeeklyLevel(dynamicLevelGenerater.data);

        //pass in the level of point by checking if the player has cleared it
        levelProgressData = player.currentSave.mapData.GetOrAddLevelProgressData(id, LevelStatus.locked);

        visited = false;

        // The label is built only for points that are not locked; a just-unlocked point gets one,
        // but it is hidden below until LevelPointScene.OnDrop shows it again.
        if (doesDisplayName &&
            (levelProgressData.st != LevelStatus.locked) &&
            ui_name_prefab != null)
        {
            // The spawn position is overwritten two lines later; parenting to the world canvas
            // passes false, so the world position is not kept.
            ui_name = Instantiate(ui_name_prefab, transform.position + ui_name_offset, ui_name_prefab.transform.rotation) as GameObject;

            ui_name.transform.SetParent(SingleInstance<MapManager>.Instance.worldCanvas.transform, false);
            // Label rotation is this point's Euler angles plus the extra offset, e.g. a point
            // yawed 90 with offset (30,0,0) gives (30,90,0).
            ui_name.transform.rotation = Quaternion.Euler(ui_name_rotationOffset + transform.eulerAngles);
            ui_name.transform.position = this.levelPointScene.transform.position + transform.rotation * ui_name_offset;
            string displayedText = null;

            if (overrideLevelIdUI)
            {
                displayedText = overrideLevelIdUI_text;
            }
            else
            {
                displayedText = id.ToString();
            }
            ui_name.GetComponentInChildren<Text>().text = displayedText;
        }

        // Hides the label for locked and just-unlocked points.
        if (ui_name != null)
            if ((levelProgressData.st == LevelStatus.justUnlocked) || (levelProgressData.st == LevelStatus.locked))
            {
                ui_name.SetActive(false);
            }


        // The status is captured once so that every branch below tests the same value.
        LevelStatus cacheLevelStatus = levelProgressData.st;

        // If this level is for the survival mode than we want to generate tickets.
        // A survival ticket is a resource that can be used to beat a level in the survival model
        if (dynamicLevelGenerater.data.levelMode == LevelMode.survival)
            createTickets(ItemType.survivalTicket);
        // If this level is for the weekly mode then it will always have one ticket.
        if (dynamicLevelGenerater.data.levelMode == LevelMode.weekly)
            createTickets(ItemType.weeklyTicket);

        //display level point based on level status result
        levelPointScene.Init(shouldDisplayStars, levelProgressData.n, levelProgressData.e > 0, levelProgressData.c > 0);

        // Each indicator below is spawned, parented to the scene child without keeping its world
        // position, then given indicator_offset as its local position, so it sits relative to the
        // scene.
        if (cacheLevelStatus == LevelStatus.hasFinished)
        {
            if (showOnCompleted && ui_indicator_prefab != null)
            {
                GameObject indicator = Instantiate(ui_indicator_prefab, indicator_offset,
                                                   Quaternion.Euler(Vector3.zero)) as GameObject;
                indicator.transform.SetParent(GetComponentInChildren<LevelPointScene>(true).transform, false);
                indicator.transform.localPosition = indicator_offset;
            }
        }
        else if (cacheLevelStatus == LevelStatus.unFinished)
        {
            if (!showOnCompleted && ui_indicator_prefab != null)
            {
                GameObject indicator = Instantiate(ui_indicator_prefab, indicator_offset,
                                                   Quaternion.Euler(Vector3.zero)) as GameObject;
                indicator.transform.SetParent(GetComponentInChildren<LevelPointScene>().transform, false);
                indicator.transform.localPosition = indicator_offset;
                didCreateIndicator = true;
            }
        }
        else if (cacheLevelStatus == LevelStatus.justUnlocked)
        {
            if (!showOnCompleted && ui_indicator_prefab != null)
            {
                GameObject indicator = Instantiate(ui_indicator_prefab, indicator_offset,
                                                   Quaternion.Euler(Vector3.zero)) as GameObject;
                indicator.transform.SetParent(GetComponentInChildren<LevelPointScene>(true).transform, false);
                indicator.transform.localPosition = indicator_offset;
                didCreateIndicator = true;
            }
            // Just-unlocked points start with the scene hidden; Unlock later reactivates it and
            // plays the drop animation.
            if (levelPointScene != null)
                levelPointScene.gameObject.SetActive(false);
        }
        else if (cacheLevelStatus == LevelStatus.locked)
        {
            // Locked points keep their scene hidden.
            if (levelPointScene != null)
                levelPointScene.gameObject.SetActive(false);
        }

        // Walks every reward in every star-rating reward list so that soul-stone rewards name a
        // hero HeroPool reports as available.
        for (int i = 0; i < dynamicLevelGenerater.data.starRatingParameters.rewards.Count; i++)
        {
            for (int j = 0; j < dynamicLevelGenerater.data.starRatingParameters.rewards[i].rewardList.Count; j++)
            {
                RewardListData rl = dynamicLevelGenerater.data.starRatingParameters.rewards[i];
                Reward reward = rl.rewardList[j];
                if (reward.myRewardType == ItemType.soulStone)
                {
                    int heroId = 0;
                    // If param_1 is not an integer, TryParse leaves heroId at 0 and param_1 is
                    // rewritten as "0"; a valid id whose hero is unavailable becomes whatever
                    // GetNextAvailableHeroId returns.
                    if (int.TryParse(reward.param_1, out heroId))
                    {
                        if (!HeroPool.Instance.HasAvailableHero(heroId))
                        {
                            heroId = HeroPool.Instance.GetNextAvailableHeroId(heroId);
                        }
                    }
                    reward.param_1 = heroId.ToString();
                }

                // Writes the reward, changed or not, back into the list at the same index, for
                // every reward type.
                RewardListData rl_temp = dynamicLevelGenerater.data.starRatingParameters.rewards[i];
                rl_temp.rewardList[j] = reward;
            }

        }
    }

    /// <summary>
    /// Replaces the generator's star rating parameters with the metadata's; the generator is
    /// fetched here if Awake has not cached it yet, and nothing happens without one.
    /// </summary>
    public void UpdateDynamicLevelGeneratorFromLevelData(LevelPointMetaData _data)
    {
        if (dynamicLevelGenerater == null)
        {
            dynamicLevelGenerater = GetComponent<DynamicLevelGenerater>();
        }
        //update dynamic generate data
        if (dynamicLevelGenerater != null)
        {
            dynamicLevelGenerater.data.starRatingParameters = _data.starRatingParameters;
        }
    }

    /// <summary>
    /// Rebuilds a weekly level's generation data from the WeeklyLevelManager entry for the current
    /// server weekday.
    /// </summary>
    private void InitWeeklyLevel(DynamicLevelGenerationData gData)
    {
        // Acquire the current time as of the server, and the last time the user entered the weekly mode, check if the user has already rolled for the week or not.
        int today = (int)Singleton<PlayFabManager>.Instance.currentServerTime.TotalDays;
        int lastSessionDay = GlobalGameController.Instance.CurrentPlayer.currentSave.basicData.firstEnterWeeklyDay;
        // Skips the reroll when firstEnterWeeklyDay is 0 or equals today's whole day count; for
        // example, a server time of 19000.7 days gives today = 19000.
        if (lastSessionDay == 0 || today == lastSessionDay)
            return;

        // The server time is added to startDateTime to get the calendar date used for the weekday
        // and the day of year.
        var dt = GlobalGameController.startDateTime + Singleton<PlayFabManager>.Instance.currentServerTime;
        // Any exception inside is caught and only logged, such as a weekday index past the list
        // end, an unparsable dayMoment or no challenge of the wanted type; changes made to gData
        // before the failure remain.
        try
        {
            DayOfWeek dayOfWeek = dt.DayOfWeek;
            WeeklyLevelManager wlManager = GlobalGameController.Instance.CurrentWeeklyLevelManager;
            if (wlManager == null || wlManager.weeklyLevelDataList.Count == 0)
            {
                if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.MAP, DebugLogUtility.Degree.HIGH))
                    Debug.LogError("Failed to instantiate weekly level manageer");
                return;
            }

            // DayOfWeek casts to 0 for Sunday through 6 for Saturday, so the list needs seven
            // entries.
            WeeklyLevelData wlData = wlManager.weeklyLevelDataList[(int)dayOfWeek];
            gData.dayMoment = (DayMoment)Enum.Parse(typeof(DayMoment), wlData.dayMoment); ;
            LevelChallenge.Type challengType = wlData.challengeType;
            // Takes the first challenge entry whose type matches the day's challenge type.
            WeeklyChallengData cData = wlManager.weeklyChallengeData.Find(
                (WeeklyChallengData wcd) =>
                {
                    return wcd.challengData.type == challengType;
                }
                );
            // Fills specifiedLevels and may change fixedDifficulty through the ref parameter.
            cData.GetRandomStage(gData.specifiedLevels, ref gData.fixedDifficulty);

            // After this the level has exactly one challenge, the day's.
            gData.challengeDataList.Clear();
            gData.challengeDataList.Add(cData.challengData);

            // Super rewards are rebuilt as the default list plus up to two daily rewards; daily
            // rewards of type none are left out.
            gData.starRatingParameters.superRewards.Clear();
            // Add super rewards. Default rewards
            gData.starRatingParameters.superRewards.AddRange(wlManager.defaultRewardData);

            // One hero stone of the day
            Reward heroStoneReward = wlManager.GetHeroStoneRewardOfTheDay(dt.DayOfYear);
            if (heroStoneReward.myRewardType != ItemType.none)
            {
                gData.starRatingParameters.superRewards.Add(heroStoneReward);
            }

            // One powerup of the day
            Reward puRwd = wlManager.GetPuStoneRewardOfTheDay(dt.DayOfYear);
            if (puRwd.myRewardType != ItemType.none)
            {
                gData.starRatingParameters.superRewards.Add(puRwd);
            }
        }
        catch
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.MAP, DebugLogUtility.Degree.HIGH))
                Debug.LogError("The weekly configuration data is corrupt.");
        }

    }

    public void createTickets(ItemType ticketType)
    {
    }


    /// <summary>
    /// Sets the first-map-item tutorial flag once, plays the scene's Pop animation, and plays the
    /// select sound only when asked and when an AudioSource exists.
    /// </summary>
    public void Select(bool playSound)
    {
        if (levelPointScene != null)
        {
            if (!GlobalGameController.Instance.CurrentPlayer.currentSave.tutorialData.hasTappedFirstMapItem)
                GlobalGameController.Instance.CurrentPlayer.currentSave.tutorialData.hasTappedFirstMapItem = true;
            levelPointScene.Pop();
        }
        if (m_Audio != null && playSound)
            AudioManager.PlayAudio(m_Audio, sfx_select, false);
    }

    /// <summary>
    /// Shows the scene, drops it in and moves the status to unFinished; with no scene child nothing
    /// changes, the status included.
    /// </summary>
    public void Unlock()
    {
        if (levelPointScene != null)
        {
            levelPointScene.gameObject.SetActive(true);
            levelPointScene.Drop();
            levelProgressData.st = LevelStatus.unFinished;
        }
    }

    /// <summary>
    /// Disables the first Collider found on this object or its children, inactive ones included;
    /// UnlockSection re-enables the result of the same search.
    /// </summary>
    public void LockSection()
    {
        lockedBySectionDoor = true;
        GetComponentInChildren<Collider>(true).enabled = false;
    }

    public void UnlockSection()
    {
        lockedBySectionDoor = false;
        GetComponentInChildren<Collider>(true).enabled = true;
    }

    /// <summary>
    /// Does nothing for points without progress data (Init not yet run) or for points that are
    /// still locked.
    /// </summary>
    public void EnterBattle()
    {
        if (levelProgressData == null)
            return;
        if (levelProgressData.st == LevelStatus.locked)
            return;

        //gather any pending unlocks from this point
        List<int> pendingUnlocks = GetPendingUnlock();
        //Perofmr after generation decoration.
        DecorateLevelDataInHalloween(dynamicLevelGenerater.data);
        GlobalGameController.Instance.EnterBattle(dynamicLevelGenerater.data, levelProgressData, pendingUnlocks, 0);
        if (levelProgressData.st == LevelStatus.justUnlocked)
        {
            //the progress data has already been restored from periodic save in Enter battle, do not save again
            levelProgressData.st = LevelStatus.unFinished;
        }



    }


    /// <summary>
    /// For internal use.
    /// </summary>
    private List<int> GetPendingUnlock()
    {
        // Collects the ids of outgoing paths' end points that are still locked, skipping ends that
        // are null or lack progress data; paths to a locked point 7 and an unfinished point 8
        // yield [7].
        List<int> ret = new List<int>();
        foreach (LevelPointPath path in connectedPaths)
        {
            LevelPoint point = path.endLevelPoint;

            if (point == null || point.LevelProgressData == null ||
                point.LevelProgressData.st != LevelStatus.locked)
                continue;

            ret.Add(point.levelProgressData.id);
        }
        return ret;
    }

    private void Handle_LevelPointPath_OnLevelPathUnlocked(LevelPointPath path, LevelPoint start, LevelPoint end)
    {
        if (end == this && levelProgressData.st == LevelStatus.justUnlocked)
        {
            Unlock();
        }
    }

    private void DecorateLevelDataInHalloween(DynamicLevelGenerationData data)
    {
    }
}
