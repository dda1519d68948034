/*
 * Animation side of the circus cart. While the cage is closed it plays directional bounces through
 * the inherited DirectionalBounceAnimLogic, Open swaps in open-state bounce clips, and hits stop
 * having any effect once the cart is open or dead. Open and Close arrive as IDoorOwner calls, such
 * as the ExecuteEvents broadcast from CircusCartLogic.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CircusCartAnimLogic : DirectionalBounceAnimLogic, IDoorOwner, IOnAppyDamage, IDeath {
    private int anim_hash_hit_front_closed;
    private int anim_hash_hit_back_closed;
    private int anim_hash_hit_left_closed;
    private int anim_hash_hit_right_closed;
    private int anim_hash_hit_front_open;
    private int anim_hash_hit_back_open;
    private int anim_hash_hit_left_open;
    private int anim_hash_hit_right_open;

    private bool isOpen;
    private bool isDead;

    public void Start() {
        base.Start();
        anim_hash_hit_front_closed = Animator.StringToHash("Bounce_Front");
        anim_hash_hit_back_closed = Animator.StringToHash("Bounce_Back");
        anim_hash_hit_left_closed = Animator.StringToHash("Bounce_Left");
        anim_hash_hit_right_closed = Animator.StringToHash("Bounce_Right");
        // In the open state, front and back share one clip, and so do left and right.
        anim_hash_hit_front_open = Animator.StringToHash("Bounce_BackForward_Open");
        anim_hash_hit_back_open = Animator.StringToHash("Bounce_BackForward_Open");
        anim_hash_hit_left_open = Animator.StringToHash("Bounce_LeftRight_Open");
        anim_hash_hit_right_open = Animator.StringToHash("Bounce_LeftRight_Open");
    }

    /// <summary>
    /// Ball hits reach the inherited bounce handling only while the cart is closed and alive.
    /// </summary>
    public new void OnBallHit(Collider ball, Vector3 position) {
        if (!isOpen && !isDead) {
            base.OnBallHit(ball,position);
        }
    }

    public void PrepareBreakDoor() {
    }

    public void Open() {
        isOpen = true;
        anim.Play("Open");
        // Repoints the inherited hit hashes at the open clips, so later bounces through the base
        // class play the open variants; Close restores the closed set.
        anim_hash_hit_back = anim_hash_hit_back_open;
        anim_hash_hit_front = anim_hash_hit_front_open;
        anim_hash_hit_left = anim_hash_hit_left_open;
        anim_hash_hit_right = anim_hash_hit_right_open;
    }

    public void Close() {
        isOpen = false;
        anim.Play("Close");
        anim_hash_hit_back = anim_hash_hit_back_closed;
        anim_hash_hit_front = anim_hash_hit_front_closed;
        anim_hash_hit_left = anim_hash_hit_left_closed;
        anim_hash_hit_right = anim_hash_hit_right_closed;
    }

    public void Break() {
        
    }

    public new void OnDoorBroken() {
        
    }

    public new void OnApplyDamage(CalculatedDamageData damageData, bool showDamageFx = true) {
        if (!isOpen && !isDead) {
            anim.Play("Bounce");
        }
    }

    /// <summary>
    /// Sets the flag that silences OnBallHit and OnApplyDamage from now on.
    /// </summary>
    public void OnDeath(int deadWay = 0, bool random = true) {
        isDead = true;
    }

    public void OnDisappear() {
        
    }
}
