/*
 * Every second eligible activated zombie gets a SpecialEffectTank component, activated with the HP
 * multiplier 10, a duration that grows with level and the size multiplier 1.2. Zombies that
 * already have the component, or that CanAddTankEffectToTarget refuses, are not counted.
 */
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "New LevelChallengeTank", menuName = "Zombieville/LevelChallenge/LevelChallengeTank")]
public class LevelChallengeTank : LevelChallengeMod {
    private int index = 0;
    private int threshold = 2;
    private const float effect_sizeMultiplier = 1.2f;
    private int effect_hpMultiplier = 10;

    public LevelChallengeTank()
        : base() {
        type = LevelChallenge.Type.tank;
    }

    #region Propert

    private int effect_duration {
        get {
            // The duration is 17 at level 0, 25 at level 1 and 33 at level 2.
            return 17 + 8 * level;
        }
    }

    #endregion

    public override string GetCondition() {
        try {
            return string.Format(m_textData.description, effect_duration);
        } catch {
            return base.GetCondition();
        }
    }

    public override void StartTracking() {
        base.StartTracking();
        // Int Range excludes its upper bound, so Range(1, 2) always gives 1 and the first eligible
        // zombie becomes a tank.
        index = UnityEngine.Random.Range(threshold / 2, threshold);
        ZombieLogic.OnZombieActivated += ZombieLogic_OnZombieActivated;
    }

    public override void StopTracking() {
        base.StopTracking();
        ZombieLogic.OnZombieActivated -= ZombieLogic_OnZombieActivated;
    }

    private void AddEffectToZombie(ZombieLogic zombieLogic) {

        var tankScript = zombieLogic.GetComponent<SpecialEffectTank>();
        // This check runs before the counter, so a zombie that already has the component does not
        // take a turn.
        if (tankScript != null) return;

        if (!SpecialEffectTank.CanAddTankEffectToTarget(zombieLogic)) return;

        var effectTaker = zombieLogic.GetComponent<IEffectable>();
        if (effectTaker == null) return;
        ++index;
        if (index >= threshold) {
            index = 0;
            var tank = zombieLogic.GetOrAddComponent<SpecialEffectTank>();
            tank.Activate(effect_hpMultiplier, effect_duration, effect_sizeMultiplier);
        }
    }

    #region Event Function

    private void ZombieLogic_OnZombieActivated(ZombieLogic zombieLogic) {
        AddEffectToZombie(zombieLogic);
    }

    #endregion
}
