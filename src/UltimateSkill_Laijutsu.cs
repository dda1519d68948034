/*
 * Turns the hero's ball into a blade for a timed window. Each direct hit on an enemy plays a slash
 * effect; enemies with high max HP take capped damage, while smaller ones are killed and extend
 * the timer. The effect object follows the ball while the timer counts down, and a direct shot
 * that misses ends the skill at once. Casting again while active adds another Duration.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class UltimateSkill_Laijutsu : UltimateSkill
{
    public GameObject fx_slash;
    public GameObject fx_ball;

    [Header("Laijutsu")]
    public int baseLargeZombieHpThreshold = 500;
    public int largeZombieHpTresholdIncrement = 500;
    public int extraDurationPerKill = 2;
    public int maxExtraDuration = 20;

    private GameObject fx_ball_instance;
    private CalculatedDamageData damageToLargeZombie;

    PinballGameLogic pinball;
    /// <summary>
    /// Enemies with at least this max HP count as large: 500 at level 1, and 1500 at level 3 with
    /// the default increment.
    /// </summary>
    int LargeZombieHpTreshold => baseLargeZombieHpThreshold + (level - 1) * largeZombieHpTresholdIncrement;

    /// <summary>
    /// Seconds already added by kills this cast, compared against maxExtraDuration.
    /// </summary>
    int extraDurationCount;
    public override void CastSkillBegan(GameObject target, Vector3 position)
    {
        if (!isActive)
        {
            extraDurationCount = 0;
            pinball = owner.MyGameObject.GetComponent<HeroLogic>().MyBall;
            timer = Duration;
            base.CastSkillBegan(target, position);
            if (fx_ball_instance == null && fx_ball != null)
            {
                fx_ball_instance = GameObject.Instantiate(fx_ball);
            }
            else if (fx_ball_instance != null)
            {
                fx_ball_instance.SetActive(true);
            }
            // These events are static, so the handlers are removed in CastSkillOver, and the ball
            // check in each handler ignores other balls.
            PinballGameLogic.OnBallHitObject += PinballGameLogic_OnBallHitObject;
            PinballGameLogic.OnBallMissDirectShoot += PinballGameLogic_OnBallMissDirectShoot;
        }
        else
        {
            timer += Duration;
        }
    }

    protected override IEnumerator SkillCoroutine()
    {
        yield return null;


        yield return new WaitUntil(() =>
        {
            if (timer < 0)
                return true;

            timer -= Time.deltaTime;

            if (fx_ball_instance != null)
            {
                fx_ball_instance.transform.position = pinball.transform.position;
            }
            return false;
        });

        CastSkillOver();
    }

    public override void CastSkillOver()
    {
        base.CastSkillOver();

        if (fx_ball_instance != null)
        {
            fx_ball_instance.SetActive(false);
        }
        PinballGameLogic.OnBallHitObject -= PinballGameLogic_OnBallHitObject;
        PinballGameLogic.OnBallMissDirectShoot -= PinballGameLogic_OnBallMissDirectShoot;
    }

    private void PinballGameLogic_OnBallHitObject(PinballGameLogic _pinball, GameObject target, Vector3 hitPosition, bool isDirectShoot)
    {
        if (isDirectShoot)
        {
            if (pinball == _pinball)
            {
                if (CustomMethods.HasLayer(target, GlobalSettings.enemyLayer))
                {
                    IHealth targetHealth = target.GetComponent<IHealth>();
                    // The slash faces from the ball to the target along the ground plane.
                    Vector3 direction = target.transform.position - pinball.transform.position;
                    direction.y = 0f;
                    SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_slash, target.transform.position + Vector3.up, 
                        Quaternion.LookRotation(direction, Vector3.up));

                    if (targetHealth.MaxHP >= LargeZombieHpTreshold)
                    {
                        damageToLargeZombie.damage = LargeZombieHpTreshold;
                        ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) =>
                        {
                            x.OnApplyDamage(damageToLargeZombie, true);
                        });
                    }
                    else
                    {
                        // The cap is checked before adding: with 3 seconds per kill and a cap of
                        // 20, kills add up to 18 and then one more to reach 21; with the defaults,
                        // ten kills add 20.
                        if (extraDurationCount < maxExtraDuration)
                        {
                            timer += extraDurationPerKill;
                            extraDurationCount += extraDurationPerKill;
                        }
                        
                        ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) =>
                        {
                            // Smaller enemies receive CalculatedDamageData.Max.
                            x.OnApplyDamage(CalculatedDamageData.Max, true);
                        });
                    }
                }
            }
        }
    }

    private void PinballGameLogic_OnBallMissDirectShoot(PinballGameLogic _pinball)
    {
        if (pinball == _pinball)
        {
            CastSkillOver();
        }
    }
}
