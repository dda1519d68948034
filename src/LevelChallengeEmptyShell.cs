using System;

// Empty shell set challenge state for standard levels.
// In this challenge, zombies will be 10 times as light as usual, resulting in them being more flexible and getting knocked back much more often.
// They will also be able to move in the horizontal area, so that avoidance will be more challenging.
public class LevelChallengeEmptyShell : LevelChallengeSpecialMode
{
    // modifier attached to zombies
    private AttributeModifier massModifier;

    /// <summary>
    /// Mass modifier with value 0.1 and Equal algorithm, shared by every zombie this challenge
    /// touches.
    /// </summary>
    public LevelChallengeEmptyShell()
    {
        this.type = LevelChallenge.Type.emptyShell;

        // light weight modifier
        this.massModifier = new AttributeModifier(0.1f, AttributeModifierAlgorithmType.Equal);
    }

    public override void StartTracking()
    {
        this.state = State.running;

        // enable "Unlock Horizontal Limits" for zombies
        SingleInstance<BattleController>.Instance.unlockZombieHorizontalPositionConstraints = true;

        //add dynamic light weight modifier
        ZombieLogic.OnZombieActivated += ZombieLogic_OnZombieActivated;
    }

    public override void StopTracking()
    {
        base.StopTracking();

        SingleInstance<BattleController>.Instance.unlockZombieHorizontalPositionConstraints = false;

        // Must mirror the subscription in StartTracking, or the static event keeps this challenge
        // alive and keeps modifying zombies.
        ZombieLogic.OnZombieActivated -= ZombieLogic_OnZombieActivated;
    }

    /// <summary>
    /// Only zombies without KnockDownOnBounce are changed, so a zombie activated again does not get
    /// a second component or modifier.
    /// </summary>
    private void ZombieLogic_OnZombieActivated(ZombieLogic zombie)
    {
        // add knockback when bounce
        KnockDownOnBounce tempKnockDown = zombie.gameObject.GetComponent<KnockDownOnBounce>();

        if (tempKnockDown == null)
        {
            // add knock Down on bounce
            zombie.gameObject.AddComponent<KnockDownOnBounce>();

            // certify that light weight modifier is added to zombie
            zombie.AddMassModifier(massModifier);
        }
    }
}
