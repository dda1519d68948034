/*
 * Base for rolling talents: adds empty RollOverFaintTarget and AfterKnockDownTarget hooks, plus
 * rolling-count and glow-color fields for subclasses.
 */
using UnityEngine;

public class TalentBallMod_Rolling : TalentBallMod {
    protected int maxRollingNumModifier;
    protected Color initGlowColor = Color.white;
    protected Color overrideGlowColor = Color.white;
	public TalentBallMod_Rolling() {}

    public virtual void RollOverFaintTarget(BallModifier_Rolling ballMod
        , GameObject target) {}

    public virtual void AfterKnockDownTarget(BallModifier_Rolling ballMod
        , GameObject target) {}

    public override void Die(BallModifier ballMod) {
        base.Die(ballMod);
    }
}
