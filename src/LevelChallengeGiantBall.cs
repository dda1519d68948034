/*
 * Starts a coroutine on the battle controller that drops waves of heavyZ pinballs behind the
 * current stage at a fixed interval while the challenge state stays running. One ball is added
 * every second wave, up to three. The state is checked once per loop, at the top, before any
 * survival wait and the spawning.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "New LevelChallengeGiantBall", menuName = "Zombieville/LevelChallenge/LevelChallengeGiantBall")]
public class LevelChallengeGiantBall : LevelChallengeMod {

    private int amount = 1;
    private int maxAmount = 3;
    private int increaseAmountCounter = 0;

    public LevelChallengeGiantBall() {
        type = LevelChallenge.Type.giantBall;
    }

    #region Property

    private int interval {
        get {
            // The interval is 90 seconds at level 0, 60 at level 1 and 30 at level 2.
            return 90 - level * 30;
        }
    }

    #endregion

    public override string GetCondition() {
        try {
            return string.Format(m_textData.description, interval);
        } catch {
            return base.GetCondition();
        }
    }

    public override void StartTracking() {
        base.StartTracking();

        SingleInstance<BattleController>.Instance.StartCoroutine(MainCoroutine());
    }

    IEnumerator MainCoroutine() {
        // The wait is built once, so the level when the coroutine starts fixes the interval.
        var waitForNextTick = new WaitForSeconds(interval);

        var batleController = SingleInstance<BattleController>.Instance;

        while (state == LevelChallenge.State.running) {
            if (batleController.CurrentDynamicLevelGenerationData.levelMode == LevelMode.survival) {
                SurvivalModeStageController stageController = (SurvivalModeStageController)batleController.CurrentStage;
                // In survival mode each wave also waits until the stage is past its period, the
                // battle is in the inStage state and no bonus level is running.
                yield return new WaitUntil(() => stageController.CurrentPhase > stageController.period && batleController.CurrentBattleState == BattleController.State.inStage && !batleController.InBonusLevel);
            }
            var param = new SpawnPinballParam {
                name = "heavyZ",
                owner = null,
                onGround = false
            };
            for (int i = 0; i < amount; i++) {
                Vector3 position = SingleInstance<BattleController>.Instance.CurrentStage.transform.position + Vector3.back * 20;
                position = CustomMethods.RandomHorizontalPointInsideUnit(position, 2, 20);
                param.position = position;
                var pinballObject = Singleton<PinballPool>.Instance.Spawn(param);
            }
            increaseAmountCounter++;
            // Waves 1 and 2 drop one ball, waves 3 and 4 drop two, and wave 5 onward drops three.
            if (amount < maxAmount && increaseAmountCounter >= 2) {
                increaseAmountCounter = 0;
                amount++;
            }
            yield return waitForNextTick;
        }
    }
}
