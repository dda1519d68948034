/*
 * Charges the player energy whenever a flipper strikes a ball or a zombie, and puts a level-based
 * cost into the challenge description.
 */
using UnityEngine;
public class LevelChallengeExpensiveFlippers : LevelChallengeMod
{
    private int EnergyCost
    {
        // Used only in the description text: level 0 gives 1 and level 2 gives 3.
        get { return 1 + level; }
    }

    public LevelChallengeExpensiveFlippers()
    {
        type = Type.expensiveFlippers;
    }

    public override string GetCondition()
    {
        // Any exception, including a missing text record or a mismatched placeholder, falls back
        // to the base description.
        try
        {
            return string.Format(m_textData.description, EnergyCost);
        }
        catch
        {
            return base.GetCondition();
        }
    }
    public override void StartTracking()
    {
        base.StartTracking();
        FlipperPhysicalLogic.OnFlipperHitBall += FlipperPhysicalLogic_OnFlipperHitBall;
        FlipperGameLogic.afterFlipperHitZombie += AfterFlipperHitZombie;
    }
    public override void StopTracking()
    {
        base.StopTracking();
        FlipperPhysicalLogic.OnFlipperHitBall -= FlipperPhysicalLogic_OnFlipperHitBall;
        FlipperGameLogic.afterFlipperHitZombie -= AfterFlipperHitZombie;
    }
    void CostEnergy()
    {
        // Each flipper hit on a ball or a zombie removes exactly one energy.
        Singleton<GlobalGameController>.Instance.CurrentPlayer.LoseEnergy(1);
    }
    void FlipperPhysicalLogic_OnFlipperHitBall(FlipperPhysicalLogic sender, PinballPhysicalLogic ball, ShipItemSlot slot)
    {
        CostEnergy();
    }
    void AfterFlipperHitZombie(FlipperGameLogic flipper, GameObject zombie, CalculatedDamageData damageData)
    {
        CostEnergy();
    }
}
