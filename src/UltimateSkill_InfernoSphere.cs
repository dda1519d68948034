/*
 * Surrounds the hero's ball with a burning sphere that deals damage on each tick while the skill's
 * timer runs. SkillCoroutine builds or reuses the sphere and sets its visual tier and damage from
 * Level and the owner's ElementAttack. It then moves the sphere with the ball each frame until the
 * timer runs out, and CastSkillOver tears it down. From level 3, a direct-hit listener raises
 * damage; from level 5, it also lengthens and speeds up the timer; at level 10, fire pillars spawn
 * on nearby targets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UltimateSkill_InfernoSphere : UltimateSkill
{
    public EffectableObjectColorMod colorMod;
    [Header("Level 1-5")]
    public GameObject infernoSpherePrefab;
    public float radius = 2.5f;
    public float tickInterval = 1f;
    public LayerMask hitLayer;
    public float hitstunDuration;
    public float basedamageScaling = .15f;
    public float damageScalingPerLevel = 0.05f;
    public float additionalDurationPerLevel = 5;

    [Header("Level 3-5")]
    public float baseBonusDirectHitDamage;
    public float bonusDirectHitDamagePerLevel;
    float calculatedBonusDirectHit = 0;


    [Header("Level 5")]
    public float durationAddedPerDirectHit;

    [Header("Level 6-10")]
    public float L6_BaseDamageMultiplier = 1f;
    public float L6_damageMultiplierPerlevel = 1f;
    /// <summary>
    /// Level 6 and up multiplies damage: with defaults, level 6 gives 1 + 1 + 0 = 2, and level 8
    /// gives 1 + 1 + 2 = 4.
    /// </summary>
    protected float calculatedL6DamageMultiplier
    {
        get
        {
            if (Level >=6 )
            {
                return 1 + L6_BaseDamageMultiplier + L6_damageMultiplierPerlevel * (Level - 6);
            }
            else
            {
                return 1;
            }
        }
    }

    [Header("Level 10")]
    public GameObject L10_FirePillarObject;
    public float L10_FirePillarSpawnInterval = .5f;
    public float L10_FirePillarMaxCountPerInterval = 2;
    private float L10_LastSpawnFireTime;

    [Header("Burning")]
    public float burningDuration = 5f;

    [Header("Audio")]
    public AudioSource audioSource_Looping;
    public AudioClip audio_looping;

    /// <summary>
    /// Tick damage scales with level and the owner's ElementAttack; at level 3 with 100 attack,
    /// (0.15 + 0.05 * 2) * 100 = 25.
    /// </summary>
    private float calculatedDamagePerTick
    { 
        get
        {
            return (basedamageScaling + damageScalingPerLevel * (Level - 1)) * owner.GetAttribute(CharacterAttributeName.ElementAttack).CurrentValue;  
        }
    }

    public override int Level
    {
        get => base.Level;
        set
        {
            base.Level = value;

            if (value >= 3)
            {
                // From level 3, the direct-hit bonus is the base plus the per-level value times
                // (level - 3); below level 3 it is zero.
                calculatedBonusDirectHit = baseBonusDirectHitDamage + bonusDirectHitDamagePerLevel * (value - 3);
            }
            else
            {
                calculatedBonusDirectHit = 0;
            }
        }
    }
    /// <summary>
    /// Extra duration grows only up to level 5: with 5 per level, level 1 adds 0, and level 5 and
    /// above add 20.
    /// </summary>
    public override float Duration => base.Duration + additionalDurationPerLevel * (Mathf.Clamp(Level, 0, 5) - 1);

    PinballGameLogic mainBall;

    protected override IEnumerator SkillCoroutine()
    {
        if (infernoSphereObject == null)
        {
            infernoSphereObject = GameObject.Instantiate(infernoSpherePrefab, Vector3.zero, Quaternion.identity);
        }
        mainBall = owner.MyGameObject.GetComponent<HeroLogic>().MyBall;
        // GetComponent is called on mainBall only after the null check that follows.
        if (mainBall != null)
        {
            mainBall.GetComponent<ChangeColorLogic>().PushColorChange(colorMod);
            infernoSphereObject.GetComponent<SphereCollider>().radius = radius;

            // All tier visuals are turned off, then one child is enabled for level 0 and up: child
            // 0 below level 3, child 1 for levels 3 and 4, and child 2 from level 5.
            foreach(Transform t in infernoSphereObject.transform)
            {
                t.gameObject.SetActive(false);
            }

            if (Level >= 0 && Level < 3)
            {
                infernoSphereObject.transform.GetChild(0).gameObject.SetActive(true);
            }
            if (Level >= 3 && Level < 5)
            {
                infernoSphereObject.transform.GetChild(1).gameObject.SetActive(true);
            }
            if (Level >= 5)
            {
                infernoSphereObject.transform.GetChild(2).gameObject.SetActive(true);
            }
           

            myDamagableOnTouch = infernoSphereObject.GetComponent<DamagableOnTouch_Ext>();

            myDamagableOnTouch.additionalEffect = BattleEffectName.burn;
            myDamagableOnTouch.damagableLayerWhenTouching = hitLayer;
            // Damage is truncated to int for both bounds passed to SetDamage.
            myDamagableOnTouch.SetDamage( (int)(calculatedDamagePerTick * calculatedL6DamageMultiplier), (int)(calculatedDamagePerTick * calculatedL6DamageMultiplier),0);
            myDamagableOnTouch.damageMode = DamagableOnTouch.DamageMode.fix;
            myDamagableOnTouch.dealsDamageOnTick = true;
            // A tickInterval of 1 gives one damage tick per second; 0.5 would give two.
            myDamagableOnTouch.ticksPerSecond = 1f / tickInterval;
            myDamagableOnTouch.effectParam = new BattleEffect.BasicParam();
            myDamagableOnTouch.effectParam.duration = burningDuration;
            myDamagableOnTouch.effectParam.initDegree = 1;
            myDamagableOnTouch.SetOwner(owner);
            myDamagableOnTouch.appliesHitStun = true;
            myDamagableOnTouch.hitStunHasHPRequirement = false;
            myDamagableOnTouch.hitStunDuration = hitstunDuration;
            myDamagableOnTouch.spawnHitFX = true;

            // The hit listener is added only at level 3 and up, which matches the level check on
            // removal in CastSkillOver.
            if (Level >= 3)
            {
                SingleInstance<BattleController>.Instance.MainBall.delegateOnBallHitObject += OnBallHitObject;
            }
        }
        else
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH))
            {
                Debug.LogError("Inferno Sphere Skill could not find the main ball");
            }
        }

        AudioManager.PlayAudio(audioSource_Looping, audio_looping, true);

        // Each frame the timer drains by deltaTime times timerMultiplier, so direct hits at level
        // 5 speed up the drain even as they add seconds.
        timer = Duration;
        timerMultiplier = 1f;
        yield return new WaitUntil(() =>
        {
            if (timer < 0)
                return true;

            if (infernoSphereObject != null)
            {
                if (mainBall != null && mainBall.isActiveAndEnabled)
                {
                    infernoSphereObject.transform.position = mainBall.transform.position;

                    if (Level >= 10)
                    {
                        // At most once every L10_FirePillarSpawnInterval seconds, pillars spawn
                        // under up to L10_FirePillarMaxCountPerInterval random colliders within
                        // twice the radius; the same target can be picked twice.
                        if (Time.time - L10_LastSpawnFireTime >= L10_FirePillarSpawnInterval)
                        {
                            Collider[] hits = Physics.OverlapSphere(infernoSphereObject.transform.position, radius * 2, hitLayer);

                            if (hits != null && hits.Length > 0)
                            {
                                for (int i = 0; i < L10_FirePillarMaxCountPerInterval; ++i)
                                {
                                    Collider hit = hits[UnityEngine.Random.Range(0, hits.Length)];
                                    if (hit != null)
                                    {
                                        spawnPillar(new Vector3(hit.transform.position.x, 0, hit.transform.position.z));
                                    }
                                }
                            }

                            L10_LastSpawnFireTime = Time.time;
                        }
                    }
       
                }
                else
                {
                    // With no active ball, the sphere is parked 500 units below the origin instead
                    // of being destroyed.
                    infernoSphereObject.transform.position = Vector3.down * 500;
                }
            }
            timer -= Time.deltaTime * timerMultiplier;
            return false;
        });

        CastSkillOver();
    }

    GameObject infernoSphereObject;
    DamagableOnTouch_Ext myDamagableOnTouch;
    public override void CastSkillOver()
    {
        if (!isActive)
            return;
        AudioManager.Stop(audioSource_Looping);
        base.CastSkillOver();
        if (mainBall != null)
            mainBall.GetComponent<ChangeColorLogic>().RemoveColorChange(colorMod.name);

        if (infernoSphereObject != null)
        {
            Destroy(infernoSphereObject);
            infernoSphereObject = null;
        }

        if (Level >= 3)
        {
            SingleInstance<BattleController>.Instance.MainBall.delegateOnBallHitObject -= OnBallHitObject;
        }
    }

    /// <summary>
    /// Pillars come from the shared pool and get the base tick damage, without any bonus added by
    /// direct hits.
    /// </summary>
    public void spawnPillar(Vector3 position)
    {
        GameObject pillar = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(L10_FirePillarObject, position);
        DamagableOnTouch_Ext pillarDamagableOnTouch = pillar.GetComponent<DamagableOnTouch_Ext>();
        pillarDamagableOnTouch.damagableLayerWhenTouching = hitLayer;
        pillarDamagableOnTouch.SetDamage((int)(calculatedDamagePerTick * calculatedL6DamageMultiplier), (int)(calculatedDamagePerTick * calculatedL6DamageMultiplier), 0);
        pillarDamagableOnTouch.damageMode = DamagableOnTouch.DamageMode.fix;
        pillarDamagableOnTouch.dealsDamageOnTick = true;
        pillarDamagableOnTouch.ticksPerSecond = 1f / tickInterval;
    }


    private void OnBallHitObject(PinballGameLogic ball, GameObject target, Vector3 position, bool isDirectShoot)
    {
        if (isDirectShoot)
        {
            // At level 5, a direct hit adds seconds and speeds the drain by 0.1, so after three
            // hits the timer runs at 1.3 times normal speed.
            if (Level >=5 )
            {
                timer += durationAddedPerDirectHit;
                timerMultiplier += .1f;
            }


            if (Level >= 3)
            {
                if (myDamagableOnTouch != null)
                {
                    // The bonus is added to the current damage, so each direct hit stacks on the
                    // previous ones for the rest of the cast.
                    int bonus = (int)(myDamagableOnTouch.damage + calculatedBonusDirectHit * owner.GetAttribute(CharacterAttributeName.ElementAttack).CurrentValue);
                    myDamagableOnTouch.SetDamage(bonus, bonus, 0);
                }
            }
        }
    }


    
    float timerMultiplier = 1;
}
