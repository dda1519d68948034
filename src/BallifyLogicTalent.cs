using UnityEngine;

/// <summary>
/// Ballify for a talent: turns only the zombies handed to changeZombie into balls, instead of every
/// exorcised zombie when it is enabled.
/// </summary>
public class BallifyLogicTalent : BallifyLogic
{
    protected override void OnEnable()
    {
        m_Audio = GetComponent<AudioSource>();
        PinballPhysicalLogic.OnBallHitObject += ballHitObject;
        PinballGameLogic.OnBallifyBallOutOfBounds += onBallOutOfBounds;
        FlipperPhysicalLogic.OnFlipperHitBall += flipperHitBall;
        bglList = BattleController.Instance.CurrentStage.GetComponentsInChildren<BorderGroupLogic>(false);
    }

    /// <summary>
    /// Turns the target into a ball whose lifetime grows with stacks.
    /// </summary>
    public void changeZombie(GameObject target, int stacks)
    {
        StartCoroutine(changeSingleZombie(new objectStacks(target, stacks)));
    }
}
