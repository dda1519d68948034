/*
 * Adds the devourer boss's health-side behaviour to DamagableZombieLogic: a special HP-bar gauge
 * showing growth progress, a death sequence and two enrage stages. Enrage starts a coroutine that
 * waits for the boss to be above ground and for other actions to settle. It then makes the boss
 * immobile and invulnerable, focuses the camera and turns on the child zombie spawner. After a
 * fixed delay it restores movement and crawls back up. OnCameraFocused makes the boss dive, and
 * the dive callback faints it and ends invulnerability. isEnraging makes the stages run one at a
 * time.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;

public class ZombieDevourerDamagableLogic : DamagableZombieLogic {
	public GameObject explosionFxPrefab;
    public EffectableObjectColorMod deathColorMod;  // color mod apply on death
    /// <summary>
    /// True for the whole run of an enrage coroutine; a later stage's coroutine waits until it
    /// clears. OnDisable clears it too.
    /// </summary>
    public bool isEnraging = false;

    #region  rage state 1
    [Header("State_1_fx")]
    public GameObject[] state_1_fx;
    public AttributeModifier state_1_attackMod;
    #endregion
    #region  rage state 2
    [Header("State_2_fx")]
    public GameObject[] state_2_fx;
    public EffectableObjectColorMod state_2_ColorMod;  // color mod apply on collie

    /// <summary>
    /// Provides IsUnderground, the crawl and dive flags, ExitFaint and CrawlOntoGround to the
    /// enrage coroutines.
    /// </summary>
    private ZombieDevourerLogic zombieLogic;
    private ZombieDevourerSpellCaster spellCaster;
    private FocusPropCinematic focusCinematic;
    /// <summary>
    /// Found among children, inactive ones included. Stage 1 detaches it to the summon position,
    /// and OnDeath puts it back under this object.
    /// </summary>
    private ZombieSpawnerLogic zombieSpawner;

    public float invulnerableTime = 3f;
    public float invulnerableInterval = 10f;
    /// <summary>
    /// Half-period of the death flash: at 0.05 the colour is on for 0.05 s and off for 0.05 s,
    /// giving ten flashes per second.
    /// </summary>
    public float deathColorChangeInterval = 0.05f;

	#endregion

    public float CurrentHealthToMaxHealth
    {
        get
        {
            // Fraction of health left, so 30 of 120 gives 0.25. Because this is float division, a
            // MaxHP of 0 yields infinity or NaN instead of throwing.
            return (float)this.CurrentHP / (float)this.MaxHP;
        }
    }

	#region overrided

    protected override void OnEnable()
    {
        base.OnEnable();

        // Every enable restores the stage-1 effects and hides the stage-2 ones, which
        // OnCameraFocused swaps at rage level 1.
        foreach (GameObject go in this.state_1_fx)
            go.SetActive(true);
        foreach (GameObject go in this.state_2_fx)
            go.SetActive(false);
    }

    public override void Awake()
    {
        base.Awake();

        this.zombieLogic = this.GetComponent<ZombieDevourerLogic>();
        this.spellCaster = this.GetComponent<ZombieDevourerSpellCaster>();
        this.focusCinematic = this.GetComponent<FocusPropCinematic>();
        // Forces additive stacking, whatever the inspector value, before stage 1 adds this
        // modifier to Attack.
        this.state_1_attackMod.algorithmType = AttributeModifierAlgorithmType.Addition;
        this.zombieSpawner = this.GetComponentInChildren<ZombieSpawnerLogic>(true);
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        // If the object is deactivated mid-enrage, the coroutine stops before its own reset.
        // Clearing the flag here keeps the next enrage from waiting on a stale value.
        this.isEnraging = false;
    }

    protected override void Update()
    {
        base.Update();

        if (!this.isActivated)
            return;

        if (this.ui_zombie_hpBar.bar_special != null)
        {
            // Zero or negative progress shows as an empty gauge. Positive values are passed as
            // they are against the MaxValue of 1 set in SpawnHpBar.
            if (this.spellCaster.GrowupProgress > 0)
            {
                this.ui_zombie_hpBar.bar_special.SetValue(this.spellCaster.GrowupProgress);
            }
            else
            {
                this.ui_zombie_hpBar.bar_special.SetValue(0f);
            }
        }
    }

    protected override void SpawnHpBar()
    {
        base.SpawnHpBar();
        // The special gauge is switched on and set to a 0 to 1 range, so Update can feed growth
        // progress into it directly.
        this.ui_zombie_hpBar.bar_special.gameObject.SetActive(true);
        this.ui_zombie_hpBar.bar_special.MaxValue = 1f;
        this.ui_zombie_hpBar.bar_special.SetValue(0f);
        this.ui_zombie_hpBar.bar_special.UpdateInstantly();
    }

    public override void OnDeath(int _deadWay = 0, bool random = true)
    {
        base.OnDeath(_deadWay, random);

        // turn off children
        if (this.zombieSpawner != null)
        {
            // Stage 1 leaves the spawner detached in the world, so here it is stopped, parented
            // back, recentred and hidden.
            this.zombieSpawner.SetActive(false);
            this.zombieSpawner.transform.SetParent(this.transform);
            this.zombieSpawner.transform.localPosition = Vector3.zero;
            this.zombieSpawner.gameObject.SetActive(false);
        }

        // kill all skeletonMinion
        var skeletonMinions = GameObject.FindObjectsOfType<ZombieDevourerAmmo>();
        for (int i = skeletonMinions.Length - 1; i >= 0; i--)
        {
            if (skeletonMinions[i] != null)
            {
                skeletonMinions[i].OnDeath(0, true);
            }
        }

        // slow motion off
        SingleInstance<PinballUtility>.Instance.StopSlowMotion();

        // focus the camera
        if (this.focusCinematic != null)
        {
            this.focusCinematic.timeScale = 1f;
            this.focusCinematic.focusTime = 0f;
            this.focusCinematic.doPauseCharacterBehavior = true;
            this.focusCinematic.moveToTime = 0.5f;

            // Clears every listener on both camera events before focusing, so nothing subscribed
            // to them runs for this death focus.
            this.focusCinematic.OnCameraFocused.RemoveAllListeners();
            this.focusCinematic.OnCameraDefocused.RemoveAllListeners();
            this.focusCinematic.FocusOnThisObject();
        }

        // Nothing in this class stops the flashing; it lasts as long as the coroutine lives.
        StartCoroutine(this.ColorChangeOnDeathCoroutine());
    }

    public override void OnDisappear()
    {
        // defocus camera target
        SingleInstance<BattleController>.Instance.CameraLogic.OnDefocusTarget(1f, true);

        // The cinematic is left only while the battle is still in the inStage state.
        if (SingleInstance<BattleController>.Instance.CurrentBattleState == BattleController.State.inStage)
        {
            SingleInstance<BattleController>.Instance.ExitCinematic();
        }

        base.OnDisappear();

        // kill all other alived zombies
        for (int i = 0; i < SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies.Count; i++)
        {
            // Every other tracked zombie in the stage is killed through IDeath, and this object is
            // skipped, so the boss's disappearance clears the stage.
            GameObject zombie = SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies[i];
            if (zombie != null && zombie != this.gameObject)
            {
                zombie.ExecuteEvents().Execute<IDeath>((x, y) =>
                {
                    x.OnDeath();
                });
            }
        }
    }

    private IEnumerator ColorChangeOnDeathCoroutine()
    {
        float interval = this.deathColorChangeInterval;
        bool isChangingColor = true;
        WaitForSeconds waitForChangeColorInterval = new WaitForSeconds(interval);

        // Needs an IChangeColorMod component; any existing colour changes are reset first.
        var changeColorMod = this.GetComponent<IChangeColorMod>();
        changeColorMod.ResetColorChange();
        // Loops forever, pushing and removing the death colour on alternate intervals. It ends
        // only when the coroutine is stopped, for example by deactivating the GameObject.
        while (true)
        {
            if (isChangingColor)
            {
                changeColorMod.PushColorChange(this.deathColorMod);
            }
            else
            {
                changeColorMod.RemoveColorChange(this.deathColorMod.name);
            }
            isChangingColor = !isChangingColor;
            yield return waitForChangeColorInterval;
        }
    }
    #endregion

    #region  public

    public override void Enrage(int rageLevel)
    {
        // The level is stored for every value, and OnCameraFocused reads it later. Only levels 1
        // and 2 start a coroutine.
        this.currentRageLevel = rageLevel;

        switch (rageLevel)
        {
		case 0:            
			break;
        case 1:
            StartCoroutine(this.EnrageOneCoroutine());
            break;
        case 2:
            StartCoroutine(this.EnrageTwoCoroutine());
            break;
        }
    }

    private IEnumerator EnrageOneCoroutine()
    {
        // wait until characterLogic isUnderground
        yield return new WaitUntil(() => {
            // Waits until the boss is above ground and no earlier stage is running, then claims
            // isEnraging in the same frame.
            return !this.zombieLogic.IsUnderground && !this.isEnraging;
        });
        this.isDamagable = false;
        this.isEnraging = true;

        // wait until all casting has finished.
        yield return new WaitUntil(() => {
            // Also waits until no hero spell, cinematic, crawl, dive or summon is in progress.
            return !SingleInstance<BattleController>.Instance.IsHeroCastingSpell
                    && !SingleInstance<BattleController>.Instance.InCinematic
                    && !this.zombieLogic.isCrawling && !this.zombieLogic.isDiving
                    && !this.spellCaster.IsSummoning;
        });

        this.spellCaster.FinishCastSpell();

        // remove all effects
        this.gameObject.ExecuteEvents().Execute<IEffectable>((x, y)=> 
        {
            x.KillAll();
        });

        // post actions for the safeness of the character
        this.gameObject.ExecuteEvents().Execute<IFaintable>((x, y) =>
        {
            // exit faint state
            x.ExitFaint();
        });
        this.gameObject.ExecuteEvents().Execute<IAttackable>((x, y) =>
        {
            // reset attack state
            x.IsAttacking = false;
        });
        this.gameObject.ExecuteEvents().Execute<IMovable>((x, y) =>
        {
            // become unmovable
            x.IsMovable = false;
        });
        // 1e8 seconds is effectively unbounded. In this class the invulnerability ends only
        // through ExitInvulnerable in OnZombieDivedUnderground.
        this.EnterInvulnerable(1e8f);

        // inc attack
        this.character.GetAttribute(CharacterAttributeName.Attack).AddModifier(this.state_1_attackMod);

        // focus camera on character
        if (this.focusCinematic != null)
        {
            this.focusCinematic.FocusOnThisObject();
        }

        // wait until cinematic ends
        yield return new WaitUntil(() => {
            return !SingleInstance<BattleController>.Instance.InCinematic;
        });

        // spawn zombies near return position
        if (this.zombieSpawner != null)
        {
            // The spawner is activated, detached from the boss and moved to the spell caster's
            // summon position, so it stays in place while the boss moves.
            this.zombieSpawner.gameObject.SetActive(true);
            this.zombieSpawner.transform.SetParent(null);
            this.zombieSpawner.transform.position = this.spellCaster.SummonZombiePosition;
            this.zombieSpawner.SetActive(true);
        }

        // delay
        yield return new WaitForSeconds(20f);

        // reset values
        this.gameObject.ExecuteEvents().Execute<IMovable>((x, y) =>
        {
            x.IsMovable = true;
        });

        // turn off children
        if (this.zombieSpawner != null)
        {
            // Stage 1 stops the spawner after its 20 s delay; stage 2 leaves it running.
            this.zombieSpawner.SetActive(false);
        }

        // crawl onto the ground and finish behavior
        this.zombieLogic.ExitFaint();
        // The faint set by the dive callback is ended and the boss crawls back up; only after that
        // does it take damage again.
        this.zombieLogic.CrawlOntoGround();

        this.isDamagable = true;
        this.isEnraging = false;
    }

    private IEnumerator EnrageTwoCoroutine()
    {
        // wait until characterLogic isUnderground
        yield return new WaitUntil(() => {
            return !this.zombieLogic.IsUnderground && !this.isEnraging;
        });
        this.isDamagable = false;
        this.isEnraging = true;

        // wait until all casting has finished.
        yield return new WaitUntil(() => {
            return !SingleInstance<BattleController>.Instance.IsHeroCastingSpell
                    && !SingleInstance<BattleController>.Instance.InCinematic
                    && !this.zombieLogic.isCrawling && !this.zombieLogic.isDiving
                    && !this.spellCaster.IsSummoning;
        });
        this.spellCaster.FinishCastSpell();


        // post actions for the safeness of the character
        this.gameObject.ExecuteEvents().Execute<IFaintable>((x, y) =>
        {
            // exit faint state
            x.ExitFaint();
        });
        // Stage 2 also sets the hit degree to super. Unlike stage 1, it keeps existing effects and
        // adds no attack modifier.
        this.gameObject.ExecuteEvents().Execute<IFaintable>((x, y) =>
        {
            x.MyHitDegree = HitDegree.super;
        });
        this.gameObject.ExecuteEvents().Execute<IAttackable>((x, y) =>
        {
            // reset attack state
            x.IsAttacking = false;
        });
        this.gameObject.ExecuteEvents().Execute<IMovable>((x, y) =>
        {
            // become unmovable
            x.IsMovable = false;
        });
        this.EnterInvulnerable(1e8f);

        // focus camera on character
        if (this.focusCinematic != null)
        {
            this.focusCinematic.FocusOnThisObject();
        }

        // wait until cinematic ends
        yield return new WaitUntil(() =>
        {
            return !SingleInstance<BattleController>.Instance.InCinematic;
        });

        // spawn zombies near return position
        if (this.zombieSpawner != null)
        {
            // Unlike stage 1, the spawner is only switched on here, not detached or moved, and it
            // stays on after the delay.
            this.zombieSpawner.SetActive(true);
        }

        // delay
        yield return new WaitForSeconds(10f);

        // reset values
        this.gameObject.ExecuteEvents().Execute<IMovable>((x, y) =>
        {
            x.IsMovable = true;
        });

        // crawl onto the ground and finish behavior
        this.zombieLogic.ExitFaint();
        this.zombieLogic.CrawlOntoGround();

        this.isDamagable = true;
        this.isEnraging = false;
    }
    #endregion

    /// <summary>
    /// Does nothing after death. At level 1 it resets colours, swaps the stage-1 effects for the
    /// stage-2 ones and enables every time-scale-independent particle system. At level 2 it pushes
    /// the stage-2 colour. Both levels then dive underground with OnZombieDivedUnderground as the
    /// callback.
    /// </summary>
    public void OnCameraFocused()
    {
        if (this.isDead)
        {
            return;
        }

        switch (this.currentRageLevel)
        {
            case 0:
                break;
            case 1:
                {
                    // reset color
                    this.gameObject.ExecuteEvents().Execute<IChangeColorMod>((x, y) =>
                    {
                        x.ResetColorChange();
                    });

                    // on / off
                    foreach (GameObject go in this.state_1_fx)
                    {
                        go.SetActive(false);
                    }
                    foreach (GameObject go in this.state_2_fx)
                    {
                        go.SetActive(true);
                    }
                    foreach (var ts_ps in this.GetComponentsInChildren<TimeScaleIndependentParticleSystem>(includeInactive: true))
                    {
                        ts_ps.enabled = true;
                    }

                    var zombieLogic = this.GetComponent<ZombieLogic>();
                    zombieLogic.DiveUnderground(OnZombieDivedUnderground);
                }
                break;
            case 2:
                {
                    // apply state 2 color
                    this.gameObject.ExecuteEvents().Execute<IChangeColorMod>((x, y) =>
                    {
                        x.PushColorChange(this.state_2_ColorMod);
                    });

                    var zombieLogic = this.GetComponent<ZombieLogic>();
                    zombieLogic.DiveUnderground(OnZombieDivedUnderground);
                }
                break;
        }
    }

    private void OnZombieDivedUnderground(ZombieLogic zombieLogic)
    {
        // Unsubscribes itself, so later dives do not call back into the enrage handling.
        zombieLogic.delegateOnDiveUnderground -= OnZombieDivedUnderground;

        // The 99999 s faint holds the boss until the enrage coroutine calls ExitFaint.
        // ExitInvulnerable then ends the invulnerability the coroutine entered.
        zombieLogic.EnterFaint(99999f);
        this.ExitInvulnerable();
    }

    public void OnCameraDefocused()
    {
        // Disables each time-scale-independent particle system, including those on inactive
        // children, and calls Play on every particle system it wraps.
        foreach (var ts_ps in this.GetComponentsInChildren<TimeScaleIndependentParticleSystem>(includeInactive: true))
        {
            ts_ps.enabled = false;
            for (int i = 0; i < ts_ps.ps.Length; i++)
            {
                ts_ps.ps[i].Play();
            }
        }
    }
}
