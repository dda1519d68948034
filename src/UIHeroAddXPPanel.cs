/*
 * Shows post-battle XP gains for the current hero sequence. Show returns early unless the mode is
 * survival or the battle was won. Otherwise processXP computes one XP amount copied into three
 * slots, OnProcessedXP receives that list, PlayFabManager.levelXPs is rebuilt for owned heroes,
 * and each icon is given its hero and XP. OnClick closes the panel and raises OnAddXPPanelClose.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class UIHeroAddXPPanel : MonoBehaviour {


    public List<UIHeroIconAfterBattle> heroIconList;


    private List<int> designatedXPValues;

    private List<Hero> heroList;

    public bool autoSkip = true;

    /// <summary>
    /// Stays at MaxValue until Show runs, so the elapsed time in OnClick is negative and nothing
    /// closes before the panel is shown.
    /// </summary>
    private float startTime = float.MaxValue;



    public static event Action<List<int>> OnProcessedXP;

    public static event Action OnAddXPPanelClose;

    public void Show(BattleController.Result result) {
        if (SingleInstance<BattleController>.Instance.CurrentLevelMode != LevelMode.survival && result != BattleController.Result.win) {
            return;
        }
        UIHeroIconAfterBattle.isPlayingContinueSound = false;
        UIHeroIconAfterBattle.isPlayingCounterSound = false;
        processXP();
        gameObject.SetActive(true);
        startTime = Time.realtimeSinceStartup;
        heroList = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros;
        if (OnProcessedXP != null){
            OnProcessedXP(this.designatedXPValues);
        }
        // Rebuilt fresh for each battle. Borrowed heroes get no entry, and heroes at max level get
        // 0. Values are read by hero index from the three-item list.
        Singleton<PlayFabManager>.Instance.levelXPs = new System.Collections.Generic.Dictionary<string, int>();
        for (int i = 0; i < heroList.Count;i++) {
            if (!heroList[i].IsBorrowed) {

                if (heroList[i].Level < heroList[i].MaxLevel) {
                    Singleton<PlayFabManager>.Instance.levelXPs[heroList[i].ID.ToString()] = this.designatedXPValues[i];
                }
                else {
                    Singleton<PlayFabManager>.Instance.levelXPs[heroList[i].ID.ToString()] = 0;
                }
            }
        }
        // Icons beyond the hero count are hidden.
        for (int i = 0; i < heroIconList.Count; i++){
            if(i < heroList.Count){
                heroIconList[i].SetOwner(heroList[i]);
                heroIconList[i].AddXP(designatedXPValues[i]);
            }else{
                heroIconList[i].gameObject.SetActive(false);
            }

        }
    }

    private void processXP() {
        GlobalSettings globalSettings = Singleton<GlobalGameController>.Instance.CurrentGlobalSetting;
        LevelPointProgressData levelData = Singleton<GlobalGameController>.Instance.currentLevelPointData;
        int xpAmt = 0;
        // Limited levels always give 10. Survival scales normalXp by one plus the tier multiplier:
        // for example, 300 with 0.5 becomes 450, and this amount is not split between heroes.
        if (Singleton<GlobalGameController>.Instance.LevelMetaInfo.LimitPostBattleXp(levelData.id)){
            xpAmt = 10; // level designers wanted to give some xp regardless

        }else if (SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.survival){
            xpAmt = SingleInstance<BattleController>.Instance.CurrentDynamicLevelGenerationData.starRatingParameters.normalXp;
            xpAmt = (int)(xpAmt * (1f + GlobalSettings.SurvivalModeRewardMultiplier(Singleton<GlobalGameController>.Instance.currentSurvivalModeTier)));
        }else{

            var difficulties = SingleInstance<BattleController>.Instance.CurrentDifficulty;
            if (difficulties == LevelDifficulty.normal) {
                xpAmt = SingleInstance<BattleController>.Instance.CurrentDynamicLevelGenerationData.starRatingParameters.normalXp;
            } else if (difficulties == LevelDifficulty.elite) {
                xpAmt = SingleInstance<BattleController>.Instance.CurrentDynamicLevelGenerationData.starRatingParameters.eliteXp;
            } else {
                // Other difficulties take a third of normalXp, with a floor of 200. For example,
                // 900 gives 300, and 300 gives 200.
                xpAmt = Mathf.Max(200, (SingleInstance<BattleController>.Instance.CurrentDynamicLevelGenerationData.starRatingParameters.normalXp / 3));
            }
            // Integer split across heroes, with the count clamped to 1..MAX_HERO_NUM, then the
            // event XP bonus is applied. For example, 600 over 3 heroes is 200, and a 0.25 bonus
            // makes it 250.
            xpAmt = xpAmt / Mathf.Clamp(Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.Count, 1, HeroSequence.MAX_HERO_NUM);
            xpAmt = (int)(xpAmt * (1f + EventActivity.totalGlobalMultiplierBonus(globalMultiplier.XPGainBonus)));
        }

        this.designatedXPValues = new List<int> {
            xpAmt, xpAmt, xpAmt
        };
    }

    public void OnClick() {
        // Ignores clicks within 0.5 seconds of showing, or whenever autoSkip is off.
        if (Time.realtimeSinceStartup - startTime >= 0.5f && autoSkip) {
            foreach (var x in heroIconList) {
                x.gameObject.SetActive(false);
            }
            if (OnAddXPPanelClose != null){
                OnAddXPPanelClose();
            }
            gameObject.SetActive(false);
        }
    }

	
}
