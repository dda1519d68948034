/*
 * Gives the ship a level-scaled chance to cancel incoming damage. While enabled, a handler on
 * DamagableShip.beforeSufferDamage rolls a random number, zeroes the damage through the ref
 * parameter and queues a dodge label on the current hero. When the flag is on, which the Level
 * setter ensures from level 3, it also puts a timestop effect on an enemy source that can take
 * effects.
 */
using UnityEngine;
using UnityEngine.EventSystems;
public class PassiveSkill_Dodge : PassiveSkill {
    private float DodgeChance {
        get {
            // Level 1 gives 0.07; level 5 gives 0.07 + 4 × 0.04 = 0.23 with the defaults.
            return baseDodgeChance + (level - 1) * dodgeChanceIncrement;
        }
    }
    [Header("Lvl 3+ Add Timestop Effect")]
    public bool addTimeStopEffect;
    private float TimeStopDuratino {
        get {
            // With the defaults, level 3 gives 5 + 2 = 7 seconds.
            return baseTimestopDuration + (level - 1) * timestopDurationIncrement;
        }
    }
    public float baseDodgeChance = 0.07f;
    public float dodgeChanceIncrement = 0.04f;

    public float baseTimestopDuration = 5f;
    public float timestopDurationIncrement = 1f;

    private BattleInfo battleInfo;
    private BattleEffect.BasicParam timestopParam;

    public override int Level {
        get {
            return base.Level;
        }
        set {
            base.Level = value;
            // Only ever sets the flag; below level 3 it keeps whatever value it already had.
            if (level >= 3) {
                addTimeStopEffect = true;
            }
        }
    }
    /// <summary>
    /// Change ship damage
    /// before sufferDamage
    /// </summary>
    private void OnEnable() {
        DamagableShip.beforeSufferDamage += BeforeShipSufferDamage;
    }

    private void OnDisable() {
        DamagableShip.beforeSufferDamage -= BeforeShipSufferDamage;
    }
    private void Awake() {
        // The label's text, colour and size are prepared once, and the label is queued on each
        // dodge.
        battleInfo.text = Singleton<TextDatabase>.Instance.uielementData.dodge;
        battleInfo.color = Color.white;
        battleInfo.size = 55f;
    }
    private void BeforeShipSufferDamage(DamagableShip ship, ref CalculatedDamageData damageData) {
        float randomNum = UnityEngine.Random.Range(0f, 1f);
        // Random.Range over floats can return 1, so a chance of 1 or more always dodges.
        if (randomNum <= DodgeChance) {
            if (addTimeStopEffect && damageData.source != null && CustomMethods.HasLayer(damageData.source, GlobalSettings.enemyLayer) && ExecuteEvents.CanHandleEvent<IEffectable>(damageData.source)) {
                timestopParam.duration = TimeStopDuratino;
                BattleEffect battleEffectTimeStop = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.timestop, timestopParam, Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);
                if (battleEffectTimeStop != null) {
                    ExecuteEvents.Execute<IEffectable>(damageData.source, null, (x, y) => x.Add(battleEffectTimeStop, false));
                }
            }
            // Zeroing through ref changes the damage the ship is about to suffer.
            damageData.damage = 0;
            InfoQueue iq = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyGameObject.GetComponent<InfoQueue>();
            if (iq != null) {
                iq.Enqueue(battleInfo);
            }
        }
    }
}
