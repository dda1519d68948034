/*
 * Runs a pedestrian's hit points while it is attacked: incoming damage passes a chain of early
 * exits (invulnerable, dead, locked health floor, enemy-layer source, stage state), then a shield
 * stack, feedback and hit-point loss. Death and rage changes go out through ExecuteEvents to every
 * matching component on the same GameObject, this one included, so OnDeath and Enrage here also
 * run when this class raises them. A pooled floating HP bar is taken from the battle pool in
 * SetActive and handed back on deactivation or disable. After death, OnDeathCoroutine waits and
 * then raises OnDisappear, which either returns the object to the zombie pool or destroys it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Handles Container's behaviour when being attacked by combat objects.
/// </summary>
[RequireComponent(typeof(InfoQueue))]
public class DamagablePedestriansLogic : DamagableLogic, IAttributeContainerReference<Character>, IInvulnerable, IEnragable, IShieldOwner
{
    #region Properties

    /// <summary>
    /// Set only through SetClassInstance; Revive reads the Health attribute from it.
    /// </summary>
    protected Zombie character;

    protected InfoQueue infoQueue;

    protected UIZombieHpBar ui_zombie_hpBar;

    protected ElementOwner elementOwner;

    public bool useObjectPool = false;

    public IShield Shield { get; set; }

    #endregion

    [Header("Hit Recovery")]
    public bool doHitRecover = true;
    public float hitRecoverTimeMultiplier = 1f;

    [Header("Enrage")]
    public float[] enrageThreshold;
    protected int currentRageLevel;
    public GameObject fx_rage_prefab;

    protected IFaintable faintable;

    #region Sfx

    [Header("SFX")]
    public AudioClip[] sfx_damaged;
    [Range(0f,1f)]
    public float sfx_damaged_rate = 0.3f;
    /// <summary>
    /// Compared with the damage of a single hit, after clamping; the damaged sound can only play on
    /// hits strictly above it.
    /// </summary>
    public float sfx_damaged_threshold = 15f;

    /// <summary>
    /// Time of the last ShowHpBar call; Update hides the bar once showHPBarDuration has passed
    /// since then.
    /// </summary>
    protected float lastShowHpBarTime = 0f;
    [Header("Others")]
    public float showHPBarDuration = 1f;

    #endregion

    protected bool isDeathDelayed = false;

    protected override void OnEnable()
    {
        base.OnEnable();
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        // The bar goes back to the pool only while it is active in the hierarchy; otherwise the
        // reference is kept.
        if (ui_zombie_hpBar != null && ui_zombie_hpBar.gameObject != null && ui_zombie_hpBar.gameObject.activeInHierarchy)
        {
            SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(ui_zombie_hpBar.gameObject);
            ui_zombie_hpBar = null;
        }

        // Clears per-life state so that the next enable starts with no invulnerability, no delayed
        // death and no shield.
        isInvulnerable = false;
        isDeathDelayed = false;
        Shield = null;
    }

    public override void Awake()
    {
        base.Awake();

        doCountCombo = true;

        infoQueue = this.GetComponentInChildren<InfoQueue>();
        elementOwner = this.GetComponent<ElementOwner>();
        faintable = GetComponent<IFaintable>();

        // When no head transform is assigned, it falls back to the head top of a
        // GenericCharacterBody on the same object, if one is present.
        if (headTransform == null)
        {
            var gCharBody = GetComponent<GenericCharacterBody>();
            if (gCharBody != null)
            {
                headTransform = gCharBody.headTop;
            }
        }
    }

    protected virtual void Update()
    {
        if (!isActivated)
            return;

        if (isDead)
            return;

        //rendering ui position
        if (showHPBar)
        {
            if (hpBarFollowObject && ui_zombie_hpBar != null)
            {
                // Eases the bar toward its target instead of snapping to it: at 60 fps the factor
                // is about 0.083, so each frame covers roughly 8% of the remaining distance.
                ui_zombie_hpBar.transform.position = Vector3.Lerp(ui_zombie_hpBar.transform.position, HpBarPosition, 5f * Time.deltaTime);
            }

            // A showHPBarDuration of zero or less turns off auto-hide, and the bar then stays up
            // until it is hidden elsewhere.
            if (showHPBarDuration > 0 && (Time.time - lastShowHpBarTime) > showHPBarDuration && ui_zombie_hpBar != null && ui_zombie_hpBar.gameObject.activeSelf)
            {
                HideHpBar();
            }
        }
        
    }

    private float checkPositionWithinBorder_timer = 1f;

    protected virtual void FixedUpdate()
    {
        if (!isActivated)
            return;
        if (checkPositionWithinBorder_timer > 0)
        {
            checkPositionWithinBorder_timer -= Time.deltaTime;
        }
        else
        {
            checkPositionWithinBorder_timer = 1f;
        }
    }

    public void SetClassInstance(Character data)
    {
        character = (Zombie)data;
        character.MyGameObject = gameObject;
    }

    public virtual Character GetClassInstance()
    {
        return character;
    }

    /// <summary>
    /// Runs the base hit handling, then places the damaged particle at the contact point when one
    /// is spawned.
    /// </summary>
    public override void OnBallHit(Collider ball, Vector3 position)
    {
        base.OnBallHit(ball, position);

        GameObject newObj = SpawnParticle(fx_damaged_param);

        if (newObj != null)
        {
            newObj.transform.position = position;
        }
    }

    public override void ShowHpBar()
    {
        lastShowHpBarTime = Time.time;
        if (ui_zombie_hpBar != null && ui_zombie_hpBar.gameObject != null && ui_zombie_hpBar.bar_hp != null)
            ui_zombie_hpBar.bar_hp.gameObject.SetActive(true);
    }

    protected override void SpawnHpBar()
    {
        if (ui_zombie_hpBar == null && hpBarPrefab != null)
        {
            // The bar is parented to the world UI panel rather than to this object, so it has to
            // be moved in Update and returned to the pool by hand.
            GameObject newObj = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(hpBarPrefab, HpBarPosition, hpBarPrefab.transform.rotation, SingleInstance<WorldUILogic>.Instance.UIPanel);
            if (newObj != null)
            {
                ui_zombie_hpBar = newObj.GetComponent<UIZombieHpBar>();
            }
        }
        if (ui_zombie_hpBar != null)
        {
            // The bar is re-initialised against this object on every call, including when an
            // existing bar is reused.
            ui_zombie_hpBar.bar_hp.Init(this);
        }
    }

    public override void HideHpBar()
    {
        if (ui_zombie_hpBar != null && ui_zombie_hpBar.gameObject!=null && ui_zombie_hpBar.bar_hp != null)
            ui_zombie_hpBar.bar_hp.gameObject.SetActive(false);
    }

    /// <summary>
    /// Wired up in SetActive, so the bar hides itself when it empties.
    /// </summary>
    private void UIBar_OnUIBarReachedZero(UIBar uiBar)
    {
        if (uiBar != null)
        {
            uiBar.gameObject.SetActive(false);
        }
    }

    public override void SetActive(bool active)
    {
        if (active)
        {
            isActivated = true;

            if (isDead)
            {
                // A pedestrian reactivated after dying comes back at full health.
                Revive(1f);
            }

            // Sends rage level 0 to every IEnragable on the object, which resets currentRageLevel
            // here for the new activation.
            ExecuteEvents.Execute<IEnragable>(gameObject, null, (x, y) => x.Enrage(0));

            isDeathDelayed = false;

            //spawn HP bar and set to zombie
            if (showHPBar)
            {
                SpawnHpBar();
                if (ui_zombie_hpBar != null && ui_zombie_hpBar.bar_hp != null)
                    ui_zombie_hpBar.bar_hp.OnUIBarReachedZero = UIBar_OnUIBarReachedZero;

                if (showHpBarOnActive)
                {
                    ShowHpBar();
                }
                else
                {
                    HideHpBar();
                }
            }
        }
        else
        {
            isActivated = false;

            //kill HP bar and set to zombie
            if (showHPBar && ui_zombie_hpBar != null)
            {
                SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(ui_zombie_hpBar.gameObject);
                ui_zombie_hpBar = null;
            }
        }
    }

    public override void OnApplyDamage(CalculatedDamageData damageData, bool showDamageFx = true)
    {
        if (isInvulnerable)
        {
            return;
        }

        if (isDead)
        {
            return;
        }

        // Keeps hit points from falling below the locked floor. With maxHitPoint 1000 and
        // lockHealthThreshold 0.2 the floor is 200: at 300 HP a 150-damage hit is cut to 100,
        // leaving 200, and any later hit returns here without effect.
        if (lockHealthThreshold > 0)
        {
            if (hitPoint - damageData.damage <= maxHitPoint * lockHealthThreshold)
            {
                if (hitPoint > maxHitPoint * lockHealthThreshold)
                {
                    damageData.damage = (int) (hitPoint - (lockHealthThreshold * maxHitPoint));
                }
                else
                {
                    return;
                }
            }
        }

        // Only damage from a source on the enemy layer counts; damage with no source skips this
        // check.
        if (damageData.source != null)
        {
            if (!(damageData.source).HasLayer(GlobalSettings.enemyLayer))
                return;
        }

        if (SingleInstance<BattleController>.Instance.CurrentBattleState != BattleController.State.inStage)
            return;

        int value = damageData.damage;

        if (value < 0)
            value = 0;

        // The HP bar is shown before the shield check, so hits taken by the shield still show it.
        if (isDamagable)
        {
            if (showHPBar && isActivated)
                ShowHpBar();

            // A shield with stacks absorbs the whole hit for one stack, skipping damage numbers,
            // sound and hit-point loss; a NullReferenceException raised by RemoveStack is ignored
            // and the hit still ends here.
            if (Shield != null && Shield.StackLevel > 0)
            {
                try
                {
                    Shield.RemoveStack(1);
                }
                catch (NullReferenceException)
                {
                }
                return;
            }
            
            // With detailed UI each hit queues its value, prefixed by CRIT when critical;
            // otherwise only crits are queued, and elemental hits light the element indicator.
            if (doShowDamage && infoQueue != null)
            {
                if (SingleInstance<BattleUILogic>.Instance.showDetailedBattleUI)
                {
                    float duration = 55f;
                    string crit = (damageData.isCritical ? "CRIT" : string.Empty);
                    infoQueue.Enqueue(new BattleInfo(string.Format("{0} {1}", crit, value), ElementRelation.GetElementRelationColor(damageData.elementEffect), duration));
                }
                else
                {
                    if (damageData.isCritical)
                    {
                        float duration = 55f;
                        infoQueue.Enqueue(new BattleInfo("CRIT!", Color.white, duration));
                    }

                    if (damageData.elementEffect != Relation.none && elementOwner != null)
                    {
                        elementOwner.ShowUIIndicator();
                    }
                }
            }

            if (m_Audio != null && value > sfx_damaged_threshold)
            {
                if (UnityEngine.Random.Range(0f, 1f) < sfx_damaged_rate)
                {
                    AudioManager.PlayAudio(m_Audio, sfx_damaged);
                }
            }
            value = Mathf.Clamp(value, 0, int.MaxValue);

            // Hits of zero damage stop here, after the bar, shield stack and feedback have already
            // been used.
            if (value <= 0)
                return;

            this.hitPoint -= value;

            // Hit points never go below zero.
            if (hitPoint < 0)
            {
                hitPoint = 0;
            }

            if (CheckDeathCondition())
            {
                ExecuteEvents.Execute<IDeath>(gameObject, null, (x, y) => x.OnDeath());
            }
            // Checked after the death dispatch. With thresholds {0.5, 0.25} and 1000 max HP, a hit
            // at level 0 that leaves 499 HP raises Enrage(1); a hit at level 1 that drops HP below
            // 250 raises Enrage(2).
            if (currentRageLevel < enrageThreshold.Length)
            {
                if (hitPoint < (maxHitPoint * enrageThreshold[currentRageLevel]))
                {
                    ExecuteEvents.Execute<IEnragable>(gameObject, null, (x, y) => x.Enrage(currentRageLevel + 1));
                }
            }
        }
    }

    /// <summary>
    /// The body runs only while isDead is false; it stops movement, disables the collider, clears
    /// attribute modifiers, then tells animation, attack and spell components to finish.
    /// </summary>
    public override void OnDeath(int _deadWay = 0, bool random = true)
    {
        if(!isDead)
        {
            base.OnDeath(_deadWay, random);

            GetComponent<Rigidbody>().velocity = Vector3.zero;
            GetComponent<Collider>().enabled = false;

            AudioManager.PlayAudio(m_Audio, audio_OnDeath);

            if (character != null)
            {
                character.ClearAttributeModifier();
            }

            ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimDeath(_deadWay, random));

            ExecuteEvents.Execute<IAttackable>(gameObject, null, (x, y) => x.StopAttack());

            ExecuteEvents.Execute<ISpellCaster>(gameObject, null, (x, y) => x.FinishCastSpell());
        }
    }

    protected override System.Collections.IEnumerator OnDeathCoroutine()
    {
        // WaitForSeconds counts scaled time, so scaling by timeScale keeps the real delay near
        // disappearTime: with disappearTime 2 and timeScale 0.5 it waits 1 scaled second, which is
        // 2 real seconds.
        yield return new WaitForSeconds(disappearTime * Time.timeScale);

        ExecuteEvents.Execute<IDeath>(gameObject, null, (x, y) => x.OnDisappear());
    }

    public override void OnDisappear()
    {
        base.OnDisappear();

        SpawnParticle(fx_disappear_param);

        ExecuteEvents.Execute<IDropItem>(gameObject, null, (x, y) => x.DropItemOnDeath());

        ExecuteEvents.Execute<IEffectable>(gameObject, null, (x, y) => x.KillAll());

        // With disappearOnDeath off, the body stays in the scene after the drop and the effect
        // cleanup.
        if (disappearOnDeath)
        {
            if (useObjectPool)
            {
                Singleton<ZombiePool>.Instance.Add(gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }

    public override void OnHealed(int amount, HealingLevel healingLevel = HealingLevel.Low)
    {
        if (isDead)
            return;

        var shipLogic = SingleInstance<BattleController>.Instance;
        if(shipLogic != null)
        {
            // Healing is refused when its level is at or below the battle's
            // preventHeroHealingLevel; the result is capped at maxHitPoint.
            if (shipLogic.preventHeroHealingLevel >= healingLevel)
                return;
        }

        hitPoint += amount;

        if (hitPoint > maxHitPoint)
            hitPoint = maxHitPoint;
    }

    public override void Revive(float reviveHPMultiplier)
    {
        isDead = false;

        // MaxHP is rebuilt from the character's Health attribute on every revive; character must
        // already be set through SetClassInstance or this throws.
        MaxHP = (int) character.GetAttribute(CharacterAttributeName.Health).CurrentValue;

        // Example: with a Health attribute of 1000 and the multiplier 1 used by SetActive, the
        // pedestrian comes back with 1000 hit points.
        hitPoint = (int)(maxHitPoint * reviveHPMultiplier);

        GetComponent<Collider>().enabled = true;

        // Reapplies the rigidbody constraints through CharacterPhysics after the collider is
        // turned back on.
        ExecuteEvents.Execute<CharacterPhysics>(gameObject, null, (x, y) => x.ConstraintRigidbody());
    }

    protected bool isInvulnerable = false;
    public bool Invulnerable
    {
        get
        {
            return isInvulnerable;
        }
    }

    public virtual void EnterInvulnerable(float time = 100000000f)
    {
        isInvulnerable = true;
    }

    public virtual void ExitInvulnerable()
    {
        isInvulnerable = false;
    }

    public int CurrentRageLevel
    {
        get
        {
            return currentRageLevel;
        }
    }

    /// <summary>
    /// Only level 1 has an effect beyond storing the level. When the object has no attack target,
    /// it spawns the rage effect above the head (2 units times the vertical scale), parented to
    /// this transform, and alerts the required ZombieLogic toward the ship stimulus.
    /// </summary>
    public virtual void Enrage(int rageLevel)
    {
        currentRageLevel = rageLevel;

        if (currentRageLevel == 1)
        {
            if (ExecuteEvents.CanHandleEvent<IAttackable>(gameObject) && GetComponent<IAttackable>().AttackTarget == null)
            {
                if (fx_rage_prefab != null)
                {
                    SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(
                        fx_rage_prefab,
                        transform.position + (Vector3.up * 2 * transform.localScale.y),
                        fx_rage_prefab.transform.rotation,
                        transform);
                }

                GetComponent<ZombieLogic>().Alert(SingleInstance<BattleController>.Instance.ShipStim, false);
            }
        }
    }
}
