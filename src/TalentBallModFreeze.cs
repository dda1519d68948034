/*
 * Freeze talents that change a chill ball modifier and the chill effects it applies. Each subclass
 * parses a number from param_1 using invariant culture, keeps a default when parsing fails, and
 * formats the number into its localized description. Start applies the change to the ball modifier
 * and Die undoes it, so the two calls must be paired for each modifier.
 */
using System.Globalization;
using UnityEngine;

public class TalentBallMod_Freeze : TalentBallMod {
	public TalentBallMod_Freeze() {}


    public virtual void DecorateEffect(BattleEffectChill battleEffect) {}
}

public class TalentBallMod_Freeze_LargerSizeNoFreeze : TalentBallMod_Freeze {
    private DamageCalculator.Param damageParam;
    private float fx_frozen_scaleMultiplier = 3.0f;
    
	public TalentBallMod_Freeze_LargerSizeNoFreeze(SerializedData _data) {
        data = _data;
        // Physical damage parameters with element relations turned off. Start assigns them to a
        // chill ball, and Die resets the ball to None.
        damageParam = DamageCalculator.Param.Physic;
        damageParam.considerElementRelation = false;
        // If param_1 does not parse, the multiplier stays at 3.
        if (!float.TryParse(data.param_1, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fx_frozen_scaleMultiplier)) {
            fx_frozen_scaleMultiplier = 3.0f;
        }
	}

	public override string GetDescription() {
        // The multiplier is shown as a percentage, so 3 becomes 300. A FormatException from the
        // template falls back to the base description.
        float scaleMul = fx_frozen_scaleMultiplier * 100;
        try {
            return string.Format(Singleton<TextDatabase>.Instance.uielementDict[data.className + "_d"]
                                , scaleMul);
        } catch (System.FormatException) {
            return base.GetDescription();
        }
    }

    public override void Start(BallModifier ballMod) {
        base.Start(ballMod);

        // Only a chill modifier is changed: it stops using the normal bounce hit modifier, and its
        // ball deals the physical damage set up in the constructor.
        if (ballMod is BallModifier_Chill) {
            ballMod.ignoreNormalBounceBallHitModifier = true;
            if (ballMod.MyBall != null) {               
                ballMod.MyBall.damageParam = damageParam;
            }
        }
    }

    public override void Die(BallModifier ballMod) {
        base.Die(ballMod);
        if (ballMod != null && ballMod.MyBall != null) {
            ballMod.MyBall.damageParam = DamageCalculator.Param.None;
        }
    }

    public override void DecorateEffect(BattleEffectChill battleEffect) {
        base.DecorateEffect(battleEffect);
    }
}

public class TalentBallMod_Freeze_OozeKiller : TalentBallMod_Freeze {
    private float durationMultiplier = 1.5f;
	public TalentBallMod_Freeze_OozeKiller(SerializedData _data) {
        data = _data;
        // If parsing fails, the multiplier falls back to 1.5.
        if (!float.TryParse(data.param_1, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out durationMultiplier)) {
            durationMultiplier = 1.5f;
        }
	}

    public override string GetDescription() {
        try {
            return string.Format(Singleton<TextDatabase>.Instance.uielementDict[data.className + "_d"]
                                , durationMultiplier * 100);
        } catch (System.FormatException) {
            return base.GetDescription();
        }
    }

    public override void Start(BallModifier ballMod) {
        base.Start(ballMod);
        // Ground-surface immunity is set on the ball of any modifier, while clearing negative
        // surfaces needs a chill modifier.
        ballMod.MyBall.immuneToGroundSurface = true;

        if (ballMod is BallModifier_Chill) {
            (ballMod as BallModifier_Chill).canClearNegativeGroundSurface = true;
        }
    }

    public override void Die(BallModifier ballMod) {
        base.Die(ballMod);
        if (ballMod != null) {
            ballMod.MyBall.immuneToGroundSurface = false;
            if (ballMod is BallModifier_Chill) {
                (ballMod as BallModifier_Chill).canClearNegativeGroundSurface = false;
            }
        }
    }

    public override void DecorateEffect(BattleEffectChill battleEffect) {
        base.DecorateEffect(battleEffect);
        // Each chill effect passed in gets this talent's duration multiplier.
        battleEffect.durationMultiplier = durationMultiplier;
    }
}
