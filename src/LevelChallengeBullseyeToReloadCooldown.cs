/*
 * Each direct ball hit on an object in the enemy layer shortens the ball retrieval cooldown by a
 * level-scaled amount through the battle controller. The hit handler is attached in StartTracking
 * and detached in StopTracking.
 */
using UnityEngine;

public class LevelChallengeBullseyeToReloadCooldown : LevelChallengeMod
{

    int cooldownReduction
    {
        get
        {
            // Level 0 gives 4 and level 1 gives 3.
            return 4 - level;
        }
    }

    public LevelChallengeBullseyeToReloadCooldown()
    {
        type = Type.bullseyeToReloadCooldown;
    }

    public override string GetCondition()
    {
        try
        {
            return string.Format(m_textData.description, cooldownReduction);
        }
        catch
        {
            return base.GetCondition();
        }
    }

    public override void StartTracking()
    {
        base.StartTracking();

        PinballGameLogic.OnBallHitObject += PinballGameLogic_OnBallHitObject;
    }

    public override void StopTracking()
    {
        base.StopTracking();

        PinballGameLogic.OnBallHitObject -= PinballGameLogic_OnBallHitObject;
    }

    void PinballGameLogic_OnBallHitObject(PinballGameLogic pinball, GameObject target, Vector3 hitPosition, bool isDirectShoot)
    {
        if (isDirectShoot && target != null && CustomMethods.HasLayer(target, GlobalSettings.enemyLayer))
        {
            // The reduction is passed negated, so a reduction of 4 becomes
            // AddRetrieveBallCooldown(-4).
            SingleInstance<BattleController>.Instance.AddRetrieveBallCooldown(-cooldownReduction);
        }
    }
}
