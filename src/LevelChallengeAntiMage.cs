/*
 * While tracking, every activated zombie gets a flat bonus to its fire, water, electricity and
 * nature resistances and a flat 10-point cut to its defense. StartTracking builds both modifiers
 * once from the level at that moment, and the same two instances are added to every zombie.
 * GetCondition shows the same two numbers to the player.
 */
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "New LevelChallengeAntiMage", menuName = "Zombieville/LevelChallenge/LevelChallengeAntiMage")]
public class LevelChallengeAntiMage : LevelChallengeMod {
    private AttributeModifier resistanceModifier;
    private AttributeModifier defenseModifier;

    private const int defenseModifierAdder = -10;

    public LevelChallengeAntiMage()
        : base() {
        type = LevelChallenge.Type.antimage;
    }

    #region Property

    private int resistanceModifierAdder {
        get {
            // The bonus is 60 plus 39 per level: level 0 gives 60, level 1 gives 99 and level 2
            // gives 138.
            return 60 + (100 - 61) * level;
        }
    }

    #endregion

    public override string GetCondition() {
        try {
            // The description gets the resistance bonus as {0} and the defense cut as a positive
            // 10 as {1}. A bad format string or missing text data falls back to the base text.
            return string.Format(m_textData.description, resistanceModifierAdder, Mathf.Abs(defenseModifierAdder));
        } catch {
            return base.GetCondition();
        }
    }

    public override void StartTracking() {
        base.StartTracking();
        resistanceModifier = new AttributeModifier(resistanceModifierAdder, AttributeModifierAlgorithmType.Addition);
        defenseModifier = new AttributeModifier(defenseModifierAdder, AttributeModifierAlgorithmType.Addition);
        ZombieLogic.OnZombieActivated += ZombieLogic_OnZombieActivated;
    }

    public override void StopTracking() {
        base.StopTracking();
        ZombieLogic.OnZombieActivated -= ZombieLogic_OnZombieActivated;
    }

    #region Events

    private void ZombieLogic_OnZombieActivated(ZombieLogic zombieLogic) {
        try {
            // The modifiers are added one at a time. If a later attribute lookup throws, the
            // modifiers already added stay on the zombie and only the failure is logged.
            zombieLogic.ZombieInstance.GetAttribute((int)CharacterAttributeName.ElementResistance_Fire).AddModifier(resistanceModifier);
            zombieLogic.ZombieInstance.GetAttribute((int)CharacterAttributeName.ElementResistance_Water).AddModifier(resistanceModifier);
            zombieLogic.ZombieInstance.GetAttribute((int)CharacterAttributeName.ElementResistance_Electricity).AddModifier(resistanceModifier);
            zombieLogic.ZombieInstance.GetAttribute((int)CharacterAttributeName.ElementResistance_Nature).AddModifier(resistanceModifier);
            zombieLogic.ZombieInstance.GetAttribute((int)CharacterAttributeName.Defense).AddModifier(defenseModifier);
        } catch {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM)) {
                UnityEngine.Debug.LogErrorFormat("Failed to add element resistance modifier to zombie {0}", zombieLogic.name);
            }
        }
    }

    #endregion
}
