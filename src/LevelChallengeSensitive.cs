/*
 * Whenever a flipper hits a ball or hits a zombie, every live zombie on the current stage gets an
 * accelerate battle effect whose degree and duration grow with level. StartTracking subscribes the
 * two flipper events and StopTracking removes them. Both handlers lead into AddEffectToAllZombie.
 */
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "New LevelChallengeSensitive", menuName = "Zombieville/LevelChallenge/LevelChallengeSensitive")]
public class LevelChallengeSensitive : LevelChallengeMod {
    private int index = 0;
    private BattleEffect.BasicParam effect_param;


    public LevelChallengeSensitive()
        : base() {
        type = LevelChallenge.Type.sensitive;
        effect_param.initDegree = effect_degree;
        effect_param.duration = effecct_duration;
    }

    #region Property

    private float effecct_duration {
        get {
            // The duration is 1 at level 0 and 2 at level 1.
            return 1 + 1f * level;
        }
    }

    private float effect_degree {
        get {
            // The degree is 1.5 at level 0, 2.25 at level 1 and 3 at level 2. GetCondition shows
            // it as a percentage, such as 150.
            return 1.5f + 0.75f * level;
        }
    }

    #endregion

    public override string GetCondition() {
        try {
            return string.Format(m_textData.description, effect_degree * 100, effecct_duration);
        } catch {
            return base.GetCondition();
        }
    }

    public override void StartTracking() {
        base.StartTracking();
        FlipperPhysicalLogic.OnFlipperHitBall += FlipperPhysicalLogic_OnFlipperHitBall;
        FlipperGameLogic.afterFlipperHitZombie += AfterFlipperHitZombie;
    }

    public override void StopTracking() {
        base.StopTracking();
        FlipperPhysicalLogic.OnFlipperHitBall -= FlipperPhysicalLogic_OnFlipperHitBall;
        FlipperGameLogic.afterFlipperHitZombie -= AfterFlipperHitZombie;
    }

    #region Event

    private void AddEffectToAllZombie() {
        // The parameters are refreshed on every call, so they follow the current level rather than
        // the one the constructor saw.
        effect_param.initDegree = effect_degree;
        effect_param.duration = effecct_duration;
        var zombies = SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies;
        for (int i = 0; i < zombies.Count; i++) {
            var zombieLogic = zombies[i].GetComponent<ZombieLogic>();
            // Suicide bombs and objects without ZombieLogic or IEffectable are skipped. Every hit
            // requests a new effect for each remaining zombie.
            if (zombieLogic == null || zombieLogic.zombieName == "SuicideBomb") continue;
            var effectTaker = zombieLogic.GetComponent<IEffectable>();
            if (effectTaker == null) continue;
            var effect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.accelerate, effect_param, zombieLogic.ZombieInstance);
            effectTaker.Add(effect, false);
        }
    }

    private void FlipperPhysicalLogic_OnFlipperHitBall(FlipperPhysicalLogic sender, PinballPhysicalLogic ball, ShipItemSlot slot) {
        AddEffectToAllZombie();
    }

    void AfterFlipperHitZombie(FlipperGameLogic flipper, GameObject zombie, CalculatedDamageData damageData) {
        AddEffectToAllZombie();
    }

    #endregion
}
