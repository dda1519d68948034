/*
 * Shrinks the radius of player-side balls for a limited time. AddBall registers each ball once,
 * attaches the shared radius modifier and reapplies the ball's physics. Die detaches the modifier
 * from every registered ball and clears the list. Start resets the countdown and copies
 * param.initDegree into the modifier. AddStack restarts the countdown while it is running.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

// Genre: Debuff
/// <summary>
/// 成長減退。接受對象為 player 方球、進化。
/// </summary>
public class BattleEffectDimish : BattleEffect
{
    private AttributeModifier ballRadiusMod;
    /// <summary>
    /// Only the initial modifier value; Start overwrites it with param.initDegree.
    /// </summary>
    public float radiusModValue = 0.8f;

    /// <summary>
    /// 成長減退所影響的球們。因為只會套用到自己方（player方），所以不會用在shooter以外的character（disregard BEManager
    /// </summary>
    public List<PinballPhysicalLogic> affectedBalls;

    public BattleEffectDimish(Character _sender)
    {
        attribute.name = BattleEffectName.dimish;
        genes = BattleEffectGenre.debuff;
        sender = _sender;
        isStackable = true;

        ballRadiusMod = new AttributeModifier(radiusModValue, AttributeModifierAlgorithmType.Equal);

        affectedBalls = new List<PinballPhysicalLogic>(4);
    }

    public void AddBall(PinballPhysicalLogic pinballPhysic)
    {
        // The Contains check keeps a ball from getting the same modifier twice.
        if (affectedBalls.Contains(pinballPhysic) == false)
        {
            affectedBalls.Add(pinballPhysic);
            pinballPhysic.RadiusAttribute.AddModifier(ballRadiusMod);
            pinballPhysic.ApplyBallPhysicalAttributes(true);
        }
    }

    public override void Start(GameObject _target)
    {
        base.Start(_target);
        timer = Duration;
        ballRadiusMod.value = param.initDegree;// 因為不是每次都 new EffectPack，所以不能直接把 degree 給 Modifier
    }

    public override void Update()
    {
        if (!isActive)
            return;

        // The countdown runs while positive; on the first frame after it drops below zero, it is
        // pinned to zero and Die runs.
        if (timer > 0f)
        {
            timer -= Time.deltaTime;
        }
        else if (timer < 0f)
        {
            timer = 0f;
            Die();
        }
    }

    public override void Die()
    {
        if (!isActive)
            return;

        for (int i = 0; i < affectedBalls.Count; i++)
        {
            // Destroyed balls fail this Unity null check and are skipped, then dropped by Clear.
            if (affectedBalls[i] != null)
            {
                affectedBalls[i].RadiusAttribute.RemoveModifier(ballRadiusMod);
                affectedBalls[i].ApplyBallPhysicalAttributes(true);
            }
        }
        affectedBalls.Clear();

        base.Die();
    }

    public override void AddStack(int level = 1)
    {
        if (target == null)
        {
            Die();
            return;
        }

        // A stack only extends a running effect back to full Duration; the radius degree is
        // unchanged.
        if (timer > 0f)// 有生效中的 dimish
        {
            timer = Duration;
        }
    }
}
