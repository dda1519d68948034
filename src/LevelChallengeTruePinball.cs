/*
 * Removes the pinball direction indicator and narrows both flippers for the battle; StopTracking
 * brings back only the indicator.
 */
using UnityEngine;
public class LevelChallengeTruePinball : LevelChallengeMod
{
    AttributeModifier hero_hp_mod;

    public LevelChallengeTruePinball()
    {
        type = Type.truePinball;
    }
    public override void StartTracking()
    {
        state = State.running;
        SingleInstance<BattleController>.Instance.enablePinballDirectionIndicator = false;
        SetFlipper(SingleInstance<BattleController>.Instance.Ship.leftFlipper);
        SetFlipper(SingleInstance<BattleController>.Instance.Ship.rightFlipper);
    }
    public override void StopTracking()
    {
        base.StopTracking();
        SingleInstance<BattleController>.Instance.enablePinballDirectionIndicator = true;
    }
    void SetFlipper(FlipperPhysicalLogic flipper)
    {
        HingeJoint joint = flipper.GetComponent<HingeJoint>();
        // Each call moves the hinge anchor 0.05 along local x. The x scale is set to 0.85 outright
        // rather than multiplied, so the flipper's previous width is not kept.
        Vector3 newAnchor = joint.anchor;
        newAnchor.x -= 0.05f;
        joint.anchor = newAnchor;

        Vector3 newScale = flipper.transform.localScale;
        newScale.x = 0.85f;
        flipper.transform.localScale = newScale;

        flipper.enableMidlineKick = false;
    }
}
