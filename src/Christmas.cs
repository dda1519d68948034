/*
 * Static switch for the Christmas event: Init turns it on or off, and while it is on, each battle
 * start adds a ChristmasController to the BattleController. That controller sets a gem drop budget
 * and loot multiplier from the level mode and level id. It then gives eligible zombies a
 * ChristmasZombieLogic by weighted chance, both for zombies already under the stage and for
 * zombies activated later, until its hat count runs out.
 */
using System;
using UnityEngine;

public static class Christmas
{
    public const string key = "xmas";

    static bool isActivated = false;

    public static bool IsActivated
    {
        get
        {
            return isActivated;
        }
    }

    public static void Init(bool active)
    {
        // Same-state calls return early, so repeated activation never adds the battle-start
        // handler twice, and deactivation never removes a handler that was not added.
        if (IsActivated == active)
        {
            return;
        }

        isActivated = active;

        if (isActivated)
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.HIGH))
            {
                Debug.Log("<color=yellow>Speical Week 'xmas' is activated.</color>");
            }

            BattleController.OnBattleBegan += BattleController_OnBattleBegan;
        }
        else
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.HIGH))
            {
                Debug.Log("<color=red>Speical Week 'xmas' is dectivated.</color>");
            }

            BattleController.OnBattleBegan -= BattleController_OnBattleBegan;
        }
    }

    public static int currentLevelScore;

    static void BattleController_OnBattleBegan()
    {
        BattleController.Instance.GetOrAddComponent<ChristmasController>();
    }
}

public class ChristmasController : MonoBehaviour
{
    public int hat_remainingAmount = 50;

    public int gem_loot_remainingAmount = 1;

    public float lootMultiplier = 1.0f;
    public float lootMultiplier_min = 0.50f;
    public float lootMultiplier_max = 3.0f;

    public Weight zombieHatWeight;

    void Start()
    {
        // The hat weight starts at 30, and Random.Range(0,100) yields 0 to 99, so the first
        // eligible zombie has a 30 in 100 chance. OnSuccess and OnFail adjust the weight after
        // each roll.
        zombieHatWeight = new Weight { currentValue = 30, maxValue = 100, valueMod_fail = 15, valueMod_succss = -100 };

        if (BattleController.Instance.CurrentLevelMode == LevelMode.survival)
        {
            lootMultiplier = 1.0f;
        }
        else if (BattleController.Instance.CurrentLevelMode == LevelMode.weekly)
        {

            lootMultiplier = 1.0f;
        }
        else
        {
            int levelId = 1;
            if (GlobalGameController.Instance.currentLevelPointData != null)
            {
                levelId = GlobalGameController.Instance.currentLevelPointData.id;
            }
            if (GlobalGameController.Instance.LevelMetaInfo.IsLevelOnMainPath(levelId))
            {
                // Lerp clamps id/60 to 0..1, so the multiplier climbs from 0.5 toward 3.0 and
                // holds at 3.0 from level 60 on. For example, level 30 gives 0.5 + 2.5 × 0.5 =
                // 1.75.
                lootMultiplier = Mathf.Lerp(lootMultiplier_min, lootMultiplier_max, ((float)levelId) / 60.0f);
            }
            else
            {
                lootMultiplier = 1.0f;
            }
        }

        // Gem drops allowed per level follow the rounded multiplier: 1.75 gives 2, level 1 (about
        // 0.54) gives 1, and survival and weekly give 1.
        gem_loot_remainingAmount = Mathf.RoundToInt(lootMultiplier);

        if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.LOW))
        {
            Debug.LogFormat("<color=green>Level can drop gems {0} times, and the loot multiplier is {1}.</color>", gem_loot_remainingAmount, lootMultiplier);
        }


        // This is for instances whose parent is already in the tree.
        DecorateExistingZombies();
    }

    void OnEnable()
    {
        BattleController.OnEnterNextStage += BattleController_OnEnterNextStage;
        BattleController.OnStageStart += BattleController_OnStageStart;
        ZombieLogic.OnZombieActivated += ZombieLogic_OnZombieActivated;
    }

    void OnDisable()
    {
        BattleController.OnEnterNextStage -= BattleController_OnEnterNextStage;
        BattleController.OnStageStart -= BattleController_OnStageStart;
        ZombieLogic.OnZombieActivated -= ZombieLogic_OnZombieActivated;
    }

    void DecorateZombie(ZombieLogic zombieLogic)
    {
        // Only eligible zombies roll, but an ineligible zombie still counts as a fail for the
        // weight.
        if (ChristmasZombieLogic.CanZombieWearHat(zombieLogic) && UnityEngine.Random.Range(0,100) < zombieHatWeight.currentValue)
        {
            zombieLogic.GetOrAddComponent<ChristmasZombieLogic>();
            hat_remainingAmount--;
            zombieHatWeight.OnSuccess();
        }
        else
        {
            zombieHatWeight.OnFail();
        }
    }

    void DecorateExistingZombies()
    {
        // Runs from Start and on entering the next stage. It does nothing once hats are used up or
        // when no BattleController exists.
        if (hat_remainingAmount <= 0)
        {
            return;
        }

        BattleController battleController = BattleController.Instance;
        if (battleController == null)
        {
            return;
        }

        LevelLogic currentStage = BattleController.Instance.CurrentStage;

        if (currentStage != null)
        {
            var list = currentStage.GetComponentsInChildren<ZombieLogic>();

            foreach (var zombieLogic in list)
            {
                DecorateZombie(zombieLogic);
            }
        }
    }

    int timeSinceStageStart = 0;
    void BattleController_OnStageStart(int stageId)
    {
        timeSinceStageStart = Mathf.RoundToInt(Time.time);
    }
    void BattleController_OnEnterNextStage(int stageId)
    {
        DecorateExistingZombies();
    }

    void ZombieLogic_OnZombieActivated(ZombieLogic zombieLogic)
    {
        // Skips zombies activated within about a second of the stored start time, and stops once
        // hats run out. Because the stored start is rounded to whole seconds, a stage starting at
        // 12.4 s is stored as 12, so only activations before 13.0 s (0.6 s later) are ignored.
        if (Time.time - timeSinceStageStart < 1.0f || hat_remainingAmount <= 0)
        {
            return;
        }

        DecorateZombie(zombieLogic);
    }
}
