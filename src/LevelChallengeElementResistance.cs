/*
 * While tracking, every activated zombie gets one flat modifier on a single element-resistance
 * attribute, worth baseMod + level × growth. The base class defaults to fire, with +70 plus 29 per
 * level. The eight subclasses only change the attribute, key and challenge type in their
 * constructors, and the Weak ones also make baseMod and growth negative, which lowers resistance
 * instead. Subclass constructor bodies run after the base field initializers, so StartTracking
 * reads the subclass values.
 */
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "New LevelChallengeElementResistance", menuName = "Zombieville/LevelChallenge/LevelChallengeElementResistance")]
public class LevelChallengeElementResistance : LevelChallengeMod {

    private AttributeModifier resistanceModifier;

    /// <summary>
    /// Each subclass assigns key alongside attributeName. attributeName alone decides which
    /// attribute receives the modifier.
    /// </summary>
    protected string key = "fire";
    protected CharacterAttributeName attributeName = CharacterAttributeName.ElementResistance_Fire;
    /// <summary>
    /// These are the defaults for the Anti variants, which do not override them.
    /// </summary>
    protected int baseMod = 70;
    protected int growth = 29;

    #region Property

    protected int resistance {
        get {
            // Anti variants give 70, 99 and 128 for levels 0 to 2. Weak variants give -90, -120
            // and -150.
            return baseMod + level * growth;
        }
    }

    #endregion

    public override string GetCondition() {
        try {
            // Abs lets the same description text show 90 rather than -90 for the Weak variants.
            return string.Format(m_textData.description, Mathf.Abs(resistance));
        } catch {
            return base.GetCondition();
        }
    }

    public override void StartTracking() {
        base.StartTracking();
        // The modifier is built once from the level at start, and the same instance is then added
        // to every activated zombie.
        resistanceModifier = new AttributeModifier(resistance, AttributeModifierAlgorithmType.Addition);
        // Only zombies activated after this subscription are affected; zombies already active get
        // nothing.
        ZombieLogic.OnZombieActivated += ZombieLogic_OnZombieActivated;
    }

    public override void StopTracking() {
        base.StopTracking();
        ZombieLogic.OnZombieActivated -= ZombieLogic_OnZombieActivated;
    }

    #region Events

    private void ZombieLogic_OnZombieActivated(ZombieLogic zombieLogic) {
        try {

            // A zombie with no ZombieInstance or without this attribute throws here. The catch
            // only logs the error, so the challenge goes on handling later zombies.
            zombieLogic.ZombieInstance.GetAttribute((int)attributeName).AddModifier(resistanceModifier);
        } catch {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM)) {
                UnityEngine.Debug.LogErrorFormat("Failed to add element resistance modifier to zombie {0}", zombieLogic.name);
            }
        }
    }

    #endregion
}

[CreateAssetMenu(fileName = "New LevelChallengeAntiFire", menuName = "Zombieville/LevelChallenge/LevelChallengeAntiFire")]
public class LevelChallengeAntiFire : LevelChallengeElementResistance {

    /// <summary>
    /// Anti variants keep the base baseMod and growth and only choose which resistance gets the
    /// bonus.
    /// </summary>
    public LevelChallengeAntiFire()
        : base() {
        attributeName = CharacterAttributeName.ElementResistance_Fire;
        key = "fire";
        type = LevelChallenge.Type.antiFire;
    }
}

[CreateAssetMenu(fileName = "New LevelChallengeAntiWater", menuName = "Zombieville/LevelChallenge/LevelChallengeAntiWater")]
public class LevelChallengeAntiWater : LevelChallengeElementResistance {

    public LevelChallengeAntiWater()
        : base() {
        attributeName = CharacterAttributeName.ElementResistance_Water;
        key = "water";
        type = LevelChallenge.Type.antiWater;
    }
}

[CreateAssetMenu(fileName = "New LevelChallengeAntiElectricity", menuName = "Zombieville/LevelChallenge/LevelChallengeAntiElectricity")]
public class LevelChallengeAntiElectricity : LevelChallengeElementResistance {
    public LevelChallengeAntiElectricity()
        : base() {
        attributeName = CharacterAttributeName.ElementResistance_Electricity;
        key = "electric";
        type = LevelChallenge.Type.antiElectricity;
    }
}

[CreateAssetMenu(fileName = "New LevelChallengeAntiNature", menuName = "Zombieville/LevelChallenge/LevelChallengeAntiNature")]
public class LevelChallengeAntiNature : LevelChallengeElementResistance {
    public LevelChallengeAntiNature()
        : base() {
        attributeName = CharacterAttributeName.ElementResistance_Nature;
        key = "nature";
        type = LevelChallenge.Type.antiNature;
    }
}

[CreateAssetMenu(fileName = "New LevelChallengeWeakFire", menuName = "Zombieville/LevelChallenge/LevelChallengeWeakFire")]
public class LevelChallengeWeakFire : LevelChallengeElementResistance {
    public LevelChallengeWeakFire()
        : base() {
        attributeName = CharacterAttributeName.ElementResistance_Fire;
        key = "fire";
        type = LevelChallenge.Type.weakFire;
        // Negative values turn the bonus into a penalty: -90 at level 0, then 30 lower for each
        // level.
        baseMod = -90;
        growth = -30;
    }
}

[CreateAssetMenu(fileName = "New LevelChallengeWeakWater", menuName = "Zombieville/LevelChallenge/LevelChallengeWeakWater")]
public class LevelChallengeWeakWater : LevelChallengeElementResistance {
    public LevelChallengeWeakWater()
        : base() {
        attributeName = CharacterAttributeName.ElementResistance_Water;
        key = "water";
        type = LevelChallenge.Type.weakWater;
        baseMod = -90;
        growth = -30;
    }
}

[CreateAssetMenu(fileName = "New LevelChallengeWeakElectricity", menuName = "Zombieville/LevelChallenge/LevelChallengeWeakElectricity")]
public class LevelChallengeWeakElectricity : LevelChallengeElementResistance {
    public LevelChallengeWeakElectricity()
        : base() {
        attributeName = CharacterAttributeName.ElementResistance_Electricity;
        key = "electric";
        type = LevelChallenge.Type.weakElectricity;
        baseMod = -90;
        growth = -30;
    }
}

[CreateAssetMenu(fileName = "New LevelChallengeWeakNature", menuName = "Zombieville/LevelChallenge/LevelChallengeWeakNature")]
public class LevelChallengeWeakNature : LevelChallengeElementResistance {
    public LevelChallengeWeakNature()
        : base() {
        attributeName = CharacterAttributeName.ElementResistance_Nature;
        key = "nature";
        type = LevelChallenge.Type.weakNature;
        baseMod = -90;
        growth = -30;
    }
}
