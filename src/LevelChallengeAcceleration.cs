/*
 * While tracking, listens for zombie activations and gives every threshold-th eligible zombie an
 * accelerate battle effect with degree 2 and duration 600. StartTracking primes the counter and
 * subscribes the handler, and StopTracking unsubscribes it.
 */
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "New LevelChallengeAcceleration", menuName = "Zombieville/LevelChallenge/LevelChallengeAcceleration")]
public class LevelChallengeAcceleration : LevelChallengeMod {
    private int index = 0;
    private BattleEffect.BasicParam effect_param;

    public LevelChallengeAcceleration()
        : base() {
        type = LevelChallenge.Type.acceleration;
        effect_param.initDegree = 2;
        effect_param.duration = 600;
    }

    #region Property
    private int threshold {
        get {
            // Level 0 gives 4, level 1 gives 2, and level 2 and above give 1, so higher levels
            // accelerate more zombies.
            return Mathf.Max(1, 4 - 2 * level);
        }
    }
    #endregion

    public override void StartTracking() {
        base.StartTracking();
        // Starting at threshold makes the first counted zombie pass the check, because index
        // becomes threshold + 1.
        index = threshold;
        ZombieLogic.OnZombieActivated += ZombieLogic_OnZombieActivated;
    }

    public override void StopTracking() {
        base.StopTracking();
        ZombieLogic.OnZombieActivated -= ZombieLogic_OnZombieActivated;
    }

    #region Event Function

    private void AddEffectToZombie(ZombieLogic zombieLogic) {
        if (zombieLogic == null || zombieLogic.zombieName == "SuicideBomb") return;
        var effectTaker = zombieLogic.GetComponent<IEffectable>();
        if (effectTaker == null) return;
        // Suicide bombs and zombies without IEffectable return before this point, so they never
        // advance the counter.
        ++index;
        if (index >= threshold) {
            index = 0;
            var effect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.accelerate, effect_param, zombieLogic.ZombieInstance);
            effectTaker.Add(effect, false);
        }
    }

    private void ZombieLogic_OnZombieActivated(ZombieLogic zombieLogic) {
        AddEffectToZombie(zombieLogic);
    }

    #endregion
}
