/*
 * Runs an enemy prop that throws ooze projectiles at zombies, gains fury over time and takes
 * phased damage. A throw can be started by an enemy entering its trigger, by a level phase picking
 * a fixed target group, or by a timer picking a random living zombie. Every projectile gets the
 * shared oozeList, so the ooze it leaves can be hidden when this component is disabled. With fury
 * enabled, chargeCoroutine fills a bar under the HP bar. Each full bar raises furyValue, which
 * multiplies incoming damage in BeforeDLDamaged. OnDLDamaged stops health at each threshold and
 * starts a timed invulnerable phase.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class VoidCrystalLogic : MonoBehaviour
{
    /// <summary>
    /// Played in OnEnable when at least one spit condition is set, and stopped otherwise.
    /// </summary>
    [Header("Spit Conditions")]
    public ParticleSystem ps_CanSpitOozeSystem;
    /// <summary>
    /// Spits at any object on the enemy layer that enters a trigger collider on this object.
    /// </summary>
    public bool Cond_OnTriggerEnter;
    /// <summary>
    /// Subscribes to LevelLogic.OnEnterPhase while enabled, and phase n targets
    /// Opt_FixedPositionList[n - 1].
    /// </summary>
    public bool Cond_OnPhaseEnter;
    /// <summary>
    /// Starts timerCoroutine on enable.
    /// </summary>
    public bool Cond_OnTimer;
    
    /// <summary>
    /// Only changes whether the can-spit effect plays, because nothing here reacts to it, so throws
    /// must come through the public SpitOoze methods.
    /// </summary>
    public bool Cond_OnOther;

    [Header("Spit Options")]
    public Vector3 summonPosOffset = new Vector3(0, 2, 0);

    /// <summary>
    /// Each entry is a target group: the transform itself and each of its direct children receive
    /// one projectile.
    /// </summary>
    public List<Transform> Opt_FixedPositionList;
    /// <summary>
    /// Seconds between timer throws, and the first throw happens as soon as the battle begins.
    /// </summary>
    public float Opt_TimerDuration;

    [Header("Spit Ooze")]
    public GameObject summonOozePrefab;
    public GameObject spitOozePrefab;

    public Vector3 oozeTargetPos;
    /// <summary>
    /// Passed to each projectile's Init together with summonOozePrefab and oozeList.
    /// </summary>
    public float oozeDuration = 90;
    public AudioClip throwSound;
    public AudioClip sfx_projImpact;
    public ParticleSystem ps_spitOoze;

    /// <summary>
    /// Recreated on every enable and handed to each projectile, and its entries are deactivated in
    /// OnDisable.
    /// </summary>
    protected List<IGroundSurface> oozeList;
    protected AudioSource m_Audio;
    protected NormalBounceAnimLogic myBounceAnimLogic;
    protected NormalBounceLogic myNormalBounceLogic;

    [Header("FuryBar")]
    public bool killAllZombiesOnEnterFury;

    /// <summary>
    /// When set, OnEnable starts chargeCoroutine.
    /// </summary>
    public bool canApplyFury;

    /// <summary>
    /// Charge grows by chargeSpeed per second, so with the defaults 300 and 1 each fury level takes
    /// 300 seconds.
    /// </summary>
    public float chargeMax = 300;
    public float chargeSpeed = 1;
    public Vector3 chargeBarPosition;
    public GameObject chargeBarPrefab;
    /// <summary>
    /// Indexed by furyValue, and an index past the end uses the last sprite.
    /// </summary>
    public Sprite[] chargeBarSpriteList;
    /// <summary>
    /// How far the charge bar sits below the HP bar, in the UI panel's world units.
    /// </summary>
    public float chargeBarVDistanceFromHPBar = 30;
    public float chargeBarWidthMultiplier = 1;
    public ParticleSystem ps_OnMaxCharge;
    public ParticleSystem ps_ChargePersistentFX;


    /// <summary>
    /// Set by SelfDamageCoroutine and cleared in OnDisable, so a later charge run can start self
    /// damage again.
    /// </summary>
    protected bool selfDamageCoroutineActive;
    /// <summary>
    /// Once furyValue reaches this, charging ends and self damage begins.
    /// </summary>
    public int maxFuryDegree = 2;
    /// <summary>
    /// Fraction of MaxHP lost per self-damage tick, so 0.01 of 1000 HP is 10 damage every
    /// HPPercentLossInterval seconds.
    /// </summary>
    public float HPPercentLossOnMaxFury = 0.01f;
    public float HPPercentLossInterval = 5;

    /// <summary>
    /// thte current health thresholds
    /// </summary>
    [Header("Invulnerabilty Phase")]
    public List<float> healthPercentageThresholdList;

    /// <summary>
    /// The duration of eatch invulnerable phase
    /// </summary>
    public float invulnerabiltyDuration = 10f;
    /// <summary>
    /// The prefab of the invulnerability shield instance
    /// </summary>
    public GameObject invulnerabilityShield;
    /// <summary>
    /// The event that is fired for each phase entering
    /// </summary>
    public UnityEvent OnThresholdReached;

    /// <summary>
    /// Working copy of the thresholds, used up from highest to lowest.
    /// </summary>
    List<float> currentHealthThresholdList;
    /// <summary>
    /// Next health fraction that triggers invulnerability, or -1 once none remain, which a
    /// non-negative health fraction never reaches.
    /// </summary>
    float currentHealthThreshold;

    /// <summary>
    /// Fury level, and damage taken is multiplied by furyValue + 1.
    /// </summary>
    int furyValue;
    float currentCharge;
    UIBar chargeBarInstance;
    DamagableLogic myDamagableLogic;

    protected void Awake()
    {
        myDamagableLogic = GetComponent<DamagableLogic>();
        // The shield is only shown during InvulnerabilityCoroutine.
        invulnerabilityShield.SetActive( 
            false);

        m_Audio = GetComponent<AudioSource>();
        myBounceAnimLogic = GetComponent<NormalBounceAnimLogic>();
        myNormalBounceLogic = GetComponent<NormalBounceLogic>();
    }

    protected void OnEnable()
    {
        // Each subscription here is undone in OnDisable, which keeps the static callback list from
        // holding a disabled crystal.
        myDamagableLogic.delegateOnDamaged += OnDLDamaged;
        DamagablePropLogic.beforePropDamagedCallbackList.Add(BeforeDLDamaged);

        // A fresh copy per enable restarts the thresholds without changing the inspector list.
        currentHealthThresholdList = new List<float>(healthPercentageThresholdList);
        // Takes the highest threshold, so {0.75, 0.5, 0.25} sets 0.75 and leaves {0.5, 0.25}.
        currentHealthThreshold = getHealthThreshold();

        if (Cond_OnPhaseEnter)
        {
            LevelLogic.OnEnterPhase += LevelLogic_OnEnterPhase;
        }

        if (Cond_OnTimer)
        {
            StartCoroutine(timerCoroutine());
        }

        //If one of the ooze spawn conditions is active the visual effect is played
        if (Cond_OnTimer || Cond_OnPhaseEnter || Cond_OnTriggerEnter || Cond_OnOther)
        {
            ps_CanSpitOozeSystem.Play();
        }
        else
        {
            ps_CanSpitOozeSystem.Stop();
        }

        if (canApplyFury)
        {
            StartCoroutine(chargeCoroutine());
        }

        oozeList = new List<IGroundSurface>();
    }

    protected void OnDisable()
    {
        myDamagableLogic.delegateOnDamaged -= OnDLDamaged;
        DamagablePropLogic.beforePropDamagedCallbackList.Remove(BeforeDLDamaged);

        selfDamageCoroutineActive = false;
        if (Cond_OnPhaseEnter)
        {
            LevelLogic.OnEnterPhase -= LevelLogic_OnEnterPhase;
        }

        // Hides every ooze surface list entry collected from this crystal's projectiles.
        for (int i = 0; i < oozeList.Count; i++)
        {
            oozeList[i].SetActive(false);
        }

        if (chargeBarInstance != null)
        {
            // The bar is parented to the world UI panel, not to this object, so it must be
            // destroyed here.
            UnityEngine.Object.Destroy(chargeBarInstance.gameObject);
        }

        if (OnVoidCrystalDisabled != null)
        {
            // Raised after cleanup, with this crystal's GameObject.
            OnVoidCrystalDisabled(this.gameObject);
        }
    }

    //This function has to be placed in the spit volume and have the conditions tick true 
    public void OnTriggerEnter(Collider other)
    {
        if (Cond_OnTriggerEnter && CustomMethods.HasLayer(other.gameObject, GlobalSettings.enemyLayer))
        {
            SpitOoze(other.transform.position);
        }
    }

    /// <summary>
    /// Waits for the battle to start, then throws at a random zombie every Opt_TimerDuration
    /// seconds until the coroutine is stopped.
    /// </summary>
    IEnumerator timerCoroutine()
    {
        yield return new WaitUntil(() => SingleInstance<BattleController>.Instance.IsBattleBegan);
        while (true)
        {
            SpitOozeRandomZombie();
            yield return new WaitForSeconds(Opt_TimerDuration);
        }
    }

    public void SpitOozeRandomZombie()
    {
        // With no living zombies, this tick throws nothing.
        if (SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies.Count > 0)
        {
            //Grabs a random zombie. We no longer need to check if it's stopped or not since it can be taken if it's on a wall
            SpitOoze(SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies[UnityEngine.Random.Range(0, SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies.Count)].transform.position);
        }
    }

    /// <summary>
    /// Quietly does nothing if the battle controller, its pool or the current stage is missing.
    /// Otherwise it spawns a pooled projectile under the stage and sends it on a bezier path from
    /// the spawn point to pos, with sound, hit animation and particle feedback.
    /// </summary>
    public void SpitOoze(Vector3 pos)
    {
        if (SingleInstance<BattleController>.Instance == null || SingleInstance<BattleController>.Instance.gameObjectPool == null || SingleInstance<BattleController>.Instance.CurrentStage == null)
        {
            return;
        }

        GameObject spawnedProj = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(spitOozePrefab, transform.position + summonPosOffset, Quaternion.identity, SingleInstance<BattleController>.Instance.CurrentStage.transform);
        OozeProjectileLogic oozeProjLogic = spawnedProj.GetComponent<OozeProjectileLogic>();

        AudioManager.PlayAudio(m_Audio, throwSound);
        oozeProjLogic.Init(summonOozePrefab, null, oozeList, oozeDuration, sfx_projImpact);
        oozeProjLogic.startBezierCurve(spawnedProj.transform.position, pos, 30, 1.5f);
        myBounceAnimLogic.playHitAnimation();
        ps_spitOoze.Play();
    }

    private void LevelLogic_OnEnterPhase(LevelLogic level, int curPhase)
    {
        // Phases count from 1 while the list counts from 0, so phase 1 uses entry 0.
        SpitOozeFixedPositions(curPhase - 1);
    }

    public void SpitOozeFixedPositions(int index)
    {
        // An out-of-range index or an empty entry is ignored, so with 3 entries, phase 5 gives
        // index 4 and no throw.
        if (index < 0 || Opt_FixedPositionList == null || index >= Opt_FixedPositionList.Count || Opt_FixedPositionList[index] == null)
        {
            return;
        }
        SpitOoze(Opt_FixedPositionList[index].position);

        //for each child of the transform, spawn a projectile 
        foreach (Transform t in Opt_FixedPositionList[index])
        {
            SpitOoze(t.position);
        }
    }

    /// <summary>
    /// Waits until the battle runs outside a cinematic, registers this object as an enemy prop the
    /// stage must clear, and waits for the HP bar. Then, once per frame, it fills the charge bar
    /// and raises fury until maxFuryDegree.
    /// </summary>
    public IEnumerator chargeCoroutine()
    {
        //wait for battle to begin
        yield return new WaitUntil(() => SingleInstance<BattleController>.Instance.IsBattleBegan && !SingleInstance<BattleController>.Instance.InCinematic);

        SingleInstance<BattleController>.Instance.CurrentStage.requireClearingEnemyProps = true;
        SingleInstance<BattleController>.Instance.CurrentStage.AddEnenmyProp(gameObject);
        //wait for the health bar
        yield return new WaitUntil(() => myDamagableLogic.HPBarInstance != null);

        if (SingleInstance<BattleController>.Instance.CurrentDifficulty == LevelDifficulty.solo)
        {
            // Solo difficulty cuts health to 30% and refills it, so 1000 MaxHP becomes 300.
            myDamagableLogic.MaxHP = (int)(myDamagableLogic.MaxHP * .3f);
            myDamagableLogic.CurrentHP = myDamagableLogic.MaxHP;
        }
        SpawnHpBar();

        currentCharge = 0;
        setChargeBarSprite(0);
        while (chargeBarInstance != null)
        {
            // Keeps the bar under the HP bar and matches its visibility each frame.
            chargeBarInstance.transform.position = myDamagableLogic.HPBarInstance.transform.position - Vector3.up * chargeBarVDistanceFromHPBar;
            if (chargeBarInstance.gameObject.activeSelf != myDamagableLogic.HPBarInstance.gameObject.activeSelf)
            {
                chargeBarInstance.gameObject.SetActive(myDamagableLogic.HPBarInstance.gameObject.activeSelf);
            }
            currentCharge += Time.deltaTime * chargeSpeed;
            // Charge past chargeMax is dropped, and the bar restarts from 0 on each level.
            if (currentCharge >= chargeMax)
            {
                furyValue++;
                currentCharge = 0;

                if (chargeBarSpriteList != null && chargeBarSpriteList.Length > 0)
                {
                    setChargeBarSprite(furyValue);
                }

                if (killAllZombiesOnEnterFury)
                {
                    killAll();
                }

                ps_OnMaxCharge.Play();
                ps_ChargePersistentFX.Play();

                if (OnVoidCrystalFury != null)
                {
                    OnVoidCrystalFury(furyValue);
                }
            }

            chargeBarInstance.SetValue(currentCharge);
            // At max fury the loop ends with the bar frozen, and self damage is started only if it
            // is not already running.
            if (furyValue >= maxFuryDegree)
            {
                if (!selfDamageCoroutineActive)
                {
                    StartCoroutine(SelfDamageCoroutine());
                }
                yield break;
            }
            yield return null;
        }
        // Reached only when the bar has been destroyed while charging.
        chargeBarInstance.SetValue(chargeMax);

    }

    /// <summary>
    /// Clamps the index to the sprite list, so with 2 sprites fury 3 shows sprite 1. It also forces
    /// a horizontal fill with unit scale so SetValue shows the charge as fill amount.
    /// </summary>
    public void setChargeBarSprite(int index)
    {
        if (chargeBarInstance != null && chargeBarSpriteList != null && chargeBarSpriteList.Length > 0)
        {
            chargeBarInstance.realFill.sprite = chargeBarSpriteList[Mathf.Min(index, chargeBarSpriteList.Length - 1)];
            chargeBarInstance.realFill.type = Image.Type.Filled;
            chargeBarInstance.realFill.fillMethod = Image.FillMethod.Horizontal;
            chargeBarInstance.realFill.transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Creates the bar only once and only when a prefab is set. It keeps its world position under
    /// the world UI panel, widens it by chargeBarWidthMultiplier and scales its range to chargeMax.
    /// </summary>
    protected void SpawnHpBar()
    {
        //if bar is not present, spawn one
        if (chargeBarInstance == null && chargeBarPrefab != null)
        {

            GameObject generatedPrefab = Instantiate(chargeBarPrefab, myDamagableLogic.HPBarInstance.transform.position, Quaternion.identity);
            if (generatedPrefab != null)
            {
                chargeBarInstance = generatedPrefab.GetComponent<UIBar>();
            }

            if (chargeBarInstance != null)
            {
                chargeBarInstance.transform.SetParent(SingleInstance<WorldUILogic>.Instance.UIPanel, true);
                chargeBarInstance.transform.position = myDamagableLogic.HPBarInstance.transform.position - Vector3.up * chargeBarVDistanceFromHPBar;

                Vector3 scale = Vector3.one;
                scale.x *= chargeBarWidthMultiplier;
                chargeBarInstance.transform.localScale = scale;

                chargeBarInstance.MaxValue = chargeMax;
                chargeBarInstance.SetValue(0f);
            }
        }
    }

    /// <summary>
    /// Kills every non-boss living zombie through IDeath, and any exception is logged so the charge
    /// loop keeps running.
    /// </summary>
    protected void killAll()
    {
        try
        {
            ZombieLogic zombieLogic;
            foreach (GameObject alivedZombie in SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies)
            {
                zombieLogic = alivedZombie.GetComponent<ZombieLogic>();
                if (zombieLogic != null && !zombieLogic.isBoss)
                {
                    ExecuteEvents.Execute<IDeath>(alivedZombie, null, delegate (IDeath x, BaseEventData y)
                    {
                        x.OnDeath(0, true);
                    });
                }
            }
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }
    }

    /// <summary>
    /// For invulnerabiltyDuration seconds the HP bar turns white, damage and ball hits are refused
    /// and the shield shows. Afterward the previous bar color and normal hit handling return.
    /// </summary>
    protected IEnumerator InvulnerabilityCoroutine()
    {
        float timer = invulnerabiltyDuration;
        Color beforeColor = myDamagableLogic.HPBarInstance.realFill.color;

        //Feedback that we are now in an invincible phase
        myDamagableLogic.HPBarInstance.realFill.color = Color.white;
        myDamagableLogic.isDamagable = false;
        myNormalBounceLogic.canHitByBall = false;
        invulnerabilityShield.SetActive(true);

        while (timer > 0)
        {
            timer -= Time.deltaTime;
            yield return null;
        }

        //Feedback that we are now vulnerable
        invulnerabilityShield.SetActive(false);
        myNormalBounceLogic.canHitByBall = true;
        myBounceAnimLogic.playAnimOnDamaged = true;

        myDamagableLogic.isDamagable = true;
        myDamagableLogic.HPBarInstance.realFill.color = beforeColor;
    }

    /// <summary>
    /// Damage is set once from MaxHP at start and truncated, so 0.01 of 250 HP gives 2 per tick. It
    /// is applied at once and then every HPPercentLossInterval seconds.
    /// </summary>
    protected IEnumerator SelfDamageCoroutine()
    {
        selfDamageCoroutineActive = true;
        float timer = HPPercentLossInterval;
        CalculatedDamageData damageData = new CalculatedDamageData((int)(HPPercentLossOnMaxFury * myDamagableLogic.MaxHP), Relation.none, false);
        while (true)
        {
            ExecuteEvents.Execute<IOnAppyDamage>(gameObject, null, delegate (IOnAppyDamage x, BaseEventData y)
            {
                x.OnApplyDamage(damageData, true);
            });
            yield return new WaitForSeconds(HPPercentLossInterval);
        }
    }

    public delegate void VoidCrystalFury(int furyDegree);

    /// <summary>
    /// Raised with the new fury degree each time the charge bar fills.
    /// </summary>
    public event VoidCrystalFury OnVoidCrystalFury;

    public delegate void VoidCrystalDisabled(GameObject obj);

    public event VoidCrystalDisabled OnVoidCrystalDisabled;

    /// <summary>
    /// Returns the highest remaining threshold and removes it, and an empty list returns -1.
    /// </summary>
    private float getHealthThreshold()
    {
        float result = -1;
        for (int i = 0; i < currentHealthThresholdList.Count; i++)
        {
            if (currentHealthThresholdList[i] > result)
            {
                result = currentHealthThresholdList[i];
            }
        }
        currentHealthThresholdList.Remove(result);
        return result;
    }

    /// <summary>
    /// Called for every damaged prop, so it checks the target is this crystal, then multiplies all
    /// damage parts by furyValue + 1, so fury 2 triples damage.
    /// </summary>
    private void BeforeDLDamaged(DamagableLogic dl, ref CalculatedDamageData data)
    {
        if (dl == myDamagableLogic)
        {
            data.damage *= furyValue + 1;
            data.elementDamage *= furyValue + 1;
            data.physicalDamage *= furyValue + 1;
        }
    }

    /// <summary>
    /// Example: MaxHP 1000, threshold 0.75, HP drops to 600, so 0.6 ≤ 0.75 sets HP to 750, starts
    /// invulnerability and moves on to 0.5. A single hit passes at most one threshold.
    /// </summary>
    void OnDLDamaged(DamagableLogic dl, CalculatedDamageData data)
    {
        float healthPercentage = (dl.CurrentHP / (float)dl.MaxHP);

        if (healthPercentage <= currentHealthThreshold)
        {
            dl.CurrentHP = (int)(dl.MaxHP * currentHealthThreshold);
            if (OnThresholdReached != null)
            {
                OnThresholdReached.Invoke();
            }

            StartCoroutine(InvulnerabilityCoroutine());
            currentHealthThreshold = getHealthThreshold();
        }
    }

    /// <summary>
    /// For each target group, draws lines from the crystal to the mean position of the group
    /// transform and its children, spokes from that mean, and radius-1 spheres at every target.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (Opt_FixedPositionList.Count > 0)
        {

            for (int i = 0; i < Opt_FixedPositionList.Count; i++)
            {
                if (Opt_FixedPositionList[i] == null) { continue; }
                Vector3 pos = Opt_FixedPositionList[i].position;
                foreach (Transform t in Opt_FixedPositionList[i])
                {
                    pos += t.position;
                }
                pos /= Opt_FixedPositionList[i].childCount + 1;
                GizmoColor(i);
                Gizmos.DrawLine(transform.position, pos);
                Gizmos.DrawLine(Opt_FixedPositionList[i].position, pos);
                Gizmos.DrawWireSphere(Opt_FixedPositionList[i].position, 1);
                foreach (Transform t in Opt_FixedPositionList[i])
                {
                    Gizmos.DrawLine(pos, t.position);
                    Gizmos.DrawWireSphere(t.position, 1);
                }
            }
        }
    }

    /// <summary>
    /// Indexes 0 to 6 get their own colors, and higher indexes keep the last color set.
    /// </summary>
    private void GizmoColor(int i)
    {
        if (i == 0) Gizmos.color = Color.black;
        if (i == 1) Gizmos.color = Color.white;
        if (i == 2) Gizmos.color = Color.red;
        if (i == 3) Gizmos.color = Color.green;
        if (i == 4) Gizmos.color = Color.blue;
        if (i == 5) Gizmos.color = Color.yellow;
        if (i == 6) Gizmos.color = Color.magenta;
    }
}
