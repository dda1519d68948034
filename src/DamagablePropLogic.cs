/*
 * Runs a destructible prop's health, damage and death cycle on top of DamagableLogic.
 * OnApplyDamage filters and rescales each hit, then lets the instance delegate and the static
 * callback list change it by ref. It subtracts the result from hitPoint and tints the renderers
 * with flash materials, which Update later swaps back. Death goes through ExecuteEvents to every
 * IDeath component on the object, and OnDeathCoroutine then raises OnDisappear, which pools, hides
 * or destroys the object. OnEnable and OnDisable register and remove the level start and finish
 * callbacks, which toggle SetActive, and SetActive owns the pooled HP bar.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Invulnerability is a separate flag from isDamagable and can run on a timer; the Invulnerable
/// property reports it through IInvulnerable.
/// </summary>
public class DamagablePropLogic : DamagableLogic, IInvulnerable
{
    [Header("Damagable Prop")]
    public int feverModeAdditionDamageMultiplier = 9999;
    public bool keepGameobjectOnDisappear;
    public bool ignoreGlobalPropDamageMultiplier;
    public float particleScaleMultiplier = 0.8f;
    public bool doShowDamagedText = true;
    public Color damagedMainColor = new Color(0f, 0f, 0f);
    public Color damageAdditiveColor = new Color(0.7137255f, 0.1882353f, 0.1882353f);
    public Color deathColor = new Color(0.7f, 0.1f, 0.15f);
    /// <summary>
    /// Length of the hit flash in seconds; OnApplyDamage copies it into damagedColorTimer.
    /// </summary>
    private float damagedColorTime = 0.05f;
    /// <summary>
    /// Zero means no flash is running and a positive value is counting down; Update restores the
    /// original materials once the value drops below zero.
    /// </summary>
    private float damagedColorTimer;
    private int additiveColorID;
    /// <summary>
    /// Indexed like m_Renderers: originalMat keeps the shared materials to restore and damagedMat
    /// holds private copies that get tinted.
    /// </summary>
    protected Material[] originalMat;
    protected Material[] damagedMat;
    public Renderer[] damagedEffectRenderers;
    /// <summary>
    /// Shared by all props; on every non-silent hit its entries run in list order after the
    /// instance delegate, and null entries are skipped.
    /// </summary>
    public static System.Collections.Generic.List<BeforePropDamagedDelegate> beforePropDamagedCallbackList = new List<BeforePropDamagedDelegate>();
    protected bool inCinematic;
    /// <summary>
    /// OnDisable clears this, so subscribers must attach again after each re-enable.
    /// </summary>
    public BeforePropDamagedDelegate beforePropDamagedDelegate;

    public delegate void BeforePropDamagedDelegate(DamagablePropLogic prop, ref CalculatedDamageData damageData);

    #region Dangerous
    protected bool isInvulnerable = false;
    private float invulnerableTimer = 0f;
    #endregion

    protected override void OnEnable()
    {
        base.OnEnable();

        // A re-enabled prop always starts alive, but HP is refilled only if it was used up; for
        // example, maxHitPoint 100 with maxHpMultiplier 1.5 refills to 150.
        isDead = false;
        if (hitPoint <= 0f)
        {
            hitPoint = Mathf.RoundToInt(maxHitPoint * maxHpMultiplier);
        }

        // OnDisable removes these same method groups, so each enabled prop keeps one registration
        // in each list.
        BattleController.OnStageStartCallbackList.Add(HandleOnLevelStart);
        BattleController.OnStageFinishedCallbackList.Add(HandleOnLevelFinished);

        if (hpBarInstance != null)
        {
            ShowHpBar();
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        ExitInvulnerable();
        invulnerableTimer = 0f;

        BattleController.OnStageStartCallbackList.Remove(HandleOnLevelStart);
        BattleController.OnStageFinishedCallbackList.Remove(HandleOnLevelFinished);
        beforePropDamagedDelegate = null;

        if (hpBarInstance != null)
        {
            HideHpBar();
        }
    }

    public override void Awake()
    {
        base.Awake();
        // OnDeathCoroutine waits this long before raising OnDisappear.
        disappearTime = 0.01f;
        if (m_Renderers.Length == 0)
        {
            // Falls back to all child renderers when none were assigned, and the material arrays
            // below are sized from the result.
            m_Renderers = GetComponentsInChildren<Renderer>();
        }
        originalMat = new Material[m_Renderers.Length];
        damagedMat = new Material[m_Renderers.Length];
        additiveColorID = Shader.PropertyToID("_AdditiveColor");
        for (int i = 0; i < m_Renderers.Length; i++)
        {
            originalMat[i] = m_Renderers[i].sharedMaterial;
            // Instantiate makes a separate material, so tinting it leaves the shared asset, and
            // any other object using it, unchanged.
            damagedMat[i] = Instantiate(m_Renderers[i].sharedMaterial);
        }

        feverModeAdditionDamageMultiplier = Mathf.Clamp(feverModeAdditionDamageMultiplier, 0, 10);
    }

    protected void Update()
    {
        if (showHPBar)
        {
            if (hpBarFollowObject && hpBarInstance != null)
            {
                // Keeps the bar above the prop's top, raised by hpBarHeight and moved back by
                // hpBarDepth along forward.
                hpBarInstance.transform.position = TopPosition + Vector3.up * hpBarHeight - Vector3.forward * hpBarDepth;
            }

            // The HP bar is hidden while the battle is in a cinematic and shown again once it
            // ends.
            if (SingleInstance<BattleController>.Instance != null && SingleInstance<BattleController>.Instance.InCinematic)
            {
                if (hpBarInstance != null && hpBarInstance.gameObject.activeSelf)
                {
                    hpBarInstance.gameObject.SetActive(false);
                }
            }
            else if (hpBarInstance != null && !hpBarInstance.gameObject.activeSelf)
            {
                hpBarInstance.gameObject.SetActive(true);
            }
        }

        // The flash countdown only runs while the prop is alive.
        if (!isDead)
        {
            if (damagedColorTimer > 0f)
            {
                damagedColorTimer -= Time.deltaTime;
            }
            else if (damagedColorTimer < 0f)
            {
                // The flash has run out, so each renderer gets its original shared material back
                // and the timer returns to the idle value 0.
                for (int i = 0; i < m_Renderers.Length; i++)
                {
                    Renderer r = m_Renderers[i];
                    r.material = originalMat[i];
                }
                damagedColorTimer = 0f;
            }
        }
    }

    public override void SetActive(bool active)
    {
        bool oldActive = isActivated;
        isActivated = active;

        // Work happens only on a real state change, so repeated calls with the same value do not
        // spawn a second bar.
        if (isActivated != oldActive)
        {
            if (active)
            {
                if (showHPBar)
                {
                    SpawnHpBar();
                    if (showHpBarOnActive)
                    {
                        ShowHpBar();
                    }
                }
            }
            else
            {
                if (showHPBar && hpBarInstance != null)
                {
                    // The bar goes back to the pool and the reference is dropped, so a later
                    // activation spawns a fresh one.
                    SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(hpBarInstance.gameObject);
                    hpBarInstance = null;
                }
            }
        }
    }

    public override void OnApplyDamage(CalculatedDamageData damageData, bool showDamageFx = true)
    {
        // Hits on props that are not damagable, dead or invulnerable are ignored, as are hits with
        // no positive damage.
        if (!isDamagable || isDead || isInvulnerable)
        {
            return;
        }
        if (damageData.damage <= 0f)
        {
            return;
        }

        // Stops HP at the lock threshold. With maxHitPoint 100, threshold 0.25, hitPoint 40 and
        // damage 30: 40−30=10 ≤ 25, and 40 > 25, so damage becomes 15. If HP is already at or
        // below 25, the hit is dropped. The later scaling steps then change this capped amount.
        if (lockHealthThreshold > 0f && hitPoint - damageData.damage <= maxHitPoint * lockHealthThreshold)
        {
            if (hitPoint > maxHitPoint * lockHealthThreshold)
            {
                damageData.damage = (int)(hitPoint - lockHealthThreshold * maxHitPoint);
            }
            else 
            {
                return;
            }
        }

        if (!isDead)
        {
            if (isDamagable)
            {
                // A source on the enemy layer is rejected when canBeDamagedByZombies is false.
                if (damageData.source != null && (!canBeDamagedByZombies && CustomMethods.HasLayer(damageData.source, GlobalSettings.enemyLayer)))
                {
                    return;
                }

                if (!ignoreGlobalPropDamageMultiplier)
                {
                    // Integer division by 15 truncates before rounding: 150 gives 10, and 14 gives
                    // 0, which the next line raises to 1.
                    damageData.damage = Mathf.RoundToInt((float)(damageData.damage / 15));
                }

                // Any hit that gets this far deals at least 1 before the multipliers.
                damageData.damage = Mathf.Max(1, damageData.damage);

                // Fever takes precedence; outside fever, enemy-layer sources deal 1.5×, so 10
                // becomes 15.
                if (SingleInstance<BattleController>.Instance.feverManager.InFever)
                {
                    damageData.damage = damageData.damage * feverModeAdditionDamageMultiplier;
                }
                else if (damageData.source != null && CustomMethods.HasLayer(damageData.source, GlobalSettings.enemyLayer))
                {
                    damageData.damage = Mathf.RoundToInt(damageData.damage * 1.5f);
                }

                // Silent hits skip both the instance delegate and the static list.
                if (!damageData.silent && beforePropDamagedDelegate != null)
                {
                    beforePropDamagedDelegate(this, ref damageData);
                }

                if (!damageData.silent)
                {
                    if (beforePropDamagedCallbackList.Count > 0)
                    {
                        for (int i = 0; i < beforePropDamagedCallbackList.Count; i++)
                        {
                            if (beforePropDamagedCallbackList[i] != null)
                            {
                                beforePropDamagedCallbackList[i](this, ref damageData);
                            }
                        }
                    }
                }
                // The hooks can change damage by ref; a negative result becomes 0, and the next
                // check then treats the hit as cancelled.
                damageData.damage = Mathf.Clamp(damageData.damage, 0, int.MaxValue);

                if (damageData.damage <= 0)
                {
                    return;
                }

                hitPoint -= damageData.damage;
                if (delegateOnDamaged != null)
                {
                    delegateOnDamaged(this, damageData);
                }
            }

            if (doShowDamagedEffect)
            {
                if (showDamageFx == true)
                {
                    // Particles and the text popup appear only while the prop survives, but the
                    // colour flash below still plays on a killing hit.
                    if (hitPoint > 0)
                    {
                        if (spawnFX_Damaged_ParamOnce)
                        {
                            // With spawnFX_Damaged_ParamOnce set, the damage particle spawns only
                            // once, on the first hit after the flag was cleared.
                            if (didSpawnFX_Damage_Param == false)
                            {
                                didSpawnFX_Damage_Param = true;
                                SpawnParticle(fx_damaged_param);
                            }
                        }
                        else
                        {
                            SpawnParticle(fx_damaged_param);
                        }

                        if (doShowDamagedText)
                        {
                            SingleInstance<PinballUtility>.Instance.PopupInWorldCanvas(ObjectPhysicScale.GetGameObjectPhysicTop(gameObject), Singleton<TextDatabase>.Instance.gameplayData.bang, Color.white, 55f, UIDynamicText.PopupStyle.fast);
                        }
                    }

                    // A new flash starts only when none is running, so rapid hits do not lengthen
                    // it.
                    if (damagedColorTimer == 0)
                    {
                        for (int i = 0; i < m_Renderers.Length; i++)
                        {
                            Renderer r = m_Renderers[i];
                            damagedMat[i].color = damagedMainColor;
                            damagedMat[i].SetColor(additiveColorID, damageAdditiveColor);
                            r.material = damagedMat[i];
                        }
                        damagedColorTimer = damagedColorTime;
                    }
                }
            }

            // Death is dispatched to every IDeath component on this object, which includes this
            // class's OnDeath.
            if (CheckDeathCondition())
            {
                GameObject go = gameObject;
                ExecuteEvents.Execute(go, null, delegate (IDeath x, BaseEventData y)
                {
                    x.OnDeath(0, true);
                });
            }
        }
    }

    public override void OnDeath(int _deadWay = 0, bool random = true)
    {
        base.OnDeath(_deadWay, random);

        if (doShowDamagedEffect)
        {
            for (int i = 0; i < m_Renderers.Length; i++)
            {
                Renderer r = m_Renderers[i];
                // Switches to the death tint, with a black additive colour so the hit colour does
                // not show.
                damagedMat[i].color = deathColor;
                damagedMat[i].SetColor(additiveColorID, Color.black);

                r.material = damagedMat[i];
            }
        }

        // Lets any IDropItem component on the object drop its loot.
        ExecuteEvents.Execute(gameObject, null, delegate (IDropItem x, BaseEventData y)
        {
            x.DropItemOnDeath();
        });

        if (showHPBar && hpBarInstance != null)
        {
            Destroy(hpBarInstance);
        }
    }

    protected override IEnumerator OnDeathCoroutine()
    {
        // After disappearTime (0.01 s from Awake), every IDeath component on the object receives
        // OnDisappear.
        yield return new WaitForSeconds(disappearTime);
        ExecuteEvents.Execute(gameObject, null, delegate (IDeath x, BaseEventData y)
        {
            x.OnDisappear();
        });
    }

    public override void OnDisappear()
    {
        base.OnDisappear();

        SpawnParticle(fx_disappear_param);
        if (disappearOnDeath)
        {
            // Pooling takes precedence over keepGameobjectOnDisappear.
            if (useObjectrPool)
            {
                SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(gameObject);
            }
            else
            {
                if (keepGameobjectOnDisappear)
                {
                    // HP is refilled at multiplier 1 before the object is deactivated, so it is
                    // alive when re-enabled.
                    Revive(1f);
                    gameObject.SetActive(false);
                }
                else
                {
                    Destroy(gameObject);
                }
            }
        }
    }

    public virtual void HandleOnLevelStart(int levelID)
    {
        // Every prop receives every stage event, so each one ignores events for levels other than
        // its own.
        if (levelID != LevelID)
        {
            return;
        }

        SetActive(true);
    }

    public virtual void HandleOnLevelFinished(int levelID)
    {
        if (levelID != LevelID)
        {
            return;
        }

        SetActive(false);
    }

    // ブロックを無敵にする
    public void EnterInvulnerable(float time = 100000000f)
    {
        // The flag is set at once. A coroutine is started only when no timer is running; otherwise
        // the remaining time is just replaced. For example, 5 s left and a call with 2 leaves 2 s.
        isInvulnerable = true;

        if (invulnerableTimer <= 0f)
        {
            invulnerableTimer = time;

            StartCoroutine(InvulnerablteCoroutine());
        }
        else
        {
            invulnerableTimer = time;
        }
    }

    private IEnumerator InvulnerablteCoroutine()
    {
        // The wait ends when the timer runs out, or as soon as OnDisable resets the timer to 0.
        while (invulnerableTimer > 0f)
        {
            // Yields before subtracting, so the first frame after the start does not count toward
            // the time.
            yield return null;
            invulnerableTimer -= Time.deltaTime;
        }
        // タイマー終了後の処理は以下
        invulnerableTimer = 0f;
        // ExitInvulnerable is also called from OnDisable, so disabling ends invulnerability early,
        // and the timer is reset there as well.
        ExitInvulnerable();
    }

    public void ExitInvulnerable()
    {
        isInvulnerable = false;
    }

    public bool Invulnerable => isInvulnerable;
}
