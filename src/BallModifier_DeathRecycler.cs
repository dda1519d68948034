/*
 * Turns enemies that the ball keeps hitting into timed barrels, then back into enemies. HitTarget
 * adds hit stacks to each target in applyStack; the stacks also set the exorcised effect's level.
 * When a non-boss's stacks reach a tier-based threshold, turnZombieIntoBarrel plays a short faint,
 * swaps the enemy for a barrel prop and starts one shared barrelTimerCoroutine. That coroutine
 * wears barrels down at level 5 and above, flashes them near expiry and restores the enemy when
 * time runs out. Destroying the barrel early restores the enemy through
 * DamagableLogic_OnDamagableObjectDie. Both paths queue the record in zombieBarrelRemovalList,
 * which the coroutine empties after each frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class BallModifier_DeathRecycler : BallModifier
{
    [Header("Level 1-5")]
    public float barrelBaseDamage = 0.3f;
    public float barrelDamagePerLevel = 0.15f;

    [Header("Level 3-5")]
    public float baseKnockdownTime = 2f;
    public float knockdownTimePerLevel = 1;

    [Header("Level 5")]
    public float percentHPDamagePerInterval = 0.02f;
    public float damageInterval = 1f;

    [Header("Level 6")]
    public float L6_BaseDamageMultiplier = 1f;
    public float L6_damageMultiplierPerlevel = 1f;
    public float L6_BaseBarrelSealCount = 2f;
    public float L6_barrelSealCountPerLevel = 0.5f;
    public float L6_baseBarrelBonusDuration = 2f;
    public float L6_barrelBonusDurationPerLevel = 2f;

    [Header("Level 10")]
    public float L10_tauntRadius = 1.5f;
    public float L10_tauntInterval = 10f;

    [Header("Stack stuff")]
    public int baseStacksNeeded = 5;
    public int stacksNeededPerTier = 5;
    public int directShootStacks = 5;
    public int stacksPerTalisman = 5;
    public float barrelHealthMultiplier = 0.2f;
    public float barrelTime = 10;
    public float barrelPrepareExpireTime = 2;
    /// <summary>
    /// Pushed and removed by name on each flash tick in
    /// PrepareBarrelExpirationColorChangeCoroutine, so one shared instance serves every barrel.
    /// </summary>
    private EffectableObjectColorMod barrelPrepareExpireColorMod = new EffectableObjectColorMod("deathRecycler_Barrel", true, Color.black, true, Color.white);
    public float bareelPrepareExpireColorTintInterval = 0.05f;

    [Header("Exorcise")]
    public BattleEffect.BasicParam exorcisedEffectParam;

    public GameObject barrelSeal;
    public GameObject fxBarrelSwap;
    /// <summary>
    /// Targets whose barrel swap is in progress. applyStack ignores them, so one target can't start
    /// a second conversion during the faint animation.
    /// </summary>
    protected List<GameObject> pendingBarrelList = new List<GameObject>();
    protected List<ZombieStack> zombieStackList = new List<ZombieStack>();
    protected List<ZombieBarrel> zombieBarrelList = new List<ZombieBarrel>();
    protected List<ZombieBarrel> zombieBarrelRemovalList = new List<ZombieBarrel>();
    /// <summary>
    /// Guards against starting a second barrelTimerCoroutine. It is reset only when that
    /// coroutine's loop finds no barrels left.
    /// </summary>
    protected bool coroutineRunning;

    /// <summary>
    /// With the defaults, levels below 6 give 10 seconds; level 8 gives 10 + 2 + 2 * 2 = 16.
    /// </summary>
    public float calculatedBarrelTime
    {
        get
        {
            return this.Level >= 6 ? (this.barrelTime + L6_baseBarrelBonusDuration + L6_barrelBonusDurationPerLevel * (this.Level - 6)) : this.barrelTime;
        }
    }

    /// <summary>
    /// Scales with the owner's ElementAttack. At level 3 the factor is 0.3 + 2 * 0.15 = 0.6; at
    /// level 6 and above it is further multiplied by calculatedL6DamageMultiplier.
    /// </summary>
    protected float CalculatedBarrelDamage
    {
        get
        {
            return (this.barrelBaseDamage + (this.Level - 1) * this.barrelDamagePerLevel) * this.owner.GetAttribute(CharacterAttributeName.ElementAttack).CurrentValue * calculatedL6DamageMultiplier;
        }
    }

    /// <summary>
    /// Zero below level 3, which turns knockdown off in turnZombieIntoBarrel. At level 4 it is 2 +
    /// 1 * 1 = 3 seconds.
    /// </summary>
    protected float CalculatedKnockdownTime
    {
        get
        {
            return this.Level >= 3 ? (this.baseKnockdownTime + (this.Level - 3) * this.knockdownTimePerLevel) : 0;
        }
    }

    /// <summary>
    /// With the defaults, level 6 gives 1 + 1 = 2 and level 7 gives 3.
    /// </summary>
    protected float calculatedL6DamageMultiplier
    {
        get
        {
            return this.Level >= 6 ? 1f + L6_BaseDamageMultiplier + L6_damageMultiplierPerlevel * (this.Level - 6) : 1f;
        }
    }

    /// <summary>
    /// Floored, so the defaults give 2 at level 6, still 2 at level 7 (2.5), and 3 at level 8.
    /// </summary>
    protected int calculatedL6BarrelSealCount
    {
        get
        {
            return this.Level >= 6 ? Mathf.FloorToInt(L6_BaseBarrelSealCount + L6_barrelSealCountPerLevel * (this.Level - 6)) : 0;
        }
    }

    /// <summary>
    /// Detaches every barrel record's damage listener, so damage to a live barrel no longer calls
    /// applyStack through this modifier.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();
        for (int i = 0; i < zombieBarrelList.Count; i++)
        {
            zombieBarrelList[i].removeListener();
        }
    }

    public override void HitTarget(GameObject target)
    {
        base.HitTarget(target);
        applyStack(target);
    }

    /// <summary>
    /// zb is passed only from a barrel's damage listener; then target is whatever damaged that
    /// barrel. Targets outside hitLayer or already converting are ignored.
    /// </summary>
    public void applyStack(GameObject target, BallModifier_DeathRecycler.ZombieBarrel zb = null)
    {
        if (CustomMethods.HasLayer(target, hitLayer.value))
        {
            if (!pendingBarrelList.Contains(target))
            {

                if (zb != null)
                {
                    // Uses up one of the barrel's level 6 seal charges before the IEffectable
                    // check, so a charge is spent even when the target can't take effects.
                    zb.applySealOnDamagedCount -= 1;
                }

                if (!ExecuteEvents.CanHandleEvent<IEffectable>(target))
                {
                    return;
                }

                // Each target has at most one stack record: an existing record gains stacks,
                // otherwise a new one is added. A direct shot adds directShootStacks, and any
                // other hit adds 1.
                var zombieStackIndex = zombieStackList.FindIndex(zs => zs.zombieInstance == target);
                var currentStack = 0;
                if (zombieStackIndex >= 0)
                {
                    if (pinballGameLogic.IsDirectShoot)
                    {
                        zombieStackList[zombieStackIndex].currentStacks += directShootStacks;
                    }
                    else
                    {
                        zombieStackList[zombieStackIndex].currentStacks += 1;
                    }
                    currentStack = zombieStackList[zombieStackIndex].currentStacks;
                }
                else
                {
                    if (pinballGameLogic.IsDirectShoot)
                    {
                        zombieStackList.Add(new ZombieStack(target, directShootStacks));
                        currentStack = directShootStacks;
                    }
                    else
                    {
                        zombieStackList.Add(new ZombieStack(target, 1));
                        currentStack = 1;
                    }
                }

                var effectComponent = target.GetComponent<IEffectable>();
                var effect = effectComponent.GetEffect(BattleEffectName.exorcised);
                if (effect != null)
                {
                    // Integer division gives the talisman count. With 5 stacks per talisman, 12
                    // stacks make 2 talismans; an effect at stack level 1 then gets AddStack(1).
                    if (Mathf.FloorToInt(currentStack / stacksPerTalisman) >= effect.StackLevel)
                    {
                        effect.AddStack(Mathf.FloorToInt(currentStack / stacksPerTalisman) - effect.StackLevel);
                    }
                    else
                    {
                        // The effect already has more levels than the stacks account for. The
                        // record is raised to match, e.g. 12 stacks against level 3 adds (3 - 2) *
                        // 5 = 5, making 17. currentStack keeps 12 for the threshold check below.
                        if (zombieStackIndex >= 0)
                        {
                            zombieStackList[zombieStackIndex].currentStacks += (effect.StackLevel - (Mathf.FloorToInt(currentStack / stacksPerTalisman))) * stacksPerTalisman;
                        }
                    }
                }
                else
                {
                    // No effect yet. One is taken from the pool and added only once the stacks
                    // reach one full talisman.
                    if (Mathf.FloorToInt(currentStack / stacksPerTalisman) > 0)
                    {
                        BattleEffect battleEffect = BattleEffectPool.Instance.Get(BattleEffectName.exorcised, exorcisedEffectParam, owner);
                        if (battleEffect != null)
                        {
                            ExecuteEvents.Execute<IEffectable>(target, null, (x, y) => x.Add(battleEffect, false));
                        }
                    }
                }

                var zombieLogic = target.GetComponent<ZombieLogic>();
                // Bosses, enemies named "Goblin" and already dead targets are never converted. A
                // record without a ZombieLogic also skips conversion.
                if (zombieLogic != null && !zombieLogic.isBoss && zombieLogic.zombieName != "Goblin" && !target.GetComponent<IHealth>().IsDead)
                {
                    int currentZombieTier = zombieLogic.Tier;
                    // The threshold grows with tier. With the defaults, a tier 2 enemy needs 5 + 2
                    // * 5 = 15 stacks.
                    if (baseStacksNeeded + (currentZombieTier * stacksNeededPerTier) <= currentStack)
                    {
                        // Runs on BattleController.Instance, so its lifetime follows that object
                        // and not this modifier. The target joins pendingBarrelList right after
                        // the start, so repeat hits during the animation are ignored.
                        BattleController.Instance.StartCoroutine(turnZombieIntoBarrel(target));
                        pendingBarrelList.Add(target);
                    }
                }
            }
        }
    }

    IEnumerator<WaitUntil> turnZombieIntoBarrel(GameObject target)
    {
        // Faints the target, marks it invulnerable, disables its EffectableObject and switches its
        // animator to unscaled time before the swap.
        ExecuteEvents.Execute<IFaintable>(target, null, (x, y) => x.EnterFaint(2));
        ExecuteEvents.Execute<CharacterAnim>(target, null, (x, y) => x.OnAnimFaint(FaintAnimWay.ballify));
        ExecuteEvents.Execute<IInvulnerable>(target, null, (x, y) => x.EnterInvulnerable(2));
        ExecuteEvents.Execute<EffectableObject>(target, null, (x, y) => x.SetActive(false));
        ExecuteEvents.Execute<ZombieAnimLogic>(target, null, (x, y) => x.SetAnimatorUpdateMode(AnimatorUpdateMode.UnscaledTime));
        // The countdown uses Time.unscaledDeltaTime, so it runs at the same real-time speed as the
        // animator set to unscaled time above.
        var animTimer = (75f / 105f);
        yield return new WaitUntil(() =>
        {
            if (animTimer > 0f)
            {
                animTimer -= Time.unscaledDeltaTime;
                return false;
            }
            else
            {
                return true;
            }
        });
        Vector3 spawnPosition = target.transform.position;
        // The barrel is placed on the ground plane, whatever the target's height.
        spawnPosition.y = 0;
        GameObject barrelInstance = GameObject.Instantiate(barrelSeal, spawnPosition, Quaternion.identity);
        ExplosivePropLogic epl = barrelInstance.GetComponent<ExplosivePropLogic>();
        epl.SetDamage(CalculatedBarrelDamage);
        epl.SetOwner(this.gameObject);
        epl.effectParam = exorcisedEffectParam;
        // A knockdown time of zero, below level 3, explicitly turns knockdown off on the barrel.
        if (CalculatedKnockdownTime > 0)
        {
            epl.knocksZombieDown = true;
            epl.knockdownDuration = CalculatedKnockdownTime;
        }
        else
        {
            epl.knocksZombieDown = false;
        }

        var newZombieBarrel = new ZombieBarrel(this, target, barrelInstance);
        // The barrel's HP is a fraction of the enemy's. With multiplier 0.2, an enemy at 600/1000
        // gives a barrel at 120/200.
        newZombieBarrel.setBarrelHealthToZombieHealth(barrelHealthMultiplier);
        zombieBarrelList.Add(newZombieBarrel);

        DamagablePropLogic barrelDamagable = barrelInstance.GetComponent<DamagablePropLogic>();
        barrelDamagable.SetActive(true);
        // When the barrel is destroyed, this handler restores the enemy early.
        barrelDamagable.delegateOnDeath += DamagableLogic_OnDamagableObjectDie;

        BattleController.Instance.gameObjectPool.Spawn(fxBarrelSwap, target.transform.position, fxBarrelSwap.transform.rotation);
        // The enemy is hidden, not destroyed. The barrel record keeps it for restoring later, and
        // it leaves pendingBarrelList once the swap is done.
        target.SetActive(false);
        pendingBarrelList.Remove(target);

        // Only the first barrel starts the timer coroutine; later barrels join the list it already
        // walks.
        if (!coroutineRunning)
        {
            coroutineRunning = true;
            BattleController.Instance.StartCoroutine(barrelTimerCoroutine());
        }
    }

    IEnumerator barrelTimerCoroutine()
    {
        while (this.zombieBarrelList != null && this.zombieBarrelList.Count > 0)
        {
            for (int i = 0; i < this.zombieBarrelList.Count; i++)
            {
                // From level 5, each living barrel takes percentHPDamagePerInterval of its max HP
                // once per damageInterval. With the defaults, a 200 HP barrel takes 4 damage each
                // second.
                if (this.Level >= 5 && Time.time - this.zombieBarrelList[i].lastDamageTime > this.damageInterval && !this.zombieBarrelList[i].isBarrelDead)
                {
                    this.zombieBarrelList[i].dealDamageToBarrel(this.percentHPDamagePerInterval, this.owner);
                }
                // With a 10 second barrel time and 2 seconds of warning, flashing starts after 8
                // seconds and the enemy returns after 10. PrepareBarrelExpiration is called every
                // frame after that but acts only once.
                if (Time.time - this.zombieBarrelList[i].creationTime > this.calculatedBarrelTime - this.barrelPrepareExpireTime)
                {
                    this.PrepareBarrelExpiration(this.zombieBarrelList[i]);
                }
                if (Time.time - this.zombieBarrelList[i].creationTime > this.calculatedBarrelTime)
                {
                    this.returnBarrelToNormal(this.zombieBarrelList[i]);
                }
            }
            // Removals wait until after the yield, so the list is never changed while the loop
            // above walks it. The stack record is dropped too, so a restored enemy starts again
            // from zero stacks.
            yield return null;

            for (int i = 0; i < zombieBarrelRemovalList.Count; i++)
            {
                ZombieStack zs = zombieStackList.Find(_zs => _zs.zombieInstance == zombieBarrelRemovalList[i].zombieInstance);
                if (zs != null)
                {
                    zombieStackList.Remove(zs);
                }
                zombieBarrelList.Remove(zombieBarrelRemovalList[i]);
            }
            zombieBarrelRemovalList.Clear();
        }
        this.coroutineRunning = false;
    }

    /// <summary>
    /// The enemy comes back with the barrel's remaining HP as its current HP. Damage dealt to the
    /// barrel therefore carries over to the enemy.
    /// </summary>
    void returnBarrelToNormal(ZombieBarrel zb)
    {
        Vector3 fxPosition = zb.zombieInstance.transform.position;
        fxPosition.y += 1;
        fxPosition.z += 0.5f;
        BattleController.Instance.gameObjectPool.Spawn(fxBarrelSwap, fxPosition, fxBarrelSwap.transform.rotation);
        zb.zombieInstance.GetComponent<IHealth>().CurrentHP = zb.BarrelHealth;
        if (zb.barrelInstance != null) //防止桶已被销毁
        {
            BattleController.Instance.gameObjectPool.AddObjectToPool(zb.barrelInstance);
        }
        zb.zombieInstance.SetActive(true);
        // The restored enemy is put back on the ground plane.
        zb.zombieInstance.transform.position = new Vector3(zb.zombieInstance.transform.position.x, 0, zb.zombieInstance.transform.position.z);
        ExecuteEvents.Execute<IActive>(zb.zombieInstance, null, (x, y) => x.SetActive(true));
        // The check keeps the record from being queued twice when this method and the barrel-death
        // handler both run for it before the next removal pass.
        if (!zombieBarrelRemovalList.Contains(zb))
        {
            zombieBarrelRemovalList.Add(zb);
        }

        // An enemy whose HP is now zero or below is told to disappear. Any exception from that
        // step is swallowed and only logged.
        try
        {
            var currentDamage = zb.zombieInstance.GetComponent<IHealth>();
            if (currentDamage != null)
            {
                if (currentDamage.IsDead)
                {
                    ExecuteEvents.Execute<IDeath>(zb.zombieInstance, null, (x, y) => x.OnDisappear());
                }
            }
        }
        catch
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM))
            {
                Debug.LogFormat("Failed to set a dead zombie to disappear in death recycler.");
            }
        }
    }

    public void PrepareBarrelExpiration(ZombieBarrel zBarrel)
    {
        if (zBarrel != null)
        {
            // The flag makes the bounce trigger and flashing coroutine start once per barrel,
            // though the timer calls this every frame after the warning time.
            if (!zBarrel.isPreparingExpiration)
            {
                zBarrel.isPreparingExpiration = true;
                if (zBarrel.barrelInstance != null)
                {
                    zBarrel.barrelInstance.GetComponentInChildren<Animator>().SetTrigger("trigBounceLoop");
                    BattleController.Instance.StartCoroutine(PrepareBarrelExpirationColorChangeCoroutine(zBarrel.barrelInstance));
                }
            }
        }
    }

    IEnumerator<object> PrepareBarrelExpirationColorChangeCoroutine(GameObject barrel)
    {
        var changeColorMod = barrel.GetComponent<IChangeColorMod>();
        var waitForNextTick = new WaitForSeconds(bareelPrepareExpireColorTintInterval);

        // Alternates the tint on and off every bareelPrepareExpireColorTintInterval seconds. It
        // stops once the barrel is destroyed or inactive, or it has no IChangeColorMod.
        while (barrel != null && barrel.activeSelf && changeColorMod != null)
        {
            changeColorMod.PushColorChange(barrelPrepareExpireColorMod);
            yield return waitForNextTick;
            changeColorMod.RemoveColorChange(barrelPrepareExpireColorMod.name);
            yield return waitForNextTick;
        }

        yield break;
    }

    /// <summary>
    /// Only objects on the destructable layer whose barrel is tracked here are handled; others are
    /// ignored.
    /// </summary>
    private void DamagableLogic_OnDamagableObjectDie(DamagableLogic sender)
    {
        if (CustomMethods.HasLayer(sender.gameObject, GlobalSettings.destructable))
        {
            ZombieBarrel zb = zombieBarrelList.Find(_zb => _zb.barrelInstance == sender.gameObject);
            if (zb != null)
            {
                zb.zombieInstance.SetActive(true);
                ExecuteEvents.Execute<IActive>(zb.zombieInstance, null, (x, y) => x.SetActive(true));
                // Damages the revived enemy by its HP minus the barrel's remaining HP. If the
                // barrel is at 0 HP and the enemy at 600, the enemy takes 600.
                ExecuteEvents.Execute<IOnAppyDamage>(zb.zombieInstance, null, (x, y) => x.OnApplyDamage(new CalculatedDamageData(zb.barrelZombieHealthDifference, Relation.none, false, this.gameObject), true));

                // The swap effect is raised 1 unit and moved 0.5 forward on z from the enemy's
                // position, as in returnBarrelToNormal.
                Vector3 fxPosition = zb.zombieInstance.transform.position;
                fxPosition.y += 1;
                fxPosition.z += 0.5f;
                BattleController.Instance.gameObjectPool.Spawn(fxBarrelSwap, fxPosition, fxBarrelSwap.transform.rotation);

                if (!zombieBarrelRemovalList.Contains(zb))
                {
                    zombieBarrelRemovalList.Add(zb);
                }

                try
                {
                    var currentDamage = zb.zombieInstance.GetComponent<IHealth>();
                    if (currentDamage != null)
                    {
                        if (currentDamage.IsDead)
                        {
                            ExecuteEvents.Execute<IDeath>(zb.zombieInstance, null, (x, y) => x.OnDisappear());
                        }
                    }
                }
                catch
                {
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM))
                    {
                        Debug.LogFormat("Failed to set a dead zombie to disappear in death recycler.");
                    }

                }
            }
        }
    }

    /// <summary>
    /// Stack count per target. A target loses its entry when its barrel record is removed.
    /// </summary>
    public class ZombieStack
    {
        public GameObject zombieInstance;
        public int currentStacks;

        public ZombieStack(GameObject _zombieInstance, int startingStacks)
        {
            this.zombieInstance = _zombieInstance;
            currentStacks = startingStacks;
        }
    }

    /// <summary>
    /// Links a hidden enemy to its barrel prop. Holds both health components, the timing for expiry
    /// and level 5 damage, and the level 6 seal charges.
    /// </summary>
    public class ZombieBarrel
    {
        public GameObject zombieInstance;
        public GameObject barrelInstance;
        private IHealth zombieHealth;
        private IHealth barrelHealth;

        public float creationTime;
        public float lastDamageTime;
        public bool isPreparingExpiration;

        /// <summary>
        /// Set only at level 6 and above. Each call to applyStack made through this barrel spends
        /// one charge, and the listener stops once the count reaches zero.
        /// </summary>
        public bool applySealOnDamaged;
        public int applySealOnDamagedCount;

        public DamagableLogic myDamagableLogic;
        private StimulatorLogic myStimulatorLogic;
        BallModifier_DeathRecycler m_DeathRecycler;

        public ZombieBarrel(BallModifier_DeathRecycler deathRecyclerInstance, GameObject _zombieInstance, GameObject _barrelInstance)
        {
            m_DeathRecycler = deathRecyclerInstance;
            this.zombieInstance = _zombieInstance;
            this.barrelInstance = _barrelInstance;

            this.zombieHealth = _zombieInstance.GetComponent<IHealth>();
            this.barrelHealth = _barrelInstance.GetComponent<IHealth>();

            // From level 6, damage to the barrel applies stacks to whoever dealt it, limited by
            // calculatedL6BarrelSealCount.
            if (deathRecyclerInstance.Level >= 6)
            {
                applySealOnDamaged = true;
                applySealOnDamagedCount = deathRecyclerInstance.calculatedL6BarrelSealCount;
                myDamagableLogic = barrelInstance.GetComponent<DamagableLogic>();
                if (myDamagableLogic != null)
                {
                    myDamagableLogic.delegateOnDamaged += OnDLDamaged;
                }
            }

            // From level 10, the barrel's StimulatorLogic is set to the taunt radius and interval,
            // then activated.
            if (deathRecyclerInstance.Level >= 10)
            {
                myStimulatorLogic = barrelInstance.GetComponent<StimulatorLogic>();
                myStimulatorLogic.broadcastStimulateRadius = deathRecyclerInstance.L10_tauntRadius;
                myStimulatorLogic.broadcastStimulateInterval = deathRecyclerInstance.L10_tauntInterval;

                myStimulatorLogic.Activate();
            }

            // Both timestamps start now, so the first level 5 tick comes one damageInterval after
            // the barrel appears.
            creationTime = Time.time;
            lastDamageTime = Time.time;
        }

        /// <summary>
        /// A missing health component counts as dead.
        /// </summary>
        public bool isZombieDead
        {
            get { return this.zombieHealth == null || this.zombieHealth.IsDead; }
        }

        public bool isBarrelDead
        {
            get { return (this.barrelHealth == null) || this.barrelHealth.IsDead; }
        }

        /// <summary>
        /// Used as the damage dealt to the revived enemy when its barrel is destroyed.
        /// </summary>
        public int barrelZombieHealthDifference
        {
            get { return this.zombieHealth.CurrentHP - this.barrelHealth.CurrentHP; }
        }

        public int BarrelHealth
        {
            get { return this.barrelHealth.CurrentHP; }
        }

        public void setBarrelHealthToZombieHealth(float multiplier)
        {
            // Both values are truncated to int, so a tiny enemy can give a barrel with 0 HP.
            this.barrelHealth.MaxHP = (int)(this.zombieHealth.MaxHP * multiplier);
            this.barrelHealth.CurrentHP = (int)(this.zombieHealth.CurrentHP * multiplier);
        }

        public void dealDamageToBarrel(float percent, Character owner)
        {
            // The amount is based on the barrel's max HP, not its current HP, and is truncated.
            // The source is the owner's game object.
            CalculatedDamageData damageData = new CalculatedDamageData((int)(percent * this.barrelHealth.MaxHP), Relation.none, false, owner.MyGameObject);
            ExecuteEvents.Execute<IOnAppyDamage>(this.barrelInstance, null, (x, y) => x.OnApplyDamage(damageData, true));
            this.lastDamageTime = Time.time;
        }

        private void OnDLDamaged(DamagableLogic dl, CalculatedDamageData data)
        {
            // Needs a known damage source and at least one charge left; otherwise the hit adds no
            // stacks.
            if (this.applySealOnDamaged
                && m_DeathRecycler != null
                && data.source != null
                && applySealOnDamagedCount > 0)
            {
                m_DeathRecycler.applyStack(data.source, this);
            }
        }

        public void removeListener()
        {
            if (myDamagableLogic != null)
            {
                myDamagableLogic.delegateOnDamaged -= OnDLDamaged;
            }
        }
    }
}
