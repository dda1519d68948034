/*
 * While tracking, each activated zombie advances a counter, except suicide bombs and zombies
 * without IEffectable. Every threshold-th zombie gets an energy-sucker battle effect with degree 1
 * and duration 600. The counter starts at a random point, so the first affected zombie varies from
 * run to run.
 */
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "New LevelChallengeEnergySucker", menuName = "Zombieville/LevelChallenge/LevelChallengeEnergySucker")]
public class LevelChallengeEnergySucker : LevelChallengeMod {
    private int index = 0;
    private BattleEffect.BasicParam effect_param;

    public LevelChallengeEnergySucker()
        : base() {
        type = LevelChallenge.Type.energySucker;
        effect_param.initDegree = 1;
        effect_param.duration = 600;
    }

    #region Property

    private int threshold {
        get {
            // The threshold is 12 minus 3 per level, never below 2: 12, 9, 6, 3, and then 2 from
            // level 4.
            return Mathf.Max(2, 12 - 3 * level);
        }
    }

    #endregion

    public override void StartTracking() {
        base.StartTracking();
        // Int Range excludes its upper bound, so index starts between 0 and threshold. A start of
        // threshold - 1 or threshold puts the effect on the very first zombie, and a start of 0
        // delays it to the threshold-th zombie.
        index = UnityEngine.Random.Range(0, threshold + 1);
        ZombieLogic.OnZombieActivated += ZombieLogic_OnZombieActivated;
    }

    public override void StopTracking() {
        base.StopTracking();
        ZombieLogic.OnZombieActivated -= ZombieLogic_OnZombieActivated;
    }

    private void AddEffectToZombie(ZombieLogic zombieLogic) {
        if (zombieLogic == null || zombieLogic.zombieName == "SuicideBomb") return;
        var effectTaker = zombieLogic.GetComponent<IEffectable>();
        if (effectTaker == null) return;
        ++index;
        if (index >= threshold) {
            index = 0;
            var effect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.energySucker, effect_param, zombieLogic.ZombieInstance);
            effectTaker.Add(effect, false);
        }
    }

    #region Event Function

    private void ZombieLogic_OnZombieActivated(ZombieLogic zombieLogic) {
        AddEffectToZombie(zombieLogic);
    }

    #endregion
}
