/*
 * Adds a jump state to the zombie animation logic: it caches the Jump state hash and sets the
 * vertical-velocity parameter for the jump and fall phases, and dead characters do not start a
 * jump.
 */
using UnityEngine;

public class PedestriansAnimLogic : ZombieAnimLogic
{
    int anim_hash_Jump;

    protected override void Awake()
    {
        base.Awake();
        anim_hash_Jump = Animator.StringToHash("Jump");
    }

    private void Update()
    {
       
    }
    
    //State Jump    
    public virtual void OnAnimJump()
    {
        if(health.IsDead) return;
        anim.SetFloat(anim_hash_yAxisVelocity, 1);
        anim.Play(anim_hash_Jump, -1, 0);
    }

    public virtual void OnAnimJumpFall ()
    {
        anim.SetFloat(anim_hash_yAxisVelocity, -10); //detect if collide on ground faster
    }
}
