/*
 * Runs one scripted, step-by-step tutorial over the map UI after the player returns from a level.
 * Awake calls ChooseTutorial, which picks a TutorialType from the current level point's id and
 * status and from the save's tutorial flags, and sets many of those flags straight away; when
 * nothing fits, the component disables itself. Otherwise EnterTutorial waits for the map and any
 * blocking panels and plays a per-type intro. TutorialCoroutine then walks the focusObjects
 * configured for that type: it swaps in targets found at runtime, shows dialogs, masks the screen
 * and waits for each click through OnClick and ContinueDelay. CompleteTutorial ends the run from
 * whichever coroutine reaches it: it sets the final flags, hides every mask, uploads the zipped
 * tutorial data and, through AfterCloseMenu, releases the map's tutorial state.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;




/// <summary>
/// The inspector supplies the prefabs and the UI containers that the Find helpers search.
/// tutorialData supplies the ordered step objects for each TutorialType. All run state lives in
/// private fields and is shared by the coroutines below.
/// </summary>
public class UIGeneralPointTutorial : MonoBehaviour
{
    /// <summary>
    /// Instantiated once per run by TutorialCoroutine, halved in scale and parented beside this
    /// object, so it shares this object's parent canvas space.
    /// </summary>
    public GameObject fingerPrefab;
    /// <summary>
    /// Cloned for Social1 and Social2 as a fake friend request or gift offer, placed first in
    /// messageList.
    /// </summary>
    public GameObject messageItemFakePrefab;
    /// <summary>
    /// Raised while the script drives the UI by itself, and lowered whenever the player must act
    /// freely, such as closing a panel; CompleteTutorial always lowers it.
    /// </summary>
    public GameObject avoidTouchMask;
    /// <summary>
    /// These containers are the roots that the Find helpers search with GetComponentsInChildren, so
    /// a target is only found if it sits under the matching container.
    /// </summary>
    public Transform heroPanelContent;
    public Transform questPanelContent;
    public Transform potionPanel;
    public Transform preBattleDeck;
    public Transform powerupSelectionContent;
    public Transform powerupPanel;
    public Transform powerupCardContent;
    /// <summary>
    /// Used to fly to level points in the EliteMode and SoloMode intros, and by MakeHole to turn
    /// the world position of a non-UI target into a canvas position.
    /// </summary>
    public MapCamera mapCamera;
    public Transform lootPanel;
    public Transform messageList;
    public Transform friendList;
    public Transform playerInfoDeck;

    /// <summary>
    /// Searched by type in ChooseTutorial. The matching entry's objectsInOrder becomes
    /// focusObjects, and its fingerOffsets are used only when the two lists have the same length.
    /// </summary>
    public List<PointTypeTutorialData> tutorialData;

    /// <summary>
    /// Stays at its default value when ChooseTutorial finds nothing to run, and ChooseTutorial
    /// treats that default as "no tutorial".
    /// </summary>
    TutorialType tutorialType;
    /// <summary>
    /// The same list object as the chosen data entry's objectsInOrder. The loop index into it is
    /// the step number that every per-type switch in TutorialCoroutine keys on.
    /// </summary>
    List<GameObject> focusObjects;
    List<Vector3> fingerOffsets;
    UIMentor mentor;
    /// <summary>
    /// An overlay button taken from UI_CanvasOverlay. Its listeners are cleared at every button
    /// step before it is registered against the new focused button.
    /// </summary>
    Button replaceButton;

    PlayerSave playerSave;
    /// <summary>
    /// Written only as a side effect of HeroStoneEnoughToEvolve, and then read by the HeroUpgrade1
    /// and HeroUpgrade2 steps and by LevelEnoughToEvolve in ChooseTutorial.
    /// </summary>
    int heroID;
    /// <summary>
    /// Written only as a side effect of PUStoneEnoughToEvolve, and read by the PowerupUpgrade step
    /// 1 target lookup.
    /// </summary>
    PowerUp.Genre puGenre;

    GameObject finger;
    /// <summary>
    /// Kept in a field so OnClick can remove the same delegate instance that was added; removing a
    /// freshly built lambda would not match the one that was added.
    /// </summary>
    UnityAction clickListener;

    /// <summary>
    /// True only when the current level point's status is hasFinished.
    /// </summary>
    bool winLastBattle
    {
        get
        {
            LevelStatus status = Singleton<GlobalGameController>.Instance.currentLevelPointData.st;
            return status == LevelStatus.hasFinished;
        }
    }

    /// <summary>
    /// A handshake flag between TutorialCoroutine and ContinueDelay. It is reset to false before
    /// each button step, and ContinueDelay sets it 0.5 s after the click.
    /// </summary>
    bool isDelayFinish;



    /// <summary>
    /// playerSave must be cached before ChooseTutorial runs, because every decision there reads and
    /// writes its tutorialData.
    /// </summary>
    void Awake()
    {
        replaceButton = SingleInstance<UI_CanvasOverlay>.Instance.replaceButton;
        playerSave = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave;

        mentor = Singleton<UIGlobalCanvas>.Instance.uiMentor;


        // With no tutorial chosen, no coroutine starts and the component is disabled, so none of
        // its other methods run on their own.
        if (!ChooseTutorial())
        {
            enabled = false;
            return;
        }
        StartCoroutine(EnterTutorial());

    }




    /// <summary>
    /// Prepares the map for the tutorial, waits until the screen is free of panels, plays the
    /// type's intro, then hands over to TutorialCoroutine.
    /// </summary>
    IEnumerator EnterTutorial()
    {
        // Input is blocked from the first frame so the player can't act on the map before the
        // tutorial takes over.
        avoidTouchMask.SetActive(true);
        // For these four types, the camera's drop wait is not forced. Instead the coroutine waits
        // below for the current map to finish initializing before the camera is used.
        // The MapManager singleton may not exist yet when this object wakes, so the coroutine
        // waits until it does before using it.
        yield return new WaitUntil(() => SingleInstance<MapManager>.Instance != null);
        if (tutorialType != TutorialType.UnlockChapter
            && tutorialType != TutorialType.EliteMode
            && tutorialType != TutorialType.HeroUpgrade1
            && tutorialType != TutorialType.HeroUpgrade2)
        {
            // Reset to false by AfterCloseMenu once the tutorial is finished.
            SingleInstance<MapManager>.Instance.mapCamera.dropLPForceWait = true;
        }
        if (tutorialType == TutorialType.UnlockChapter
            || tutorialType == TutorialType.EliteMode
            || tutorialType == TutorialType.HeroUpgrade1
            || tutorialType == TutorialType.HeroUpgrade2)
        {
            yield return new WaitUntil(() => SingleInstance<MapManager>.Instance.currentMap.Initialized);
        }
        // Cleared again in AfterCloseMenu. While set, the MapManager knows a tutorial is running
        // on the map.
        SingleInstance<MapManager>.Instance.inMapTutorial = true;

        // The mask is lowered so the player can dismiss the login reward, reward, interlude and
        // ticket delivery panels. The wait ends only once all four are inactive, and then input is
        // blocked again.
        avoidTouchMask.SetActive(false);
        yield return new WaitWhile(() => SingleInstance<UI_CanvasOverlay>.Instance.LoginRewardPanel.foreground.activeInHierarchy || SingleInstance<UI_RewardPanel>.Instance.foreground.activeInHierarchy || Singleton<UIGlobalCanvas>.Instance.uiInterlude.isActiveAndEnabled || SingleInstance<UI_CanvasOverlay>.Instance.TicketDeliveryPanel.foreground.activeInHierarchy);

        avoidTouchMask.SetActive(true);





        // Only some types have an intro here; the rest fall through, and their dialogs come from
        // the second switch in TutorialCoroutine.
        switch (tutorialType)
        {
            case TutorialType.UnlockChapter:
                yield return new WaitForSeconds(1);
                yield return StartChatByID("c2_d1a", true, 1, true, true);

                // Simulates a press on the section door whose doorID is 1, right after the
                // blocking chat has finished.
                SingleInstance<UI_CanvasOverlay>.Instance.SectionUnlockLogic.SectionDoors.Find(x => x.doorID == 1).OnMouseDownVirtual();
                break;
            case TutorialType.EliteMode:
                yield return StartChatByID("c2_d3a", true, 4, true, true);
                yield return new WaitForSeconds(0.5f);
                // HitLevelPoint runs as a nested coroutine targeting level point id 1. The next
                // wait then needs focusObjects to hold at least one element.
                yield return mapCamera.HitLevelPoint(Array.Find(SingleInstance<MapManager>.Instance.currentMap.levelPoints, x => x.id == 1));
                yield return new WaitUntil(() => focusObjects[0].activeInHierarchy);

                break;
            case TutorialType.HeroUpgrade2:
                break;
            case TutorialType.PowerupStone:
                break;
            case TutorialType.PowerupUpgrade:
                break;
            case TutorialType.RecruitBear:
                yield return StartChatByID("c1_d27a", true, 4, true, true);
                break;
            case TutorialType.RecruitClown:
                break;
            case TutorialType.UnlockLabPanel:
                break;
            case TutorialType.UnlockQuestPanel:

                // Missions are set up before the steps begin, so the quest panel has an item for
                // FindClaimQuestButton to locate at step 1.
                Singleton<QuestPool>.Instance.initMissions();
                break;
            case TutorialType.ThirdFailure:
                // Unlike the other intros, this one passes dialog data from TextDatabase straight
                // to the mentor instead of going through a chat id.
                yield return mentor.ChatCoroutine(Singleton<TextDatabase>.Instance.dialogData.thirdfailure, 4, true, true);
                break;
            case TutorialType.Social1:
                // Social1 unlocks social features itself, lights both notice dots and inserts the
                // fake request as the first child of messageList. FindFakeMsgAcceptBtn later
                // returns the first such item it meets in that list.
                playerSave.tutorialData.unlocksocial = true;
                SingleInstance<MapCanvas>.Instance.UIArkPanel.accountNoticeDot.setDot(true, 1);
                SingleInstance<MapCanvas>.Instance.UIArkPanel.msgNoticeDot.setDot(true, 1);

                var fakefriendrequest = Instantiate(messageItemFakePrefab);
                fakefriendrequest.transform.SetParent(messageList, false);
                fakefriendrequest.transform.SetAsFirstSibling();
                fakefriendrequest.GetComponent<UIFriendMessageItemFake>().Init(Singleton<TextDatabase>.Instance.uielementData.fakefriendrequest, false);
                yield return StartChatByID("c2_d5a", true, 4, true, true);
                break;
            case TutorialType.Social2:
                // Social2 does the same setup without touching unlocksocial, and its fake item is
                // initialized with true instead of false.
                SingleInstance<MapCanvas>.Instance.UIArkPanel.accountNoticeDot.setDot(true, 1);
                SingleInstance<MapCanvas>.Instance.UIArkPanel.msgNoticeDot.setDot(true, 1);

                var fakegiftoffer = Instantiate(messageItemFakePrefab);
                fakegiftoffer.transform.SetParent(messageList, false);
                fakegiftoffer.transform.SetAsFirstSibling();
                fakegiftoffer.GetComponent<UIFriendMessageItemFake>().Init(Singleton<TextDatabase>.Instance.uielementData.fakegiftoffer, true);
                break;
            case TutorialType.LMTshop:
                yield return StartChatByID("c1_d42e", true, 7, true, true);
                break;
            case TutorialType.SoloMode:
                yield return StartChatByID("c2_d23a", true, 4, true, true);
                // When the current map has no level point with id 1, the tutorial is completed at
                // once, before any step or finger exists.
                int levelid = 1;
                var lp = Array.Find(SingleInstance<MapManager>.Instance.currentMap.levelPoints, x => x.id == levelid);
                if (lp == null)
                {
                    CompleteTutorial();
                    yield break;
                }
                yield return new WaitForSeconds(0.5f);
                yield return mapCamera.HitLevelPoint(lp);
                yield return new WaitUntil(() => focusObjects[0].activeInHierarchy);
                yield return StartChatByID("c2_d23b", true, 2, true, true);
                break;
            case TutorialType.FirstGatcha:
                break;
            case TutorialType.SecondGatcha:
                // The named skill is unequipped from every hero in the inventory that holds it.
                // The inner break stops scanning that hero's skills after the first match.
                foreach (Hero hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.Heros)
                {
                    foreach (HeroSkilData hsd in hero.Skills)
                    {
                        if (hsd.id.Equals("PassiveSkill_NapalmBallista"))
                        {
                            hero.UnequipSkill("PassiveSkill_NapalmBallista");
                            break;
                        }
                    }

                }
                break;
            case TutorialType.HeroStone:
                yield return StartChatByID("c1_d42a", true, 4, true, true);
                break;
            case TutorialType.UnlockDailyMission:
                yield return StartChatByID("c1_d30", true, 7, true, true);
                break;
            default:
                break;
        }

        // Started as a separate coroutine instead of nested, so EnterTutorial ends here while the
        // step loop keeps running on this component.
        StartCoroutine(TutorialCoroutine());


    }

    /// <summary>
    /// Walks focusObjects in order. The first switch may replace the target, wait, or set skipOnce.
    /// A null target ends the tutorial. The loop then waits for the target to be active, plays the
    /// step's dialog, and either points at a button and waits for its click or cuts a hole for a
    /// non-button and waits for the mentor.
    /// </summary>
    IEnumerator TutorialCoroutine()
    {
        // One finger serves all steps; it is moved and shown at button steps and hidden again by
        // OnClick or CompleteTutorial.
        finger = Instantiate(fingerPrefab);
        finger.transform.localScale *= 0.5f;
        finger.transform.SetParent(transform.parent, false);
        finger.SetActive(false);



        // btn is declared outside the loop, so the click lambda built at each step reads its
        // current value when it is invoked.
        GameObject target = null;
        Button btn = null;
        // A one-shot flag: when set, the rest of the current step is skipped and the flag is
        // cleared before the next step.
        bool skipOnce = false;

        for (int i = 0; i < focusObjects.Count; i++)
        {
            // The default focus size is 512 for every step; HeroLevelUp steps 3 and 4 shrink it to
            // 300.
            float circleSize = 512;
            target = focusObjects[i];
            // When true, the replace button stays hidden until the running chat reaches the point
            // DialogEventManager reports through inChatButLast.
            bool manualReplaceButton = true;

            switch (tutorialType)
            {
                case TutorialType.SecondGatcha:
                    // SecondGatcha replaces steps 4 and 6 with objects found at runtime. Step 6
                    // first waits for the skill panel to finish loading, because its buttons don't
                    // exist before then.
                    if (i == 4)
                    {
                        target = FindFireKnight(heroPanelContent);
                    }
                    if (i == 6)
                    {
                        yield return new WaitUntil(() => SingleInstance<UI_CanvasOverlay>.Instance.SkillPanel.IsLoaded);
                        target = FindNapalmBallista();
                    }
                    break;
                case TutorialType.DrinkXPPotion:

                    // Step 3 waits until the hero information panel has built its potion group,
                    // since FindXPPotion reads the potion buttons' amount labels.
                    if (i == 1)
                    {
                        target = FindFireKnight(heroPanelContent);
                    }
                    if (i == 3)
                    {
                        yield return new WaitUntil(() => SingleInstance<UI_CanvasOverlay>.Instance.HeroInformationPanel.initializedPotionGroup);
                        target = FindXPPotion(potionPanel);
                    }
                    break;
                case TutorialType.HeroLevelUp:
                    if (i == 1)
                    {
                        target = FindFireKnight(heroPanelContent);
                    }
                    // At HeroLevelUp step 5 the player gets control while the hero panel is open.
                    // The second wait after the 3 s pause catches the panel being reopened. The
                    // step is skipped when the ark panel has meanwhile closed.
                    if (i == 5)
                    {
                        yield return Singleton<DialogEventManager>.Instance.ChatCoroutine("c1_d16f", showMask: true, position: 2);
                        avoidTouchMask.SetActive(false);
                        yield return new WaitWhile(() => SingleInstance<UI_CanvasOverlay>.Instance.HeroInformationPanel.foreground.activeInHierarchy);
                        yield return new WaitForSeconds(3);
                        yield return new WaitWhile(() => SingleInstance<UI_CanvasOverlay>.Instance.HeroInformationPanel.foreground.activeInHierarchy);


                        if (SingleInstance<MapCanvas>.Instance.UIArkPanel.currentState == UI_ArkPanel.panelState.closed)
                        {
                            skipOnce = true;
                        }


                    }
                    break;
                case TutorialType.HeroStone:
                    if (i == 1)
                    {
                        target = FindFireKnight(heroPanelContent);
                    }
                    break;
                case TutorialType.PowerupEquip:
                    if (i == 3)
                    {
                        target = FindChoosePUButton(heroPanelContent);
                    }
                    break;
                // Uses the hero picked by HeroStoneEnoughToEvolve. At step 3, a hero already at
                // max level skips the potion step. Otherwise the first potion button showing a
                // count above zero is targeted; if there is none, the chat plays, the flag is set,
                // and the null target ends the tutorial.
                case TutorialType.HeroUpgrade1:
                    if (i == 1)
                    {
                        target = FindHero(heroPanelContent, heroID);
                    }
                    else if (i == 3)
                    {
                        if (LevelEnoughToEvolve(heroID))
                        {
                            skipOnce = true;
                            avoidTouchMask.SetActive(false);
                        }
                        else
                        {
                            target = FindXPPotion(potionPanel);
                            if (target == null)
                            {
                                yield return StartChatByID("c1_d64", false, 2, true, false);

                                playerSave.tutorialData.heroStoneUpgrade = true;
                                avoidTouchMask.SetActive(false);
                            }

                        }
                    }

                    break;
                case TutorialType.HeroUpgrade2:
                    if (i == 1)
                    {
                        target = FindHero(heroPanelContent, heroID);
                    }

                    break;
                case TutorialType.PowerupStone:
                    // For PowerupStone, step 1 targets the lab button of the genre returned by
                    // FindPUStone; when that is none, the null target ends the tutorial. Step 3
                    // targets the tier-2 node's info button, and it is dropped when it is
                    // inactive.
                    switch (i)
                    {
                        case 1:
                            target = FindPowerupButton(powerupPanel, FindPUStone());
                            break;
                        case 2:
                            target = FindPowerupTier2();
                            break;
                        case 3:
                            target = FindPowerupStoneDetailsInfo(FindPowerupTier2().transform);
                            if (!target.activeInHierarchy) target = null;
                            break;
                        default:
                            break;
                    }
                    break;
                case TutorialType.PowerupUpgrade:
                    if (i == 1)
                    {
                        target = FindPowerupButton(powerupPanel, puGenre);
                    }
                    else if (i == 2)
                    {
                        // The card panel is scrolled to 0.7 of its normalized vertical range
                        // first, so the upgrade button is in view before it is looked up.
                        SingleInstance<UI_CanvasOverlay>.Instance.PowerupCardPanel.GetComponentInChildren<ScrollRect>().verticalNormalizedPosition = 0.7f;
                        target = FindUpgradeButton(powerupCardContent);
                    }
                    break;
                case TutorialType.RecruitBear:
                    // RecruitBear steps 3 to 6 are the XP-potion part, and all four are skipped
                    // once heroDrinkXp is already set. Step 3 frees input until the hero panel
                    // filler is done replacing the battle deck, then targets the same hero again.
                    switch (i)
                    {
                        case 1:
                            target = FindHero(heroPanelContent, 10002);
                            break;
                        case 3:
                            if (playerSave.tutorialData.heroDrinkXp)
                            {
                                skipOnce = true;
                            }
                            else
                            {
                                avoidTouchMask.SetActive(false);
                                yield return new WaitUntil(() => !SingleInstance<MapCanvas>.Instance.HeroPanelContentFiller.isReplacingBattleDeck);
                                avoidTouchMask.SetActive(true);
                                target = FindHero(heroPanelContent, 10002);
                            }
                            break;
                        case 4:
                            if (playerSave.tutorialData.heroDrinkXp)
                            {
                                skipOnce = true;
                            }
                            break;
                        case 5:
                            if (playerSave.tutorialData.heroDrinkXp)
                            {
                                skipOnce = true;
                            }
                            else
                            {
                                yield return new WaitUntil(() => SingleInstance<UI_CanvasOverlay>.Instance.HeroInformationPanel.initializedPotionGroup);
                                target = FindXPPotion(potionPanel);
                            }

                            break;
                        case 6:
                            if (playerSave.tutorialData.heroDrinkXp)
                            {
                                skipOnce = true;
                            }
                            break;
                        default:
                            break;

                    }
                    break;
                case TutorialType.RecruitClown:
                    if (i == 1)
                    {
                        target = FindHero(heroPanelContent, 10003);
                    }
                    break;
                case TutorialType.UnlockQuestPanel:
                    if (i == 1)
                    {
                        target = FindClaimQuestButton(questPanelContent);
                    }
                    else if (i == 2)
                    {
                        // Reveals the daily events button and lets the player close the ark panel;
                        // CompleteTutorial hides the button again.
                        SingleInstance<MapCanvas>.Instance.DailyEventsButton.SetActive(true);
                        avoidTouchMask.SetActive(false);
                        yield return new WaitUntil(() => SingleInstance<MapCanvas>.Instance.UIArkPanel.currentState == UI_ArkPanel.panelState.closed);
                        avoidTouchMask.SetActive(true);

                    }
                    break;
                case TutorialType.Social1:
                    switch (i)
                    {
                        case 2:
                            target = FindFakeMsgAcceptBtn(messageList);
                            break;
                        case 4:
                            // Both notice dots are cleared at step 4, once the fake message has
                            // been handled.
                            SingleInstance<MapCanvas>.Instance.UIArkPanel.accountNoticeDot.setDot(false, 0);
                            SingleInstance<MapCanvas>.Instance.UIArkPanel.msgNoticeDot.setDot(false, 0);
                            target = FindFirendItemCatfishballs(friendList);
                            break;
                        case 5:
                            target = FindTwins();
                            break;
                        case 6:
                            target = FindBorrowButton();
                            break;
                        default:
                            break;
                    }
                    break;
                case TutorialType.Social2:
                    switch (i)
                    {
                        case 2:
                            target = FindFakeMsgAcceptBtn(messageList);
                            break;
                        case 3:
                            break;
                        case 4:
                            SingleInstance<MapCanvas>.Instance.UIArkPanel.accountNoticeDot.setDot(false, 0);
                            SingleInstance<MapCanvas>.Instance.UIArkPanel.msgNoticeDot.setDot(false, 0);
                            target = FindFirendItemCatfishballs(friendList);
                            break;
                        default:
                            break;
                    }
                    break;
                case TutorialType.SoloMode:

                    // SoloMode steps 0 and 1 are skipped when the prebattle panel is already on
                    // solo difficulty.
                    if (i == 0)
                    {
                        if (UI_PrebattlePanelScript.currentDifficulty == LevelDifficulty.solo)
                        {
                            skipOnce = true;
                        }

                    }
                    if (i == 1)
                    {
                        if (UI_PrebattlePanelScript.currentDifficulty == LevelDifficulty.solo)
                        {
                            skipOnce = true;
                        }

                    }
                    break;
                default:
                    break;
            }

            // A skipped step never reaches the null check, the active wait or any dialog. target
            // is reassigned at the top of the next iteration anyway.
            if (skipOnce)
            {
                skipOnce = false;
                continue;
            }


            // A missing target ends the coroutine through CompleteTutorial, so progress is
            // uploaded and AfterCloseMenu clears inMapTutorial. The masks are removed here too.
            if (target == null)
            {
                if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.TUTORIAL, DebugLogUtility.Degree.HIGH)) Debug.LogError("No handler for null reference in tutorial " + tutorialType);
                SingleInstance<MapCanvas>.Instance.ScreenFocusMask(false, new Vector2(), 512);
                SingleInstance<UITutorialScreenMask>.Instance.Hide();
                avoidTouchMask.SetActive(false);
                CompleteTutorial();
                yield break;
            }
            // Waits until the target is active in the hierarchy, for instance after the panel
            // holding it has opened.
            yield return new WaitUntil(() => target.activeInHierarchy);

            // A target without a Button takes the hole-mask path below instead of waiting for a
            // click.
            btn = target.GetComponent<Button>();

            switch (tutorialType)
            {
                // The second switch plays the dialog for each step. StartChatByID with false only
                // starts the chat, so the step goes on to focusing while the dialog is still on
                // screen.
                case TutorialType.FirstGatcha:

                    switch (i)
                    {
                        case 0:
                            yield return StartChatByID("c1_d58c", false, 6);
                            break;
                        case 1:
                            yield return StartChatByID("c1_d58d", false, 5);
                            break;
                        case 3:
                            // firstGatcha is set here, during the step, rather than in
                            // CompleteTutorial.
                            playerSave.tutorialData.firstGatcha = true;
                            yield return StartChatByID("c1_d58e", false, 7);
                            break;
                        case 4:
                            yield return StartChatByID("c1_d58f", false, 0);
                            break;
                        case 5:
                            
                            // Step 5 unlocks the hero button and waits 1.5 s before hiding the
                            // gacha reward panel and starting the closing chat.
                            playerSave.tutorialData.unlockHero = true;
                            SingleInstance<UI_CanvasOverlay>.Instance.HeroButton.setButtonInteractable();
                            yield return new WaitForSeconds(1.5f);

                            SingleInstance<UI_GachaRewardPanel>.Instance.hidePanel();
                            yield return StartChatByID("c1_d58o", false, 7);
                            break;
                        default:
                            break;
                    }
                    break;
                case TutorialType.SecondGatcha:
                    switch (i)
                    {
                        case 0:
                            yield return StartChatByID("c1_d58g", false, 6);
                            break;
                        case 1:
                            yield return StartChatByID("c1_d58h", false, 4);
                            break;
                        case 3:
                            // The flag is set before the 4 s pause and the blocking chat; the
                            // reward panel is hidden only after that chat has finished.
                            playerSave.tutorialData.secondGatcha = true;
                            yield return new WaitForSeconds(4);
                            yield return StartChatByID("c1_d58i", true, 5);
                            SingleInstance<UI_GachaRewardPanel>.Instance.hidePanel();
                            yield return StartChatByID("c1_d58j", false, 5, true, false);
                            break;
                        case 4:
                            yield return StartChatByID("c1_d58k", false, 4);
                            break;
                        case 5:
                            yield return StartChatByID("c1_d58l", false, 4);
                            break;
                        case 6:
                            yield return StartChatByID("c1_d58m", false, 0);
                            break;
                        case 7:
                            yield return StartChatByID("c1_d58n", false, 0);
                            break;
                        default:
                            break;
                    }
                    break;
                case TutorialType.ThirdGatcha:
                    switch (i)
                    {
                        case 0:
                            yield return StartChatByID("c1_d60", false, 2);
                            break;
                        default:
                            break;
                    }
                    break;
                case TutorialType.DrinkXPPotion:
                    switch (i)
                    {
                        case 0:
                            yield return StartChatByID("c1_d18b", false, 7);
                            break;
                        case 1:
                            yield return StartChatByID("c1_d18c", false, 4);
                            break;
                        case 2:
                            yield return StartChatByID("c1_d18d", false, 6);
                            break;
                        case 3:
                            yield return StartChatByID("c1_d18e", false, 5);
                            break;
                        case 4:
                            yield return StartChatByID("c1_d18f", false, 5);
                            break;
                        case 5:
                            // Frees input until the player closes the ark panel, then unlocks the
                            // shop and waits out the ark transition before chatting.
                            avoidTouchMask.SetActive(false);
                            yield return new WaitUntil(() => SingleInstance<MapCanvas>.Instance.UIArkPanel.currentState == UI_ArkPanel.panelState.closed);

                            avoidTouchMask.SetActive(true);
                            playerSave.tutorialData.unlockShop = true;
                            SingleInstance<UI_CanvasOverlay>.Instance.ShopButton.setButtonInteractable();
                            yield return new WaitWhile(() => SingleInstance<MapCanvas>.Instance.UIArkPanel.inTransition);
                            yield return StartChatByID("c1_d58a", false, 7);
                            break;
                        default:
                            break;

                    }
                    break;
                case TutorialType.RecruitBear:
                    switch (i)
                    {
                        case 0:
                            yield return StartChatByID("c1_d27b", false, 7);
                            break;
                        case 1:
                            yield return StartChatByID("c1_d27c", false, 3);
                            break;
                        case 2:
                            yield return StartChatByID("c1_d27d", false, 6);
                            break;
                        case 3:
                            yield return StartChatByID("c1_d18c", false, 4);
                            break;
                        case 4:
                            yield return StartChatByID("c1_d18d", false, 2);
                            break;
                        case 5:
                            yield return StartChatByID("c1_d18e", false, 5);
                            break;
                        case 6:
                            yield return StartChatByID("c1_d18f", false, 5);
                            break;
                        default:
                            break;
                    }
                    break;
                case TutorialType.RecruitClown:
                    switch (i)
                    {
                        case 0:
                            yield return StartChatByID("c1_d52a", false, 7);
                            break;
                        case 1:
                            yield return StartChatByID("c1_d52b", false, 1);
                            break;
                        default:
                            break;

                    }
                    break;
                case TutorialType.HeroLevelUp:
                    switch (i)
                    {
                        case 0:
                            yield return StartChatByID("c1_d16a", false, 7);
                            break;
                        case 1:
                            yield return StartChatByID("c1_d16b", false, 4);
                            break;
                        case 2:
                            yield return StartChatByID("c1_d16c", false, 6);
                            break;
                        case 3:
                            yield return StartChatByID("c1_d16d", false, 1);
                            circleSize = 300;
                            break;
                        case 4:
                            yield return StartChatByID("c1_d16e", false, 2);
                            circleSize = 300;
                            break;
                        default:
                            break;
                    }
                    break;
                case TutorialType.HeroStone:
                    switch (i)
                    {
                        case 2:
                            yield return StartChatByID("c1_d42d", false, 6);
                            break;
                        case 3:
                            yield return StartChatByID("c1_d42f", false, 6);
                            break;
                    }
                    break;
                case TutorialType.UnlockZombieGallery:
                    switch (i)
                    {
                        case 0:
                            yield return StartChatByID("c1_d44a", false, 7);
                            break;
                    }
                    break;
                case TutorialType.PowerupEquip:
                    switch (i)
                    {
                        case 1:
                            yield return StartChatByID("c2_d13", false, 4);
                            break;
                        case 2:
                            yield return StartChatByID("c2_d14a", false, 4);
                            break;
                        case 3:
                            yield return StartChatByID("c2_d14b", false, 4);
                            break;
                    }
                    break;
                case TutorialType.EliteMode:
                    switch (i)
                    {
                        case 0:
                            yield return StartChatByID("c2_d3b", false, 4);
                            break;
                        case 1:
                            yield return StartChatByID("c2_d3c", false, 5);
                            break;
                    }
                    break;
                case TutorialType.HeroUpgrade1:
                    switch (i)
                    {
                        case 0:

                            string heroname = string.Empty;
                            // Builds a lookup key from the hero's CharacterAvatar name, kept as
                            // lowercase letters only, plus "_s". The first line of
                            // gotenoughherostone is filled with the found name, or with a single
                            // space when the lookup fails.
                            if (Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(((CharacterAvatar)heroID).ToString().KeepAlphabeticalAndTransToLower() + "_s", out heroname))
                            {
                                Singleton<TextDatabase>.Instance.dialogData.gotenoughherostone[0].InsertVariable(new string[] { heroname });
                            }
                            else
                            {
                                Singleton<TextDatabase>.Instance.dialogData.gotenoughherostone[0].InsertVariable(new string[] { " " });
                                if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.TUTORIAL, DebugLogUtility.Degree.HIGH)) Debug.LogError("Failed to find target hero's name of id:  " + heroID);
                            }

                            // mentor.Chat is not awaited, so step 0 moves on while the mentor is
                            // speaking.
                            mentor.Chat(Singleton<TextDatabase>.Instance.dialogData.gotenoughherostone, 7, false, true);
                            break;
                        case 1:
                            // Step 1 uses a manually skipped mentor line instead of
                            // DialogEventManager, which is why the replace-button wait below
                            // leaves out these steps.
                            mentor.SetPositions(4);
                            mentor.Say(new SingleDialogData()
                            {
                                speaker = CharacterAvatar.Mentor,
                                content = Singleton<TextDatabase>.Instance.dialogData.tutorial_clickhere,
                                manualSkip = true
                            });
                            break;
                        case 3:
                            // The chat chosen depends on whether the owned XP potions cover the
                            // remaining XP. The flag is set either way, so HeroUpgrade1 isn't
                            // chosen again.
                            if (!XPPotionEnoughToEvolve(heroID))
                            {
                                yield return StartChatByID("c1_d64", false, 2);

                            }
                            else
                            {
                                yield return StartChatByID("c1_d63", false, 2);


                            }
                            playerSave.tutorialData.heroStoneUpgrade = true;
                            avoidTouchMask.SetActive(false);
                            break;
                        case 4:
                            // Without enough gold, the chat plays, the flag is set, the coroutine
                            // waits for the mentor to finish, and then the tutorial ends early.
                            if (!GoldsEnoughToEvolve())
                            {
                                yield return StartChatByID("c1_d65", false, 2, true, true);

                                playerSave.tutorialData.heroStoneUpgrade = true;
                                yield return new WaitWhile(() => mentor.isShowing);
                                CompleteTutorial();
                                yield break;
                            }

                            // One frame is yielded so inLvluporEvolve can turn true before the
                            // wait reads it. Setting heroUpgrade2 here makes CompleteTutorial play
                            // its closing chat and keeps HeroUpgrade2 from being chosen later.
                            avoidTouchMask.SetActive(true);
                            yield return null;
                            yield return new WaitWhile(() => SingleInstance<UI_CanvasOverlay>.Instance.HeroInformationPanel.inLvluporEvolve);
                            Singleton<DialogEventManager>.Instance.StartChat("c2_d9a", false, false, 4);
                            playerSave.tutorialData.heroStoneUpgrade = true;
                            playerSave.tutorialData.heroUpgrade2 = true;
                            break;
                        default:
                            break;
                    }
                    break;
                case TutorialType.HeroUpgrade2:
                    switch (i)
                    {
                        case 0:
                            yield return StartChatByID("c2_d10a", false, 4);
                            break;
                        case 2:
                            yield return StartChatByID("c2_d10b", false, 4);
                            break;
                        case 3:
                            yield return StartChatByID("c2_d10c", false, 4);
                            break;

                        default:
                            break;
                    }


                    break;
                case TutorialType.PowerupStone:
                    switch (i)
                    {
                        case 0:
                            yield return StartChatByID("c2_d16a", false, 4);
                            break;
                        case 2:
                            yield return StartChatByID("c2_d16b", false, 1);
                            break;
                        case 3:
                            yield return StartChatByID("c2_d16c", false, 1);
                            break;
                        default:
                            break;
                    }
                    break;
                case TutorialType.PowerupUpgrade:
                    switch (i)
                    {
                        case 0:
                            yield return StartChatByID("c2_d17a", false, 7);
                            break;
                        case 1:
                            yield return StartChatByID("c2_d17b", false, 9);
                            break;
                        default:
                            break;
                    }
                    break;
                case TutorialType.UnlockLabPanel:
                    // UnlockLabPanel shows the same mentor line at every step.
                    Singleton<UIGlobalCanvas>.Instance.uiMentor.ResetPosition();
                    Singleton<UIGlobalCanvas>.Instance.uiMentor.Say(Singleton<TextDatabase>.Instance.dialogData.tutorial_unlockLabPanel, true);
                    break;
                case TutorialType.UnlockQuestPanel:
                    switch (i)
                    {
                        case 0:
                            yield return StartChatByID("c1_d12a", false, 7);
                            break;
                        case 1:
                            yield return StartChatByID("c1_d12b", false, 1);
                            // For this step the replace button is shown at once, without waiting
                            // on the chat.
                            manualReplaceButton = false;
                            break;
                        case 2:
                            yield return StartChatByID("c1_d46a", true, 4, true, true);
                            yield return StartChatByID("c1_d46b", false, 6);
                            break;
                        default:
                            break;
                    }
                    break;
                case TutorialType.UnlockChapter:
                    switch (i)
                    {
                        case 0:
                            yield return StartChatByID("c2_d1c", false, 1);
                            break;
                        default:
                            break;
                    }
                    break;
                case TutorialType.Social1:
                    switch (i)
                    {
                        case 0:
                            yield return StartChatByID("c2_d5b", false, 7);
                            break;
                        case 1:
                            yield return StartChatByID("c2_d5c", false, 3);
                            break;
                        case 2:
                            yield return StartChatByID("c2_d5d", false, 5);
                            break;
                        case 3:
                            yield return StartChatByID("c2_d5e", true, 5, true, true);
                            yield return StartChatByID("c2_d5f", false, 3);
                            break;
                        case 4:
                            yield return StartChatByID("c2_d5g", false, 4);
                            break;
                        case 5:
                            yield return StartChatByID("c2_d5h", true, 0);
                            yield return StartChatByID("c2_d5i", false, 0);
                            break;
                        case 6:
                            yield return StartChatByID("c2_d5j", false, 5);
                            break;
                        case 7:
                            SingleInstance<UI_CanvasOverlay>.Instance.HeroInformationPanel.hidePanel();
                            SingleInstance<UI_CanvasOverlay>.Instance.UIFriendPersonalPage.hidePanel();
                            yield return StartChatByID("c2_d5k", false, 7);
                            break;
                        default:
                            break;
                    }
                    break;
                case TutorialType.Social2:
                    switch (i)
                    {
                        case 0:
                            yield return StartChatByID("c2_d6a", false, 7);
                            break;
                        case 2:
                            yield return StartChatByID("c2_d6b", false, 1);
                            break;
                        case 3:
                            // Frees input until the reward panel closes, then plays one blocking
                            // chat and one non-blocking chat.
                            avoidTouchMask.SetActive(false);
                            yield return new WaitUntil(() => !SingleInstance<UI_RewardPanel>.Instance.foreground.activeInHierarchy);
                            avoidTouchMask.SetActive(true);
                            yield return StartChatByID("c2_d6c", true, 3, true, true);
                            yield return StartChatByID("c2_d6e", false, 3);
                            break;
                        case 5:
                            yield return StartChatByID("c2_d6d", false, 5);
                            break;
                        default:
                            break;
                    }
                    break;
                case TutorialType.SoloMode:
                    switch (i)
                    {
                        case 0:
                            yield return StartChatByID("c2_d23c", false, 3);
                            break;
                        case 1:
                            yield return StartChatByID("c2_d23d", false, 3);
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }


            // The finger is shown only for UI buttons. The default offset is (-20, 10, 0).
            // Per-step offsets apply only when the lists match in length: 5 focus objects with 4
            // offsets means every step uses the default.
            if (btn != null && target.GetComponent<RectTransform>() != null)
            {
                Vector3 offset = new Vector3(-20, 10, 0);
                if (fingerOffsets.Count == focusObjects.Count) offset = fingerOffsets[i];
                // Waits for the ark panel to stop moving, so the finger is placed at the button's
                // final position.
                yield return new WaitUntil(() => !SingleInstance<MapCanvas>.Instance.UIArkPanel.inTransition);
                finger.SetActive(true);
                finger.transform.position = target.transform.GetWorldPositionOfUIRect(UIRectPoint.top) + offset;
                finger.GetComponentInChildren<Animator>().Play("Finger_FloatUpDown_2");
            }

            // A non-button step cuts a focus hole and waits for the mentor to finish, plus 0.5 s,
            // instead of waiting for a click. The one-frame yield gives mentor.isShowing time to
            // be raised.
            if (btn == null)
            {
                MakeHole(target, circleSize);
                yield return null;
                yield return new WaitWhile(() => mentor.isShowing);

                yield return new WaitForSeconds(0.5f);
                SingleInstance<UITutorialScreenMask>.Instance.Hide();
                SingleInstance<MapCanvas>.Instance.ScreenFocusMask(false, new Vector2(), 512);

                finger.SetActive(false);
                yield return new WaitWhile(() => mentor.isShowing);
            }
            else
            {



                // The listener is added before the replace button is registered; OnClick removes
                // it again after the first click.
                clickListener = () => OnClick(btn);
                btn.onClick.AddListener(clickListener);
                // Clears the previous step's handlers before the new registration, so a press
                // never fires an older step's listener.
                replaceButton.onClick.RemoveAllListeners();
                btn.FocusMapUIButtonAndRegisterReplaceButton(replaceButton, circleSize);




                if (manualReplaceButton)
                {
                    replaceButton.gameObject.SetActive(false);
                    // HeroUpgrade1 steps 0 to 2 speak through the mentor rather than
                    // DialogEventManager, so waiting on inChatButLast is skipped for them.
                    if (!(tutorialType == TutorialType.HeroUpgrade1 && (i == 0 || i == 1 || i == 2)))
                    {
                        yield return new WaitWhile(() => Singleton<DialogEventManager>.Instance.inChatButLast);
                    }
                    replaceButton.gameObject.SetActive(true);
                }
                else
                {
                    replaceButton.gameObject.SetActive(true);
                }

                // Reset before the wait, so a flag left over from the previous step's
                // ContinueDelay can't end this step early.
                isDelayFinish = false;

                yield return new WaitUntil(() => isDelayFinish);


            }

            // For hero upgrade types, each step also waits for any level-up or evolve animation.
            // The one-frame yield lets inLvluporEvolve turn true first.
            if (tutorialType == TutorialType.RecruitBear || tutorialType == TutorialType.HeroUpgrade1 || tutorialType == TutorialType.HeroUpgrade2)
            {
                yield return null;
                yield return new WaitWhile(() => SingleInstance<UI_CanvasOverlay>.Instance.HeroInformationPanel.inLvluporEvolve);
            }


        }


        // After the last step, the coroutine waits for any chat still running before finishing.
        yield return new WaitWhile(() => Singleton<DialogEventManager>.Instance.inChat);

        if (tutorialType == TutorialType.RecruitBear || tutorialType == TutorialType.HeroUpgrade1 || tutorialType == TutorialType.HeroUpgrade2)
        {
            yield return null;
            yield return new WaitWhile(() => SingleInstance<UI_CanvasOverlay>.Instance.HeroInformationPanel.inLvluporEvolve);
        }

        // Reached only when every step has run; the early exits call CompleteTutorial themselves.
        CompleteTutorial();
    }







    /// <summary>
    /// Runs once per button step. It unhooks the stored listener, hides the finger, the replace
    /// button, both masks and the mentor, then starts ContinueDelay, which releases the waiting
    /// step.
    /// </summary>
    void OnClick(Button btn)
    {
        if (btn != null)
        {
            btn.onClick.RemoveListener(clickListener);
        }
        finger.SetActive(false);

        replaceButton.HideReplaceButton();
        SingleInstance<MapCanvas>.Instance.ScreenFocusMask(false, new Vector2(), 512);
        SingleInstance<UITutorialScreenMask>.Instance.Hide();
        Singleton<UIGlobalCanvas>.Instance.uiMentor.Hide();
        StartCoroutine(ContinueDelay());
    }

    /// <summary>
    /// Shows the screen mask and places its opening at the target. Non-UI targets are converted
    /// from world space through the map camera onto the MapCanvas; UI targets use their transform
    /// position directly.
    /// </summary>
    void MakeHole(GameObject _target, float circleSize)
    {
        SingleInstance<UITutorialScreenMask>.Instance.Show();
        Vector2 focusObjectPos;
        if (_target.GetComponent<RectTransform>() == null)
        {
            focusObjectPos = SingleInstance<MapCanvas>.Instance.GetComponent<RectTransform>().WorldToCanvasPosition(mapCamera.GetComponent<Camera>(), _target.transform.position);
        }
        else
        {
            focusObjectPos = _target.transform.position;
        }
        switch (tutorialType)
        {
            // EliteMode shifts the ellipse 150 units to the right. EliteMode and PowerupEquip use
            // a 1024 by 512 ellipse; every other type uses a 512 circle.
            case TutorialType.EliteMode:
                focusObjectPos += Vector2.right * 150;
                SingleInstance<MapCanvas>.Instance.ScreenFocusMaskEllipse(true, focusObjectPos, 1024, 512);
                break;
            case TutorialType.PowerupEquip:
                SingleInstance<MapCanvas>.Instance.ScreenFocusMaskEllipse(true, focusObjectPos, 1024, 512);
                break;
            default:
                SingleInstance<MapCanvas>.Instance.ScreenFocusMask(true, focusObjectPos, 512);

                break;
        }

    }

    /// <summary>
    /// Counts 0.5 s of unscaled time, so the delay still passes when Time.timeScale is 0; at 60 fps
    /// that is about 30 frames. It then sets isDelayFinish.
    /// </summary>
    IEnumerator ContinueDelay()
    {
        float timer = 0.5f;
        yield return new WaitUntil(() =>
        {
            if (timer > 0)
            {
                timer -= Time.unscaledDeltaTime;
                return false;
            }
            else return true;
        });
        isDelayFinish = true;
    }

    /// <summary>
    /// Returns true and fills focusObjects and fingerOffsets when a tutorial should run. The branch
    /// order is the priority order, and only the first matching branch applies. Many branches set
    /// their save flags at selection time, so those tutorials count as shown even if the run never
    /// finishes.
    /// </summary>
    bool ChooseTutorial()
    {
        LevelPointProgressData lppd = Singleton<GlobalGameController>.Instance.currentLevelPointData;
        // An unfinished level can only lead to ThirdFailure, which needs a deathCount of at least
        // 3 and runs once, because its flag is set here.
        if (lppd.st != LevelStatus.hasFinished)
        {
            if (playerSave.basicData.deathCount >= 3 && !playerSave.tutorialData.thirdFailure)
            {
                tutorialType = TutorialType.ThirdFailure;
                playerSave.tutorialData.thirdFailure = true;
            }
            else
            {
                return false;
            }
        }


        // Apart from ThirdFailure, tutorials run only after a win, unless testAllTutorials is on.
        if (!winLastBattle && !Singleton<GlobalGameController>.Instance.testAllTutorials && tutorialType != TutorialType.ThirdFailure) return false;

        // set the priorities of tutorial
        if (Singleton<GlobalGameController>.Instance.testAllTutorials && tutorialType != TutorialType.ThirdFailure)
        {
            // Test mode picks by level point id without checking the done flags, so the same
            // tutorial can be replayed; it still sets the unlock flags the steps depend on.
            if (lppd.id == 0)
            {

                tutorialType = TutorialType.HeroLevelUp;
                playerSave.tutorialData.unlockHero = true;
                playerSave.tutorialData.unlockSetting = true;

                SingleInstance<UI_CanvasOverlay>.Instance.HeroButton.setButtonInteractable();
            }
            else if (lppd.id == 2)
            {
                tutorialType = TutorialType.FirstGatcha;
                playerSave.tutorialData.fakeGatcha1 = true;
                SingleInstance<MapCanvas>.Instance.GatchaShop.updateGachaButtons();
            }
            else if (lppd.id == 3)
            {
                playerSave.tutorialData.unlockHero = true;
                playerSave.tutorialData.fakeGatcha4 = true;
                SingleInstance<UI_CanvasOverlay>.Instance.HeroButton.setButtonInteractable();

                tutorialType = TutorialType.RecruitBear;

            }
            else if (lppd.id == 4)
            {
                tutorialType = TutorialType.SecondGatcha;
                playerSave.tutorialData.fakeGatcha2 = true;
                SingleInstance<MapCanvas>.Instance.GatchaShop.updateGachaButtons();
            }

            else if (lppd.id == 5)
            {
                tutorialType = TutorialType.ThirdGatcha;
                playerSave.tutorialData.fakeGatcha3 = true;
                AnalyticsManager.sendTutorialFunnelEvent(AnalyticsManager.tutorialFunnelEvent.I56_Bundle);
            }
            else if (lppd.id == 0)
            {
                tutorialType = TutorialType.DrinkXPPotion;
            }
            else if (lppd.id == 6)
            {
                tutorialType = TutorialType.RecruitClown;

            }
            else if (lppd.id == 7)
            {
                tutorialType = TutorialType.UnlockQuestPanel;
                playerSave.tutorialData.unlockQuest = true;
                SingleInstance<UI_CanvasOverlay>.Instance.QuestButton.setButtonInteractable();
            }
            else if (lppd.id == 9)
            {
                tutorialType = TutorialType.UnlockZombieGallery;
            }

            else if (lppd.id == 10)
            {
                tutorialType = TutorialType.HeroStone;
                playerSave.basicData.fakeLimitedItemSequenceAfterRescueClown = true;
            }
            else if (lppd.id == 11)
            {
                tutorialType = TutorialType.LMTshop;
            }

            else if (lppd.id == 12)
            {
                tutorialType = TutorialType.Social1;
            }
            else if (lppd.id == 14)
            {
                tutorialType = TutorialType.Social2;
            }
            else if (lppd.id == 15)
            {
                tutorialType = TutorialType.UnlockChapter;
            }
            else if (lppd.id == 16)
            {
                tutorialType = TutorialType.EliteMode;
            }
            else if (lppd.id == 18)
            {
                tutorialType = TutorialType.PowerupEquip;
            }
            else if (lppd.id == 19)
            {
                tutorialType = TutorialType.PowerupStone;
            }
            else if (lppd.id == 20)
            {
                tutorialType = TutorialType.SoloMode;
            }
            else if (!playerSave.tutorialData.unlockLab && HeroPowerUpManager.GetMaxTierOfAllUnlockedPowerup() > 0)
            {
                tutorialType = TutorialType.UnlockLabPanel;
            }
            else if (!playerSave.tutorialData.heroStoneUpgrade && HeroStoneEnoughToEvolve())
            {
                tutorialType = TutorialType.HeroUpgrade1;
            }
            else if (playerSave.tutorialData.usepustone && !playerSave.tutorialData.puUpgrade && !ExistPUOfEvolved() && PUStoneEnoughToEvolve())
            {
                tutorialType = TutorialType.PowerupUpgrade;
            }
            else if (playerSave.tutorialData.heroStoneUpgrade && !playerSave.tutorialData.heroUpgrade2 && !ExistHeroOfEvolved() && HeroStoneEnoughToEvolve() && LevelEnoughToEvolve(heroID) && GoldsEnoughToEvolve())
            {
                tutorialType = TutorialType.HeroUpgrade2;
            }


        }
        else if (tutorialType != TutorialType.ThirdFailure)
        {
            // Normal mode requires the matching done flag to be false. Each branch sets the flags
            // and unlocks buttons that the chosen tutorial's steps rely on.
            if (lppd.id == 0 && !playerSave.tutorialData.heroLvlUp)
            {

                tutorialType = TutorialType.HeroLevelUp;
                SingleInstance<UI_CanvasOverlay>.Instance.HeroButton.setButtonInteractable();
                playerSave.tutorialData.unlockSetting = true;
                playerSave.tutorialData.unlockHero = true;
                playerSave.tutorialData.heroLvlUp = true;

            }
            else if (lppd.id == 2 && !playerSave.tutorialData.firstGatcha)
            {
                tutorialType = TutorialType.FirstGatcha;
                playerSave.tutorialData.fakeGatcha1 = true;
                SingleInstance<MapCanvas>.Instance.GatchaShop.updateGachaButtons();
                playerSave.tutorialData.unlockShop = true;
                playerSave.tutorialData.unlockSetting = true;
                SingleInstance<UI_CanvasOverlay>.Instance.ShopButton.setButtonInteractable();
                SingleInstance<UI_CanvasOverlay>.Instance.AccountButton.setButtonInteractable();
            }
            else if (lppd.id == 3 && !playerSave.tutorialData.bearRecruit)
            {
                playerSave.tutorialData.fakeGatcha4 = true;
                playerSave.tutorialData.unlockHero = true;
                SingleInstance<UI_CanvasOverlay>.Instance.HeroButton.setButtonInteractable();
                // When hero 10002 is already in heroSequenceIDs, the tutorial is marked done and
                // tutorialType stays at its default, so ChooseTutorial returns false below.
                if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.heroData.heroSequenceIDs.FindIndexInArray(10002) < 0)
                {
                    tutorialType = TutorialType.RecruitBear;
                }
                else
                {
                    playerSave.tutorialData.bearRecruit = true;
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.TUTORIAL, DebugLogUtility.Degree.HIGH)) Debug.LogError("Bear recruit tutorial didn't pass, but bear is already in deck.");
                }



            }
            else if (lppd.id == 4 && !playerSave.tutorialData.secondGatcha)
            {
                tutorialType = TutorialType.SecondGatcha;
                playerSave.tutorialData.fakeGatcha2 = true;
                SingleInstance<MapCanvas>.Instance.GatchaShop.updateGachaButtons();
            }


            else if (lppd.id == 5 && !playerSave.tutorialData.thirdGatcha)
            {
                tutorialType = TutorialType.ThirdGatcha;
                playerSave.tutorialData.thirdGatcha = true;
                playerSave.tutorialData.fakeGatcha3 = true;
                AnalyticsManager.sendTutorialFunnelEvent(AnalyticsManager.tutorialFunnelEvent.I56_Bundle);
                SingleInstance<MapCanvas>.Instance.GatchaShop.updateGachaButtons();
            }
            else if (lppd.id == 0 && !playerSave.tutorialData.heroDrinkXp)
            {
                // DrinkXPPotion is chosen only when an item whose id contains "xp_potion" has a
                // positive amount, but both flags are set either way.
                if (Singleton<GlobalGameController>.Instance.CurrentPlayer.items.FindIndex(imd => imd.id.Contains("xp_potion") && imd.amount > 0) > -1)
                {
                    tutorialType = TutorialType.DrinkXPPotion;
                }

                playerSave.tutorialData.heroDrinkXp = true;
                playerSave.tutorialData.unlockShop = true;
            }
            else if (lppd.id == 6 && !playerSave.tutorialData.ClownRecruit)
            {
                // Same rule as the 10002 check above, for hero 10003.
                if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.heroData.heroSequenceIDs.FindIndexInArray(10003) < 0)
                {
                    tutorialType = TutorialType.RecruitClown;
                }
                else
                {
                    playerSave.tutorialData.ClownRecruit = true;
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.TUTORIAL, DebugLogUtility.Degree.HIGH)) Debug.LogError("Clown recruit tutorial didn't pass, but clown is already in deck.");
                }


            }
            else if (lppd.id == 7 && !playerSave.tutorialData.questPanel)
            {
                tutorialType = TutorialType.UnlockQuestPanel;
                playerSave.tutorialData.unlockQuest = true;
                playerSave.tutorialData.questPanel = true;
                playerSave.tutorialData.unlockDailyEvent = true;
                playerSave.tutorialData.unlockedDailyQuest = true;
                playerSave.tutorialData.unlockedMission = true;
                SingleInstance<UI_CanvasOverlay>.Instance.QuestButton.setButtonInteractable();
            }
            else if (lppd.id == 9 && !playerSave.tutorialData.unlockZombieGallery)
            {
                tutorialType = TutorialType.UnlockZombieGallery;
                playerSave.tutorialData.unlockLab = true;
                playerSave.tutorialData.unlockZombieGallery = true;
                SingleInstance<UI_CanvasOverlay>.Instance.UpgradesButton.setButtonInteractable();
            }
            else if (lppd.id == 10 && !playerSave.tutorialData.heroStone)
            {
                tutorialType = TutorialType.HeroStone;
                Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.showHeroStoneDot = true;
                playerSave.tutorialData.heroStone = true;
                playerSave.tutorialData.unlocklmtshop = true;
                playerSave.basicData.fakeLimitedItemSequenceAfterRescueClown = true;
            }
            else if (lppd.id == 12 && !playerSave.tutorialData.social1)
            {
                tutorialType = TutorialType.Social1;
                playerSave.tutorialData.social1 = true;
                playerSave.tutorialData.unlocksocial = true;
            }
            else if (lppd.id == 14 && !playerSave.tutorialData.social2)
            {
                // Social2 runs only when hasSentGotGift is false; its social2 flag is set in
                // CompleteTutorial instead of here.
                if (!playerSave.tutorialData.hasSentGotGift)
                {

                    tutorialType = TutorialType.Social2;
                }
            }
            else if (lppd.id == 0 && !playerSave.tutorialData.unlocklmtshop)
            {
                tutorialType = TutorialType.LMTshop;
            }
            else if (lppd.id == 15 && !playerSave.tutorialData.unlockChapter)
            {
                tutorialType = TutorialType.UnlockChapter;
                playerSave.tutorialData.unlockChapter = true;

            }
            else if (lppd.id == 16 && !playerSave.tutorialData.eliteMode)
            {
                tutorialType = TutorialType.EliteMode;
                playerSave.tutorialData.eliteMode = true;
            }
            else if (lppd.id == 18 && !playerSave.tutorialData.puEquip)
            {
                tutorialType = TutorialType.PowerupEquip;
                playerSave.tutorialData.puEquip = true;
            }
            else if (lppd.id == 19 && !playerSave.tutorialData.usepustone)
            {
                tutorialType = TutorialType.PowerupStone;
                playerSave.tutorialData.usepustone = true;
            }
            else if (lppd.id == 20 && !playerSave.tutorialData.solo)
            {
                tutorialType = TutorialType.SoloMode;
                playerSave.tutorialData.solo = true;
            }
            else if (!playerSave.tutorialData.unlockLab && HeroPowerUpManager.GetMaxTierOfAllUnlockedPowerup() > 0)
            {

                tutorialType = TutorialType.UnlockLabPanel;
                SingleInstance<UI_CanvasOverlay>.Instance.UpgradesButton.setButtonInteractable();
                playerSave.tutorialData.unlockLab = true;
            }
            else if (!playerSave.tutorialData.heroStoneUpgrade && HeroStoneEnoughToEvolve())
            {
                tutorialType = TutorialType.HeroUpgrade1;
            }
            else if (playerSave.tutorialData.usepustone && !playerSave.tutorialData.puUpgrade && !ExistPUOfEvolved() && PUStoneEnoughToEvolve())
            {
                tutorialType = TutorialType.PowerupUpgrade;

            }
            else if (playerSave.tutorialData.heroStoneUpgrade && !playerSave.tutorialData.heroUpgrade2 && !ExistHeroOfEvolved() && HeroStoneEnoughToEvolve() && LevelEnoughToEvolve(heroID) && GoldsEnoughToEvolve())
            {
                tutorialType = TutorialType.HeroUpgrade2;
            }




        }



        // The default TutorialType means no branch chose a tutorial.
        if (tutorialType == default(TutorialType))
        {
            return false;
        }

        else if (lppd.id == 1 || (lppd.id == 15 && tutorialType != TutorialType.UnlockChapter) || lppd.id == 30 || lppd.id == 45 || lppd.id == 57)
        {
            return false;
        }
        // focusObjects and fingerOffsets are taken from the first data entry whose type matches.
        PointTypeTutorialData lptd = tutorialData.Find(x => x.type == tutorialType);

        focusObjects = lptd.objectsInOrder;
        fingerOffsets = lptd.fingerOffsets;

        return true;
    }

    /// <summary>
    /// Called at the end of the step loop and from four early exits: a null target, SoloMode's
    /// missing level point, and HeroUpgrade1's shortage of gold. It starts any closing chat as a
    /// new coroutine on this component, sets the per-type completion flags, and then performs the
    /// shared cleanup.
    /// </summary>
    void CompleteTutorial()
    {


        switch (tutorialType)
        {
            case TutorialType.SecondGatcha:
                StartCoroutine(StartChatByID("c1_d6f", false, 0, true, true));
                break;
            case TutorialType.UnlockQuestPanel:
                SingleInstance<MapCanvas>.Instance.DailyEventsButton.SetActive(false);
                break;
            case TutorialType.DrinkXPPotion:
                StartCoroutine(StartChatByID("c1_d58b", false, 7, true, true));
                break;
            case TutorialType.UnlockDailyMission:
                break;
            case TutorialType.HeroLevelUp:
                SingleInstance<UI_CanvasOverlay>.Instance.AccountButton.setButtonInteractable();
                break;
            case TutorialType.UnlockZombieGallery:
                break;
            case TutorialType.PowerupEquip:
                break;
            case TutorialType.HeroStone:
                break;
            case TutorialType.EliteMode:
                break;
            case TutorialType.HeroUpgrade1:
                // HeroUpgrade1 plays the closing chat only when step 4 got as far as setting
                // heroUpgrade2.
                if (playerSave.tutorialData.heroUpgrade2)
                {
                    StartCoroutine(StartChatByID("c2_d11", false, 4, true, true));
                }
                break;
            case TutorialType.HeroUpgrade2:
                StartCoroutine(StartChatByID("c2_d11", false, 4, true, true));
                playerSave.tutorialData.heroUpgrade2 = true;
                break;
            case TutorialType.PowerupStone:
                break;
            case TutorialType.PowerupUpgrade:
                playerSave.tutorialData.puUpgrade = true;
                break;
            case TutorialType.RecruitBear:
                playerSave.tutorialData.bearRecruit = true;
                playerSave.tutorialData.heroDrinkXp = true;
                break;
            case TutorialType.RecruitClown:
                // The clown chat is deferred until hero 10003 appears in heroSequenceIDs.
                StartCoroutine(WaitForRecruitClown());
                playerSave.tutorialData.ClownRecruit = true;
                break;
            case TutorialType.ThirdFailure:
                break;
            case TutorialType.UnlockChapter:
                break;
            case TutorialType.LMTshop:
                break;
            case TutorialType.Social1:
                break;
            case TutorialType.Social2:
                playerSave.tutorialData.social2 = true;
                break;
            case TutorialType.SoloMode:
                StartCoroutine(StartChatByID("c2_d23e", true, 3, true, true));
                break;
            default:
                break;
        }

        // finger is still null when SoloMode completes from EnterTutorial, before
        // TutorialCoroutine has created it.
        if (finger != null) finger.SetActive(false);
        replaceButton.HideReplaceButton();
        SingleInstance<MapCanvas>.Instance.ScreenFocusMask(false, new Vector2(), 512);
        SingleInstance<UITutorialScreenMask>.Instance.Hide();
        avoidTouchMask.SetActive(false);


        // The zipped tutorial data is uploaded under the "tutorial" key of the user's PlayFab
        // title data.
        var psz = new PlayerSaveZipper();
        var zippedData = psz.ZipTutorialData();

        Singleton<PlayFabTitleDataManager>.Instance.uploadCurrentUserTitleData(new Dictionary<string, string>(){
            {"tutorial",zippedData}
        });
        StartCoroutine(AfterCloseMenu());
    }

    /// <summary>
    /// Keeps the map in tutorial mode until the ark panel is closed, and for UnlockQuestPanel also
    /// until the event panel is gone; only then does it clear inMapTutorial and dropLPForceWait.
    /// </summary>
    IEnumerator AfterCloseMenu()
    {

        yield return new WaitUntil(() => SingleInstance<MapCanvas>.Instance.UIArkPanel.currentState == UI_ArkPanel.panelState.closed);
        if (tutorialType == TutorialType.UnlockQuestPanel)
        {
            yield return new WaitUntil(() => !SingleInstance<UI_CanvasOverlay>.Instance.EventPanel.foreground.activeInHierarchy);
        }

        SingleInstance<MapManager>.Instance.inMapTutorial = false;
        SingleInstance<MapManager>.Instance.mapCamera.dropLPForceWait = false;
    }

    /// <summary>
    /// With waitForDialogFinish set, this yields until DialogEventManager's chat coroutine ends;
    /// otherwise it starts the chat and finishes within the same frame. position and showMask are
    /// passed on to DialogEventManager.
    /// </summary>
    IEnumerator StartChatByID(string chatID, bool waitForDialogFinish, int position = 4, bool isMovingIn = true, bool showMask = false)
    {
        if (waitForDialogFinish)
        {
            yield return Singleton<DialogEventManager>.Instance.ChatCoroutine(chatID, false, showMask, position);
        }
        else
        {
            Singleton<DialogEventManager>.Instance.StartChat(chatID, false, showMask, position);
        }
    }

    /// <summary>
    /// Checks once and returns at once when hero 10003 is already present; otherwise it polls every
    /// frame until the hero is added.
    /// </summary>
    IEnumerator WaitForRecruitClown()
    {
        if (playerSave.heroData.heroSequenceIDs.FindIndexInArray(10003) < 0)
        {
            yield return new WaitUntil(() => playerSave.heroData.heroSequenceIDs.FindIndexInArray(10003) >= 0);
        }

        yield return StartChatByID("c1_d52c", true, 4, true, true);
    }

    /// <summary>
    /// Returns the first UI_LootTemplate under parent, or null.
    /// </summary>
    GameObject FindFirstLoot(Transform parent)
    {
        var childs = parent.GetComponentInChildren<UI_LootTemplate>();
        if (childs != null)
        {
            return childs.gameObject;
        }


        return null;
    }

    /// <summary>
    /// Returns the first hero button under parent whose myID is 10001, or null; FindHero does the
    /// same for any id.
    /// </summary>
    GameObject FindFireKnight(Transform parent)
    {
        var childs = parent.GetComponentsInChildren<UI_Ark_HeroButton>();
        foreach (var child in childs)
        {
            if (child.myID == 10001)
            {
                return child.gameObject;
            }
        }

        return null;
    }

    /// <summary>
    /// Looks through the inventory skill buttons for the one whose skill ID matches, and returns
    /// its child Button object, not the skill button's own object.
    /// </summary>
    GameObject FindNapalmBallista()
    {
        var childs = SingleInstance<UI_CanvasOverlay>.Instance.SkillPanel.contentPanel.GetComponentsInChildren<UI_SkillButton_Inventory>();
        foreach (var child in childs)
        {
            if (child.getSkillMD().ID.Equals("PassiveSkill_NapalmBallista"))
            {
                return child.GetComponentInChildren<Button>().gameObject;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the lab item for the genre, or null. When the match is past the third item, the lab
    /// scroll is set to 0.9 first; for example, a match at index 3 scrolls, while index 2 does not.
    /// </summary>
    GameObject FindPowerupButton(Transform parent, PowerUp.Genre _puGenre)
    {
        if (_puGenre == PowerUp.Genre.none)
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.TUTORIAL, DebugLogUtility.Degree.HIGH)) Debug.LogError("Error! Try to find pu button when puGenre is not initilized!");
            return null;
        }

        int ind = 0;

        var childs = parent.GetComponentsInChildren<UI_Laboratory_PowerupItem>();
        foreach (var child in childs)
        {
            if (child.myPMD.genre == _puGenre)
            {
                if (ind > 2)
                {
                    powerupPanel.GetComponentInParent<ScrollRect>().verticalNormalizedPosition = 0.9f;
                }
                return child.gameObject;
            }
            ind++;
        }

        return null;
    }

    /// <summary>
    /// Returns the first node in the powerup card panel whose tier is 2, or null.
    /// </summary>
    GameObject FindPowerupTier2()
    {
        var childs = SingleInstance<UI_CanvasOverlay>.Instance.PowerupCardPanel.GetComponentsInChildren<UI_PowerupPanelNode>();


        foreach (var child in childs)
        {
            if (child.tier == 2)
            {
                return child.gameObject;
            }

        }
        return null;
    }


    /// <summary>
    /// Looks up a fixed child path under the given node and returns null when the path is absent.
    /// </summary>
    GameObject FindPowerupStoneDetailsInfo(Transform parent)
    {
        var tierButton = parent.Find("UI_StoneDetails/TierInformationButton");
        if (tierButton != null) return tierButton.gameObject;
        return null;
    }


    GameObject FindHero(Transform parent, int id)
    {
        var childs = parent.GetComponentsInChildren<UI_Ark_HeroButton>();
        foreach (var child in childs)
        {
            if (child.myID == id)
            {
                return child.gameObject;
            }
        }


        return null;
    }

    /// <summary>
    /// Returns the first UI_PowerupButton under parent.
    /// </summary>
    GameObject FindFirstPowerup(Transform parent)
    {

        return parent.GetComponentInChildren<UI_PowerupButton>().gameObject;
    }

    /// <summary>
    /// Reads each potion button's amount label, taking the first run of digits, so "x12" reads as
    /// 12. A label that fails to parse is skipped. The last button with a count above zero wins,
    /// and null means none had stock.
    /// </summary>
    GameObject FindXPPotion(Transform parent)
    {
        var childs = parent.GetComponentsInChildren<UI_PotionButton>();
        UI_PotionButton target = null;
        foreach (var child in childs)
        {
            int count;
            try
            {
                count = int.Parse(Regex.Match(child.potionAmount.text, @"\d+").Value);
            }
            catch
            {
                if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.TUTORIAL, DebugLogUtility.Degree.HIGH)) Debug.Log("Cannot find XP potion");
                continue;
            }

            if (count > 0)
            {
                target = child;
            }

        }

        if (target == null) return null;

        return target.gameObject;
    }



    /// <summary>
    /// Returns the upgrade button of the first node whose upgrade button is active, or null.
    /// </summary>
    GameObject FindUpgradeButton(Transform parent)
    {
        var childs =
            parent.GetComponentsInChildren<UI_PowerupPanelNode>();
        foreach (var child in childs)
        {
            if (child.upgradeButton.IsActive())
            {
                return child.upgradeButton.gameObject;
            }

        }

        return null;
    }

    /// <summary>
    /// Returns the claim button of the first quest item under parent.
    /// </summary>
    GameObject FindClaimQuestButton(Transform parent)
    {
        return parent.GetComponentInChildren<UI_QuestItem>().claimButton.gameObject;
    }

    /// <summary>
    /// Returns the current map's level point with the given id, or null.
    /// </summary>
    GameObject FindLevelPoint(int levelID)
    {
        var lp = Array.Find(SingleInstance<MapManager>.Instance.currentMap.levelPoints, x => x.id == levelID);
        if (lp != null) return lp.gameObject;
        return null;
    }

    /// <summary>
    /// Takes only the first hero button under parent and returns its child named PowerupButton, or
    /// null.
    /// </summary>
    GameObject FindChoosePUButton(Transform parent)
    {
        var hero = parent.GetComponentInChildren<UI_Ark_HeroButton>();
        if (hero != null)
        {
            var pub = hero.transform.Find("PowerupButton");
            if (pub != null)
            {
                return pub.gameObject;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the first Button inside the first fake message item, which AddFakeItem logic above
    /// places first in the list; null when there is no such item.
    /// </summary>
    GameObject FindFakeMsgAcceptBtn(Transform parent)
    {
        var ffmi = parent.GetComponentInChildren<UIFriendMessageItemFake>();
        if (ffmi != null)
        {
            return ffmi.GetComponentInChildren<Button>().gameObject;
        }
        else return null;
    }

    /// <summary>
    /// Returns the first UIFriendListItemCatfishBalls under parent, or null.
    /// </summary>
    GameObject FindFirendItemCatfishballs(Transform parent)
    {
        var fli = parent.GetComponentInChildren<UIFriendListItemCatfishBalls>();
        if (fli != null)
        {
            return fli.gameObject;
        }
        else return null;
    }

    /// <summary>
    /// Searches the friend personal page for the hero icon whose id is 10006 and returns its button
    /// object, or null.
    /// </summary>
    GameObject FindTwins()
    {
        var heroes = SingleInstance<UI_CanvasOverlay>.Instance.UIFriendPersonalPage.GetComponentsInChildren<UIPersonalPageHeroIcon>();
        foreach (var hero in heroes)
        {
            if (hero.GetHeroID() == 10006)
            {
                return hero.heroButton.gameObject;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the borrow button of the hero information panel.
    /// </summary>
    GameObject FindBorrowButton()
    {
        return SingleInstance<UI_CanvasOverlay>.Instance.HeroInformationPanel.borrowButton.gameObject;
    }

    /// <summary>
    /// Returns the lab prop card whose research type is prop_well, or null.
    /// </summary>
    GameObject FindWellCard()
    {
        var cards = SingleInstance<MapCanvas>.Instance.LaboratoryPanel.propCardPanel.GetComponentsInChildren<UI_PropCardButton>();
        foreach (var card in cards)
        {
            if (card.GetResearchType() == researchType.prop_well) return card.gameObject;
        }
        return null;
    }

    /// <summary>
    /// Returns the genre of the first owned stone whose id contains "pu_stone" and whose genre
    /// already has a powerup entry in the save; otherwise none, which FindPowerupButton rejects.
    /// </summary>
    PowerUp.Genre FindPUStone()
    {
        Player player = Singleton<GlobalGameController>.Instance.CurrentPlayer;

        foreach (ItemMetaData item in player.items)
        {
            if (item.id.Contains("pu_stone") && item.amount > 0)
            {
                PowerUp.Genre stoneGenre = ((PowerupStone)Singleton<ItemPool>.Instance.items.Find(x => x.ItemId == item.id)).genre;

                if (playerSave.upData.powerupsSaveData.Exists(x => x.genre == stoneGenre))
                {
                    return stoneGenre;
                }
            }
        }
        return PowerUp.Genre.none;
    }


    /// <summary>
    /// Adds up xp times amount over every item whose id contains "xp_potion" and compares the total
    /// with the XP still missing before the next level after MaxLevel. For example, 2×100 + 1×500 =
    /// 700 against 1000 − 400 = 600 gives true.
    /// </summary>
    bool XPPotionEnoughToEvolve(int _heroID)
    {
        var hero = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.Heros.Find(x => x.ID == _heroID);

        int totalXp = 0;
        foreach (ItemMetaData imd in Singleton<GlobalGameController>.Instance.CurrentPlayer.items)
        {
            if (imd.id.Contains("xp_potion"))
            {
                var potion = (XpPotion)Singleton<ItemPool>.Instance.items.Find(x => x.ItemId == imd.id);
                totalXp += potion.xp * imd.amount;
            }
        }

        if (totalXp >= Hero.NextLevelXP(hero.MaxLevel) - hero.CurXP)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// True when the hero's Level has reached its MaxLevel.
    /// </summary>
    bool LevelEnoughToEvolve(int _heroID)
    {
        var hero = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.Heros.Find(x => x.ID == _heroID);
        if (hero.Level >= hero.MaxLevel)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Compares banked gold with Hero.NextTierCoins(1).
    /// </summary>
    bool GoldsEnoughToEvolve()
    {
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.gold] >= Hero.NextTierCoins(1))
        {
            return true;
        }
        else return false;
    }

    /// <summary>
    /// Skips heroes already at tier 1 or above, and hero 10000. For the first hero whose soul stone
    /// count reaches NextTierSoulStone(1), it stores the id in heroID and returns true.
    /// </summary>
    bool HeroStoneEnoughToEvolve()
    {
        foreach (var hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.Heros)
        {
            if (hero.Tier >= 1 || hero.ID == 10000) continue;

            var stone = Singleton<ItemPool>.Instance.items.Find(itm => itm is SoulStone && ((SoulStone)itm).heroID.Equals(hero.ID));

            if (stone == null) continue;

            int amount = Singleton<GlobalGameController>.Instance.CurrentPlayer.GetItemAmountByItemId(stone.ItemId);

            if (amount >= Hero.NextTierSoulStone(1))
            {
                heroID = hero.ID;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// For each saved powerup, takes the first PowerupStone of its genre in the item pool and
    /// considers it only when that stone is tier 1. The first genre whose owned amount reaches
    /// totalStonesNeededToNextLevel(2) is stored in puGenre.
    /// </summary>
    bool PUStoneEnoughToEvolve()
    {
        Player player = Singleton<GlobalGameController>.Instance.CurrentPlayer;

        foreach (PowerupMetaData pmd in player.currentSave.upData.powerupsSaveData)
        {
            var stone = Singleton<ItemPool>.Instance.items.Find(itm => itm is PowerupStone && ((PowerupStone)itm).genre == pmd.genre);

            if (stone == null) continue;

            PowerupStone pstone = (PowerupStone)stone;

            if (pstone.tier != 1) continue;

            int amount = player.GetItemAmountByItemId(pstone.ItemId);
            if (amount >= PowerupStone.totalStonesNeededToNextLevel(2))
            {
                puGenre = pmd.genre;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// When any saved powerup is above tier 1, puUpgrade is marked done as a side effect, so
    /// PowerupUpgrade is not offered.
    /// </summary>
    bool ExistPUOfEvolved()
    {
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupsSaveData.Exists(x => x.tier > 1))
        {
            playerSave.tutorialData.puUpgrade = true;
            return true;
        }
        return false;
    }

    /// <summary>
    /// When any owned hero that is not borrowed has a Tier above 0, heroUpgrade2 is marked done as
    /// a side effect, so HeroUpgrade2 is not offered.
    /// </summary>
    bool ExistHeroOfEvolved()
    {
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.Heros.Exists(x => (x.Tier > 0) && !x.IsBorrowed))
        {
            playerSave.tutorialData.heroUpgrade2 = true;
            return true;
        }
        return false;
    }
}
