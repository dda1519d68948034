using UnityEngine;

/// <summary>
/// A zombie's animations: the character ones, plus being blown up, jumping, walking on fire or
/// exorcised, and an idle that may pick its second pose at random.
/// </summary>
public class ZombieAnimLogic : CharacterAnimLogic
{
    /// <summary>
    /// When set, a normal idle plays normal or normal_2 at random.
    /// </summary>
    public bool randomIdleWay;
    /// <summary>
    /// The walk pose OnAnimWalk plays with a normal walk.
    /// </summary>
    public WalkAnimWay curWalkAnimWay = WalkAnimWay.normal;

    protected int anim_hash_yAxisVelocity;
    protected int anim_hash_explosion;
    protected int anim_hash_jump;

    protected override void Awake()
    {
        base.Awake();
        anim_hash_yAxisVelocity = Animator.StringToHash("yAxisVelocity");
        anim_hash_explosion = Animator.StringToHash("Base Layer.Explosion");
        anim_hash_jump = Animator.StringToHash("Base Layer.Jump");
    }

    public override void OnAnimIdle(IdleAnimWay idleWay = IdleAnimWay.normal)
    {
        if (randomIdleWay && idleWay == IdleAnimWay.normal && Random.Range(0, 2) == 1)
        {
            idleWay = IdleAnimWay.normal_2;
        }
        base.OnAnimIdle(idleWay);
    }

    public override void OnAnimWalk(WalkAnimWay walkAnimWay = WalkAnimWay.normal)
    {
        if (walkAnimWay == WalkAnimWay.normal)
        {
            walkAnimWay = curWalkAnimWay;
        }
        anim.SetFloat(anim_hash_WalkWay, (float)walkAnimWay);
        base.OnAnimWalk(walkAnimWay);
    }

    /// <summary>
    /// Thrown into the air by a blast.
    /// </summary>
    public void OnAnimExplosion()
    {
        ResetAllTrigger();
        anim.Play(anim_hash_explosion, -1, 0f);
    }

    public virtual void OnAnimJump()
    {
        if (health != null && health.IsDead)
        {
            return;
        }
        anim.SetFloat(anim_hash_yAxisVelocity, 1);
        anim.Play(anim_hash_jump, -1, 0f);
    }

    public void OnAnimFire()
    {
        SetWalkWay(WalkAnimWay.onfire);
    }

    public void OnAnimUnfire()
    {
        SetWalkWay(WalkAnimWay.normal);
    }

    public void OnAnimExorcise()
    {
        SetWalkWay(WalkAnimWay.exorcised);
    }

    public void OnAnimUnExorcise()
    {
        SetWalkWay(WalkAnimWay.normal);
    }

    void SetWalkWay(WalkAnimWay walkAnimWay)
    {
        curWalkAnimWay = walkAnimWay;
        anim.SetFloat(anim_hash_WalkWay, (float)walkAnimWay);
    }

    /// <summary>
    /// Leaves an attack animation that is playing for the idle one.
    /// </summary>
    public void CheckAndStopAttackAnim()
    {
        anim.ResetTrigger(anim_hash_trigAttack);
        if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == anim_hash_attack)
        {
            anim.SetTrigger(anim_hash_trigIdle);
        }
    }

    public void SetAnimatorUpdateMode(AnimatorUpdateMode mode)
    {
        anim.updateMode = mode;
    }
}
