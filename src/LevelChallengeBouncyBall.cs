using UnityEngine;

// Bouncy ball challenge state.
// This challenge state makes pinball bounce when there is a bounce between zombies or zombie and boss.
public class LevelChallengeBouncyBall : LevelChallengeSpecialMode
{
    public LevelChallengeBouncyBall()
    {
        this.type = LevelChallenge.Type.bouncyBall;
    }

    public override void StartTracking()
    {
        this.state = State.running;

        // bouncy ball challenge state
        SingleInstance<BattleController>.Instance.unlockPinballVerticalPositionConstraints = true;
        // Each value set here is restored in StopTracking; keep both lists in step.
        SingleInstance<BattleController>.Instance.pinballZAxisForceMultiplier = 0.5f;
        SingleInstance<BattleController>.Instance.addBounceForceToPinball = true;
        SingleInstance<BattleController>.Instance.pinballMaxVelocityMultipiler = 2;
    }

    public override void StopTracking()
    {
        base.StopTracking();

        // reset values
        SingleInstance<BattleController>.Instance.unlockPinballVerticalPositionConstraints = false;
        SingleInstance<BattleController>.Instance.addBounceForceToPinball = false;
        SingleInstance<BattleController>.Instance.pinballMaxVelocityMultipiler = 1;
        SingleInstance<BattleController>.Instance.pinballZAxisForceMultiplier = 1f;
    }
}
