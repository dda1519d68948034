/*
 * Drives the ice mage's area spell: Update starts a cast whenever the mage is not interrupted,
 * casting, cooling down or attacking, and ends it on interruption. The cast coroutine turns to the
 * target, plays the animation and fixes the spell centre, and ExecuteSkill affects the effectable
 * colliders around that centre. Tier 1 also purges non-zombie effects, and tier 2 keeps a protect
 * mask on the mage and shields nearby zombies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class ZombieIceMageSpellCaster : BasicCharacterSpellCaster
{
    public GameObject fx_spell_aura;
    public GameObject protectMask;
    public int mageShieldNum;
    public int perifZombieShieldNum;

    [NonSerialized]
    public CustomAttribute spellIntervalAttribute; // This will be initialized too early.
    GameObject protectMaskGO;
    GameObject perifZombieMaskGO;

    ZombieLogic zombieLogic;
    DamagableZombieLogic damagable;
    NormalBounceLogic normalBounceLogic;

    /// <summary>
    /// Reused overlap buffer of heapSize entries; colliders beyond the first 15 found are ignored
    /// by ExecuteSkill.
    /// </summary>
    Collider[] inRange;
    int heapSize = 15;

    /// <summary>
    /// Written by CastSpellCoroutine and read by ExecuteSkill; until the first cast it holds the
    /// zero vector.
    /// </summary>
    Vector3 skillCenter;

    /// <summary>
    /// Reused for every accelerate effect; its duration and degree are refreshed from the spell
    /// settings before each add.
    /// </summary>
    BattleEffect.BasicParam effectParam;

    IAttackable attackable;
    IMovable movable;
    IEvolvable evolvable;

    protected AudioSource m_Audio;
    public AudioClip sfx_castShield;

    public override float SpellInterval
    {
        get
        {
            return spellIntervalAttribute.CurrentValue;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        normalBounceLogic = GetComponent<NormalBounceLogic>();
        damagable = GetComponent<DamagableZombieLogic>();
        zombieLogic = GetComponent<ZombieLogic>();
        inRange = new Collider[heapSize];

        evolvable = GetComponent<IEvolvable>();

        m_Audio = GetComponent<AudioSource>();

        attackable = GetComponent<IAttackable>();
        movable = GetComponent<IMovable>();

        spellIntervalAttribute = new CustomAttribute(castSpellInterval);

        // Pre-pools 30 accelerate effects, only when the battle scene is current.
        if(GlobalGameController.currentScene.Equals("BattleScene"))
        {
            Singleton<BattleEffectPool>.Instance.AddPooledList(BattleEffectName.accelerate, 30);
        }
    }

    void Update()
    {
        // An interrupted mage ends any cast in progress and does not start a new one that frame.
        if (IsInterrupted)
        {
            if (isCastingSpell)
            {
                FinishCastSpell();
            }
        }
        else
        {
            if (CanCastSpell(0))
            {
                StartCastSpell(0);
            }
        }
    }

    // Setup.
    public override void SetActive(bool active)
    {
        base.SetActive(active);

        if(active)
        {
            // A tighter stop distance is used only in adventure and weekly modes.
            if(SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.adventure || SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.weekly)
            {
                GetComponent<BasicCharacterMove>().reachDestinationDistance = 0.2f;
            }

            // Tier 2 mages get a child mask with 3 shield stacks on activation, and later casts
            // add to it.
            if (evolvable.Tier >= 2)
            {
                protectMaskGO = Instantiate(protectMask, transform.position, Quaternion.identity);
                protectMaskGO.transform.SetParent(transform, false);
                protectMaskGO.transform.localScale = Vector3.one;
                protectMaskGO.transform.localPosition = Vector3.zero;

                IShield shield = protectMaskGO.GetComponent<IShield>();
                shield.AddStack(3);

                // Multiple zombies has a shield mask and participant.
                protectMaskGO.GetComponent<IceMageProtectMaskLogic>().destroyOnDeath = false;
            }
        }
    }

    public override bool CanCastSpell(int spellID)
    {
        // spellID is ignored; a cast needs no cast in progress, no cooldown and no ongoing attack.
        return isCastingSpell == false && InCoolDown == false && attackable.IsAttacking == false;
    }

    public override void StartCastSpell(int spellID = 0)
    {
        if (isCastingSpell == false)
        {
            StartCoroutine(CastSpellCoroutine());
        }
    }

    IEnumerator CastSpellCoroutine()
    {
        // Init
        lastCastSpellTIme = Time.time;
        // Setting the flag first makes CanCastSpell false, so Update cannot start another cast
        // during the rotation.
        isCastingSpell = true;

        // Rotate to target. (Should be IAttack.Target, not attack.Targets[0]. Cause spell target could be updated in ~.CanCastSpell(), even after .StartCastSpell() call.)
        if(attackable.AttackTarget != null)
        {
            // The position is captured once; the mage turns toward where the target stood and
            // waits until RotateTo reports completion.
            Vector3 targetPosition = attackable.AttackTarget.transform.position;
            yield return new WaitUntil(() => (movable.RotateTo(targetPosition, 2f)));
        }

        // The 4-second cap below counts from lastCastSpellTIme, so time spent rotating shortens
        // the wait.
        ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimSpell(0f, 1f, true));

        // Skill center is determined on start spell. No matter where did the mage go, ice circle will stay where it started.
        skillCenter = transform.position;

        // Wait till casting ended or cast time exceed 4 seconds.
        yield return new WaitUntil(() => (isCastingSpell == false || Time.time - lastCastSpellTIme > 4f));

        // De-init
        isCastingSpell = false;
    }

    // Animation callback
    public void animationCastShieldBegin()
    {
        AudioManager.PlayAudio(m_Audio, sfx_castShield, false);
    }

    public override void ExecuteSkill()
    {
        // The visual spawns at the mage's current position, which may differ from skillCenter.
        if (fx_spell_aura != null)
        {
            SingleInstance<BattleController>.Instance.gameObjectPool
                .Spawn(fx_spell_aura, transform.position, fx_spell_aura.transform.rotation, null);
        }

        int colliderCnt = Physics.OverlapSphereNonAlloc(skillCenter, spellRadius, inRange, effectableLayer);
        for (int i = 0; i < colliderCnt; i++)
        {
            Collider col = inRange[i];

            EffectableObject effectableObj = col.GetComponent<EffectableObject>();

            // Objects marked to ignore zombie effects skip every step for that collider.
            if (effectableObj != null && effectableObj.IgnoreToZombieEffect == true)
            {
                continue;
            }

            // From tier 1, effects sent by a non-zombie that can be purged are removed before the
            // buff is applied.
            if (evolvable.Tier >= 1)
            {
                // Un-buff ally.
                ExecuteEvents.Execute<IEffectable>(col.gameObject, null, (x, y) => x.KillAll(e => e.Sender != null && e.Sender.IsZombie == false && e.canBePurged));
            }

            if (effectableObj != null)
            {
                // The effect comes from the pool; if none is returned, the buff is skipped for
                // that collider.
                BattleEffect accelerateEffect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.accelerate, characterRef.GetClassInstance());

                if(accelerateEffect != null)
                {
                    accelerateEffect.Sender = zombieLogic.ZombieInstance;
                    effectParam.duration = spellDuration;
                    effectParam.initDegree = spellInitDegreeMultiplier;
                    accelerateEffect.param = effectParam;

                    effectableObj.Add(accelerateEffect, false);
                }
            }

            // For the mage's own collider, a mask that was disabled directly is reactivated before
            // it gains one stack.
            if (evolvable.Tier >= 2)
            {
                if(col.gameObject == gameObject)
                {
                    if (protectMaskGO.activeInHierarchy == false)   // Handle direct disabled mask cause invalid ice-shield-stack adding. 
                    {
                        protectMaskGO.SetActive(true);
                    }

                    ExecuteEvents.Execute<IShield>(protectMaskGO, null, (x, y) => x.AddStack(1));

                }
            }

            // Multple Zombies have icemage datas that can create shield mask when cast special skill in the subsequent stage.
            if (evolvable != null 
                && evolvable.Tier >= 2
                && ExecuteEvents.CanHandleEvent<IHealth>(col.gameObject) == true
                && col.GetComponent<ZombieLogic>() != null
                && col.GetComponent<SuicideBomberMove>() == null
                && col.gameObject.GetComponent<IHealth>().IsDead == false 
                && col.gameObject.GetComponentInChildren<IceMageProtectMaskLogic>() == null)
            {
                // Only living zombies with health, excluding suicide bombers and any that already
                // carry a protect mask in their children, get a pooled mask with
                // perifZombieShieldNum stacks.
                perifZombieMaskGO = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(protectMask, col.transform.position, Quaternion.identity);
                perifZombieMaskGO.transform.SetParent(col.transform, false);
                perifZombieMaskGO.transform.localScale = Vector3.one;
                perifZombieMaskGO.transform.localPosition = Vector3.zero;

                IShield perifShield = perifZombieMaskGO.GetComponent<IShield>();
                perifShield.AddStack(perifZombieShieldNum);
            }
        }
    }

    public override void FinishCastSpell()
    {
        // Only a cast in progress is finished; the mage is then made hittable by the ball and
        // returns to its normal walk animation.
        if (isCastingSpell)
        {
            base.FinishCastSpell();

            normalBounceLogic.canHitByBall = true;
            ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimWalk(WalkAnimWay.normal));
        }
    }

    void OnDisable()
    {
        // Restores ball hits and drops interval modifiers, so a re-enabled mage starts from the
        // base interval.
        normalBounceLogic.canHitByBall = true;

        spellIntervalAttribute.ClearModifier();
    }
}
