/*
 * Contract for units knocked out of normal control. They can faint, fall down and get up, be blown
 * into the air, or enter hit recovery. Settable faint duration, fall state and hit degree are
 * exposed, along with a timer refresh and a read-only check for physical effects.
 */
using UnityEngine.EventSystems;
using System;

public interface IFaintable : IEventSystemHandler
{
    bool CanAffectPhysicalEffect { get; }
    
    bool InFaint { get; set; }

    /// <summary>
    /// 假死或眩晕所持续的时间
    /// </summary>
    float FaintDuration { get; set; }

    void RefreshTimer();

    /// <summary>
    /// 特指从假死中起身或从眩晕中清醒
    /// </summary>
    bool IsFallDown { get; set; }

    /// <summary>
    /// EnterFaint defaults to a 9999f duration, while FallDown defaults to 10f and, unless told
    /// otherwise, disables the collider, plays an animation and uses a random fall animation.
    /// </summary>
    bool EnterFaint(float duration = 9999f);

    void ExitFaint();

    bool FallDown(float duration = 10f, bool disableCollider = true
        , bool playAnim = true, FallDownAnimWay falldownAnimWay = FallDownAnimWay.random);
    void GetUp();

    /// <summary>
    /// BlowIntoAir has no default duration and accepts an optional callback that takes the
    /// GameObject and its CharacterPhysics on landing.
    /// </summary>
    bool BlowIntoAir(float duration, bool enableCollider = true, Action<UnityEngine.GameObject, CharacterPhysics> delegateOnFallOnGround = null);

    void EnterHitRecovery(float faintTime, HitDegree hitDegree = HitDegree.mid
        , HitAnimWay hitAnimWay = HitAnimWay.normal, bool pauseAnim = false);

    HitDegree MyHitDegree {get;set;}
}
