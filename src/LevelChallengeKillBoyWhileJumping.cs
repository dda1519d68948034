/*
 * Counts enemies killed while they were jumping and completes when the count reaches a threshold
 * read from param1. StartTracking subscribes to the death event of every damagable object. The
 * handler keeps only enemy-layer objects whose jump component reports a jump within the last
 * second. When the threshold is reached, StopTracking both unsubscribes and grants success.
 * GetProgressInfo also checks for success when it is asked for text.
 */
using UnityEngine;

public class LevelChallengeKillBoyWhileJumping : LevelChallenge
{
    int count;

    /// <summary>
    /// Starts at 3, but SetCondition always overwrites it.
    /// </summary>
    int threshold = 3;

    public LevelChallengeKillBoyWhileJumping() : base()
    {
        type = LevelChallenge.Type.killBoyWhileJumping;
    }

    public override string GetCondition()
    {
        if (m_textData == null)
        {
            return string.Empty;
        }
        else
        {
            try
            {
                return string.Format(m_textData.description, threshold);
            }
            catch (System.FormatException)
            {
                return m_textData.description;
            }
        }
    }

    public override bool SetCondition(LevelChallengeData data)
    {
        base.SetCondition(data);
        // Non-numeric, zero or negative input becomes 1, so the divisor in GetProgress is never
        // zero and one qualifying kill can complete the challenge.
        if (!int.TryParse(data.param1, out threshold) || threshold <= 0)
        {
            threshold = 1;
        }
        return true;
    }

    public override void StartTracking()
    {
        state = LevelChallenge.State.running;


        DamagableLogic.OnDamagableObjectDie += DamagableZombieLogic_OnDamagableObjectDie;
    }

    void DamagableZombieLogic_OnDamagableObjectDie(DamagableLogic damagableZombie)
    {
        // Deaths of objects outside the enemy layer, such as props or allies, are ignored.
        if (damagableZombie.gameObject.HasLayer(GlobalSettings.enemyLayer))
        {
            var jumper = damagableZombie.GetComponent<JumpableCharacterMove>();
            // Enemies without a JumpableCharacterMove cannot count. Those that have one count only
            // if IsJumpingLastSecond is set at the moment they die.
            if (jumper != null && jumper.IsJumpingLastSecond)
            {
                count++;
                PopupProgressUI(Color.green);
                if (CheckResult())
                {
                    // Unlike the sibling challenges, only StopTracking is called here. Its running
                    // branch sees CheckResult pass and calls Succeed, unless the battle is already
                    // over and lost.
                    StopTracking();
                }
            }
        }
    }

    public override void StopTracking()
    {
        DamagableLogic.OnDamagableObjectDie -= DamagableZombieLogic_OnDamagableObjectDie;

        if (SingleInstance<BattleController>.Instance.CurrentBattleState == BattleController.State.battleOver &&
            SingleInstance<BattleController>.Instance.CurrentBattleResult != BattleController.Result.win)
        {
            state = LevelChallenge.State.failed;
        }
        else if (state == LevelChallenge.State.running)
        {
            if (CheckResult())
            {
                Succeed();
            }
            else
            {
                Fail();
            }
        }

    }


    public override string GetProgressInfo()
    {
        if (m_textData == null)
        {
            return string.Empty;
        }

        if (state == LevelChallenge.State.completedOnce)
        {
            return string.Empty;
        }

        else if (state == LevelChallenge.State.running ||
                 state == LevelChallenge.State.failed)
        {
            // If the threshold was reached but the challenge is still running, it succeeds and
            // stops here. The recursive call then returns the text for whatever state Succeed left
            // behind.
            if (state == LevelChallenge.State.running &&
                CheckResult())
            {
                Succeed();
                StopTracking();
                return GetProgressInfo();
            }
            try
            {
                // Shows kills against threshold, for example "2/3". If the placeholders do not
                // fit, the general state text is used instead.
                return string.Format(m_textData.progress, count, threshold);
            }
            catch (System.FormatException)
            {
                if (state == State.running)
                {
                    return generalText_Running;
                }
                else
                {
                    return generalText_Failed;
                }
            }
        }

        else if (state == LevelChallenge.State.success)
        {
            return generalText_Success;
        }

        else
        {
            return string.Empty;
        }
    }

    public override float GetProgress()
    {
        if (state == State.completedOnce ||
            state == State.inactive)
        {
            return 0;
        }

        // Fraction of the threshold reached, for example 2 of 3 gives about 0.67.
        return Mathf.Clamp01(((float)count) / ((float)threshold));
    }

    protected override bool CheckResult()
    {
        return count >= threshold;
    }
}
