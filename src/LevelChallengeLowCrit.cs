/*
 * Runs a coroutine on the battle controller while the challenge is running. Every interval seconds
 * it lowers the current hero's crit chance by up to 0.01 and shows a red CRIT- popup above the
 * hero. The hero and attribute are looked up fresh each tick, and the interval depends on the
 * challenge's level mode and level.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "New LevelChallengeLowCrit", menuName = "Zombieville/LevelChallenge/LevelChallengeLowCrit")]
public class LevelChallengeLowCrit : LevelChallengeMod {
    private AttributeModifier critChanceModifier;

    private BattleInfo battleInfo;

    public LevelChallengeLowCrit()
        : base() {
        type = LevelChallenge.Type.lowCrit;
        // Each tick lowers the current hero's crit chance by a further 0.01.
        critChanceModifier = new AttributeModifier(-0.01f, AttributeModifierAlgorithmType.Addition);
        battleInfo = new BattleInfo("CRIT-", Color.red, 55);
    }

    #region Property

    private int interval {
        get {
            // Seconds per tick: 10 for other modes; survival and any modes use 11 - 4 per level,
            // adventure uses 8 - 4 per level, both at least 2.
            int tickSeconds = 10;
            if (levelMode == LevelMode.any || levelMode == LevelMode.survival) {
                // For example, survival gives 11, 7, 3 and then 2 for levels 0 to 3, and adventure
                // gives 8, 4 and then 2.
                tickSeconds = Mathf.Max(2, 11 - 4 * level);
            } else if (levelMode == LevelMode.adventure) {
                tickSeconds = Mathf.Max(2, 8 - 4 * level);
            }
            return tickSeconds;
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

    public override void StopTracking() {
        base.StopTracking();
    }

    IEnumerator MainCoroutine() {

        // The wait is built once, so a level or mode change during the run does not change the
        // tick length.
        var waitForNextTick = new WaitForSeconds(interval);

        // The hero sequence is captured once at start and is used only to find the popup target.
        var heroSequence = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence;

        while (state == LevelChallenge.State.running) {

            // Waiting first means the first penalty lands one full interval after tracking starts.
            yield return waitForNextTick;

            try {

                Hero hero = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero;

                CustomAttribute attribute = hero.GetAttribute((int)CharacterAttributeName.CritChance);

                // At zero crit chance the tick adds nothing and shows no popup. Otherwise the Max
                // clamp stops at zero: with 0.004 left, the modifier is -0.004.
                if (attribute.CurrentValue > 0) {
                    // A fresh modifier is added to the current hero's own attribute each tick,
                    // lowering crit chance by one 0.01 step, so switching heroes resumes that
                    // hero's penalty.
                    critChanceModifier = new AttributeModifier(Mathf.Max(-0.01f, -attribute.CurrentValue), AttributeModifierAlgorithmType.Addition);
                    attribute.AddModifier(critChanceModifier);

                    heroSequence.CurrentHero.MyGameObject.GetComponent<InfoQueue>().Enqueue(battleInfo);
                }
            } catch {
                // A missing hero, attribute or InfoQueue throws into this catch and is only
                // logged. The loop continues with the next tick.
                if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM)) {
                    UnityEngine.Debug.LogErrorFormat("Failed to pop battle info for challenge {0}",type);
                }
            }
        }
    }
}
