/*
 * Ignite talents that change burn effects and the targets they hit. Each subclass reads its
 * parameters from the talent data in its constructor, keeps a default when parsing fails, and sets
 * fx_fire_overrideStartColor. Each subclass overrides DecorateEffect to change a burn effect, and
 * the curse talent also overrides DecorateTarget. GetDescription puts the talent's numbers into
 * the localized text.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.EventSystems;

public class TalentBallMod_Ignite : TalentBallMod
{
	/// <summary>
	/// Start color for the fire effect; each subclass sets its own in its constructor.
	/// </summary>
	public Color fx_fire_overrideStartColor;

	public TalentBallMod_Ignite() {}

    public virtual void DecorateTarget(EffectableObject targetEffectable) {}
    public virtual void DecorateEffect(BattleEffectBurn battleEffectBurn) {}
}

public class TalentBallMod_Ignite_AugmentedBurn : TalentBallMod_Ignite {
    private int additionalStackLevel = 1;
    public float passedFireInitDegreeMultiplier = 1.3f;
    public float fireDamageTimerIntervalMultiplier = 0.75f;

    public TalentBallMod_Ignite_AugmentedBurn(SerializedData _data) {
        data = _data;
        // param_1 to param_3 supply the stack level, the initial-degree multiplier and the
        // damage-interval multiplier, with defaults 1, 1.3 and 0.75.
        if (!int.TryParse(data.param_1, out additionalStackLevel)) {
            additionalStackLevel = 1;
        }

        if (!float.TryParse(data.param_2, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out passedFireInitDegreeMultiplier)) {
            passedFireInitDegreeMultiplier = 1.3f;
        }

        if (!float.TryParse(data.param_3, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fireDamageTimerIntervalMultiplier)) {
            fireDamageTimerIntervalMultiplier = 0.75f;
        }

        fx_fire_overrideStartColor = new UnityEngine.Color(1.0f, 0.2f, 0.6f);

    }

    public override string GetDescription() {
        // Only additionalStackLevel is shown in the description.
        return string.Format(Singleton<TextDatabase>.Instance.uielementDict[data.className + "_d"]
                                , additionalStackLevel);
    }

    public override void DecorateEffect(BattleEffectBurn battleEffectBurn) {
        base.DecorateEffect(battleEffectBurn);
        // The burn's stack modifier is set to a fixed 1.
        battleEffectBurn.stackMod = 1;
    }
}

public class TalentBallMod_Ignite_Blind : TalentBallMod_Ignite
{
    public float blindEffectMoveSpeedMultiplier;
	public TalentBallMod_Ignite_Blind(SerializedData _data) {
        data = _data;
        if (!float.TryParse(data.param_1, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out blindEffectMoveSpeedMultiplier)) {
            // If param_1 does not parse, the move-speed multiplier is 3.
            blindEffectMoveSpeedMultiplier = 3.0f;
        }

        fx_fire_overrideStartColor = new UnityEngine.Color(0.2f, 0.2f, 0.9f);
	}

	public override string GetDescription() {
		// The description shows param_1 as raw text, not the parsed multiplier.
		return string.Format(Singleton<TextDatabase>.Instance.uielementDict[data.className + "_d"]
                            , data.param_1);
	}

     public override void DecorateEffect(BattleEffectBurn battleEffectBurn) {
        base.DecorateEffect(battleEffectBurn);
        // Marks the burn to add a blind effect, using the parsed multiplier as that effect's
        // degree.
        battleEffectBurn.appendBlindEffect = true;
        battleEffectBurn.blindParam.SetDegree(blindEffectMoveSpeedMultiplier);
    }
}

public class TalentBallMod_Ignite_Curse : TalentBallMod_Ignite
{
    public float durationMod = 5.0f;
	public TalentBallMod_Ignite_Curse(SerializedData _data) {
        data = _data;
        fx_fire_overrideStartColor = new UnityEngine.Color(0.2f, 0.2f, 0.9f);
        // If parsing fails, durationMod falls back to 5.
        if (!float.TryParse(data.param_1, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out durationMod)) {
            durationMod = 5.0f;
        }
	}

	public override string GetDescription() {
        try {
		    return string.Format(Singleton<TextDatabase>.Instance.uielementDict[data.className + "_d"]
                                , durationMod);
        } catch (System.FormatException) {
            return base.GetDescription();
        }
	}

     public override void DecorateEffect(BattleEffectBurn battleEffectBurn) {
        base.DecorateEffect(battleEffectBurn);
            // Each burn effect passed in gets this talent's durationMod.
            battleEffectBurn.durationMod = durationMod;
    }

    public override void DecorateTarget(EffectableObject targetEffectable) {
        base.DecorateTarget(targetEffectable);
        // Marks the target to ignore zombie effects, then removes every battle effect on it whose
        // sender is a zombie. Effects without a sender are kept.
        targetEffectable.IgnoreToZombieEffect = true;
        ExecuteEvents.Execute<IEffectable>(targetEffectable.gameObject, null, delegate(IEffectable x, BaseEventData y){
            x.KillAll(delegate(BattleEffect e){
                return e.Sender != null && e.Sender.IsZombie;
            });
        });
    }
}
