/*
 * Declares the animation requests a character accepts, plus enums that pick a variant for dance,
 * hit, faint and fall-down animations. Because CharacterAnim extends IEventSystemHandler, callers
 * can send these requests through Unity's ExecuteEvents to any GameObject with a component that
 * implements it. Several requests come in pairs, such as fire on and off, dance and dance over,
 * fall down and stand up, and dig in and out.
 */
using UnityEngine.EventSystems;


public enum DanceType
{
    none = 0,
    dumb = 1,
    fancy = 2,
}

public enum HitAnimWay
{
    normal = 0,
    longer = 1,
    flipper = 2,
}

/// <summary>
/// Values are explicit and skip 1 to 3, so an integer cast from 1, 2 or 3 names no member.
/// </summary>
public enum FaintAnimWay
{
   frozen = 0,
   paralysis = 4,
   ballify = 5,
}

public enum FallDownAnimWay
{
    back = 0,
    front = 1,
    random = 2,
}

public interface CharacterAnim : IEventSystemHandler
{
    //控制角色播放死亡动画
    //playing character die
    void OnAnimDeath(float dieWay = 0, bool random = true);

    void OnAnimPrepareAttack(float prepareAttackWay = 0, int step = 0);

    //控制角色播放攻击
    //player character attack
    void OnAnimAttack(float attackWay, float attackSpeed = 1);

    //控制角色播放施法动画
    //playing character spell
    void OnAnimSpell(float spellWay, float spellSpeed = 1, bool autoIdleAfterSpell = true);

    void OnAnimHit(HitAnimWay hitAnimWay = HitAnimWay.normal, bool pauseAnim = false, bool random = false);

    void OnAnimIdle(IdleAnimWay idleWay = IdleAnimWay.normal);

    void OnAnimWalk(WalkAnimWay walkAnimWay = WalkAnimWay.normal);

    void OnAnimFaint(FaintAnimWay faintAnimWay = FaintAnimWay.frozen);

    void OnAnimUnfaint();

    void OnAnimOnFire();

    void OnAnimOffFire();

    void OnAnimAlert();

    void OnAnimDance(DanceType danceType);

    void OnAnimDanceOver();

    void OnAnimFallDown(FallDownAnimWay falldownAnimWay = FallDownAnimWay.random);

    void OnAnimStandUp();

    void OnAnimDigIn();

    void OnAnimDigOut();
}
