/*
 * Runs the boss's rage transitions, damage filtering and death clean-up on top of
 * DamagableZombieLogic. At rage level 1, adventure mode moves the boss into the next stage, plays
 * the chain break once the camera focus fires, then arcs it across to that stage in JumpCoroutine.
 * Any other mode breaks the chain in place. Both paths clear faint and effects and make the boss
 * and current hero invulnerable, and undo this when BreakTielianComplete runs or the jump lands.
 * isJumping makes damage and death calls do nothing in between. Death clears remaining zombies,
 * spawners, ice mages and lasers held by the HeavyZSpellCaster.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class HeavyZDamagableLogic : DamagableZombieLogic
{
    /// <summary>
    /// Stage the boss is handed to during the adventure-mode jump; set in EnrageAndJump and read by
    /// JumpCoroutine for the landing target.
    /// </summary>
    private LevelLogic nextStage;

    /// <summary>
    /// Factor on incoming damage while the spell caster is smashing the ground; with the default 2,
    /// a 40-damage hit lands as 80 and is flagged as a counter.
    /// </summary>
    public int smashGroundCounterAttackDamageMultiplier = 2;

    /// <summary>
    /// Raised once the jump arc completes, before invulnerability is lifted, with this boss as
    /// argument.
    /// </summary>
    public static event Action<HeavyZDamagableLogic> OnHeavezJumpedToNextPhase;

    private FocusPropCinematic focusPropCinematic;

    /// <summary>
    /// Both enrage paths set this to 1 when they finish; this class assigns no other value.
    /// </summary>
    public int heavyZRageLevel;

    public GameObject fallDownFx_Huge;

    public GameObject landingFX;

    public GameObject fallDownFx_Normal;

    public GameObject flippers;

    private HeavyZSpellCaster spellCaster;

    /// <summary>
    /// True from EnrageAndJump until the end of JumpCoroutine; while set, OnApplyDamage and OnDeath
    /// return at once.
    /// </summary>
    private bool isJumping;

    protected override void OnEnable()
    {
        base.OnEnable();
        // Cached on each enable; the enrage, jump and death paths use these references directly.
        focusPropCinematic = GetComponent<FocusPropCinematic>();
        spellCaster = GetComponent<HeavyZSpellCaster>();
        // Reset on enable so a re-enabled boss does not keep ignoring damage and death.
        this.isJumping = false;
    }

    public override void SetActive(bool active)
    {
        base.SetActive(active);
        // In survival mode the first enrage threshold is overwritten with 0.75 each time the boss
        // activates.
        if (active && SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.survival && this.enrageThreshold.Length > 0)
        {
            this.enrageThreshold[0] = 0.75f;
        }
    }

    /// <summary>
    /// Empty override, so the base class's FixedUpdate is not called for this boss.
    /// </summary>
    protected override void FixedUpdate()
    {
    }

    /// <summary>
    /// Level 1 picks the transition by mode: adventure jumps to the next stage, any other mode
    /// breaks the chain in place. Level 2 applies the fury effect and shows the flippers. Other
    /// levels only record currentRageLevel.
    /// </summary>
    public override void Enrage(int rageLevel)
    {
        currentRageLevel = rageLevel;
        switch (rageLevel)
        {
            case 1:
                if (SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.adventure)
                {
                    EnrageAndJump();
                }
                else
                {
                    EnrageNotJump();
                }
                break;
            case 2:
                {
                    // The pool may return null; the effect is added only when one is available,
                    // with this character as Sender.
                    BattleEffect battleEffect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.fury, character);
                    if (battleEffect != null)
                    {
                        battleEffect.Sender = character;
                        ExecuteEvents.Execute(base.gameObject, null, delegate (IEffectable x, BaseEventData y)
                        {
                            x.Add(battleEffect, false);
                        });
                    }
                    if (flippers != null)
                    {
                        flippers.SetActive(true);
                    }
                    break;
                }
        }
    }

    /// <summary>
    /// In-place lockdown: clears faint and effects, blocks strategy, and makes boss and hero
    /// invulnerable for 1e8 seconds. BreakTielianComplete lifts this later.
    /// </summary>
    private void EnrageNotJump()
    {
        ExecuteEvents.Execute(base.gameObject, null, delegate (IFaintable x, BaseEventData y)
        {
            x.ExitFaint();
        });
        ExecuteEvents.Execute(base.gameObject, null, delegate (IEffectable x, BaseEventData y)
        {
            x.KillAll();
        });
        SingleInstance<BattleController>.Instance.forbidStrategy = true;
        ExecuteEvents.Execute(base.gameObject, null, delegate (IInvulnerable x, BaseEventData y)
        {
            x.EnterInvulnerable(1.0E+08f);
        });
        ExecuteEvents.Execute(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyGameObject, null, delegate (IInvulnerable x, BaseEventData y)
        {
            x.EnterInvulnerable(1.0E+08f);
        });
        focusPropCinematic.focusTime = 0f;
        focusPropCinematic.FocusOnThisObject();
        SingleInstance<PinballUtility>.Instance.ShowCinematicTitle(Singleton<TextDatabase>.Instance.gameplayData.heavyz_state2, 6f, 0f);
        GetComponentInChildren<Animator>().Play("BreakTielian");
    }

    /// <summary>
    /// Same lockdown as EnrageNotJump except forbidStrategy is left alone. The boss also moves to
    /// the next stage: its autoWinBattle is cleared, the boss leaves the current stage's alive
    /// list, joins the next and is reparented under it. The break animation waits for the camera
    /// focus through the StartBreakTielian listener, which JumpCoroutine removes.
    /// </summary>
    private void EnrageAndJump()
    {
        isJumping = true;
        ExecuteEvents.Execute(base.gameObject, null, delegate (IFaintable x, BaseEventData y)
        {
            x.ExitFaint();
        });
        ExecuteEvents.Execute(base.gameObject, null, delegate (IEffectable x, BaseEventData y)
        {
            x.KillAll();
        });
        ExecuteEvents.Execute(base.gameObject, null, delegate (IInvulnerable x, BaseEventData y)
        {
            x.EnterInvulnerable(1.0E+08f);
        });
        ExecuteEvents.Execute(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyGameObject, null, delegate (IInvulnerable x, BaseEventData y)
        {
            x.EnterInvulnerable(1.0E+08f);
        });
        if (flippers != null)
        {
            flippers.SetActive(false);
        }
        nextStage = SingleInstance<BattleController>.Instance.NextStage;
        nextStage.autoWinBattle = false;
        SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies.Remove(base.gameObject);
        nextStage.AddZombie(base.gameObject);
        focusPropCinematic.focusTime = 0f;
        focusPropCinematic.OnCameraFocused.AddListener(StartBreakTielian);
        focusPropCinematic.FocusOnThisObject();
        base.gameObject.transform.SetParent(nextStage.gameObject.transform);
        spellCaster.KillBall();
        // Adds an Equal-type modifier with value 0 to the Health attribute; this class never
        // removes it.
        AttributeModifier attributeModifier = new AttributeModifier(0f, AttributeModifierAlgorithmType.Equal);
        character.GetAttribute(CharacterAttributeName.Health).AddModifier(attributeModifier);
    }

    /// <summary>
    /// Runs when the camera reaches the boss on the jump path. It kills every other damagable
    /// zombie under the current stage and destroys its spawners, then shows the title and plays
    /// BreakTielian. The self check skips the boss if it is still found there.
    /// </summary>
    public void StartBreakTielian()
    {
        foreach (DamagableZombieLogic componentsInChild in SingleInstance<BattleController>.Instance.CurrentStage.GetComponentsInChildren<DamagableZombieLogic>())
        {
            if (componentsInChild.gameObject != base.gameObject)
            {
                componentsInChild.OnDeath();
            }
        }
        foreach (ZombieSpawnerLogic componentsInChild2 in SingleInstance<BattleController>.Instance.CurrentStage.GetComponentsInChildren<ZombieSpawnerLogic>())
        {
            UnityEngine.Object.Destroy(componentsInChild2.gameObject);
        }
        SingleInstance<PinballUtility>.Instance.ShowCinematicTitle(Singleton<TextDatabase>.Instance.gameplayData.heavyz_state2, 6f, 0f);
        GetComponentInChildren<Animator>().Play("BreakTielian");
    }

    /// <summary>
    /// Finishes the chain break. Adventure mode hands off to JumpCoroutine, which does the same
    /// unlocking after landing. Otherwise it defocuses and lifts the lockdown at once, sets rage
    /// level 1 and targets ShipStim.
    /// </summary>
    public void BreakTielianComplete()
    {
        if (SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.adventure)
        {
            StartCoroutine(JumpCoroutine());
            return;
        }
        focusPropCinematic.Defocus(true);
        heavyZRageLevel = 1;
        SingleInstance<BattleController>.Instance.forbidStrategy = false;
        GetComponent<ZombieLogic>().Alert(SingleInstance<BattleController>.Instance.ShipStim, false);
        ExecuteEvents.Execute(base.gameObject, null, delegate (IInvulnerable x, BaseEventData y)
        {
            x.ExitInvulnerable();
        });
        ExecuteEvents.Execute(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyGameObject, null, delegate (IInvulnerable x, BaseEventData y)
        {
            x.ExitInvulnerable();
        });
    }

    /// <summary>
    /// Moves the boss over totalT = 4 seconds along a Bezier curve from its position to the next
    /// stage's origin offset by -29 on z. The control point is the midpoint raised 100 units. At 60
    /// fps each frame adds about 0.0042 to ratio, so the arc takes roughly 240 frames.
    /// </summary>
    private IEnumerator JumpCoroutine()
    {
        GetComponentInChildren<Animator>().Play("Jump");
        SingleInstance<BattleController>.Instance.PassStageDirectly();
        focusPropCinematic.OnCameraFocused.RemoveListener(StartBreakTielian);
        float ratio = 0f;
        float totalT = 4f;
        Vector3 orgPos = transform.position;
        Vector3 nextPos = nextStage.transform.position + new Vector3(0f, 0f, -29f);
        bool hasDuang = false;
        while (ratio < 1f)
        {
            // Landing effect and Land animation fire once, on the first frame with ratio above
            // 0.99, and only when fallDownFx_Huge is assigned.
            if (ratio > 0.99f && !hasDuang && fallDownFx_Huge != null)
            {
                Vector3 landingPos = transform.position;
                landingPos.y = 0.1f;
                if (landingFX != null)
                {
                    UnityEngine.Object.Instantiate(landingFX, landingPos, landingFX.transform.rotation);
                }
                GetComponentInChildren<Animator>().Play("Land");
                hasDuang = true;
            }
            // Advancing by frame time makes the arc last totalT seconds whatever the frame rate.
            ratio += Time.deltaTime / totalT;
            base.gameObject.transform.position = BezierCurve.GetPoint(orgPos, (nextPos - orgPos) / 2f + orgPos + Vector3.up * 100f, nextPos, ratio);
            yield return null;
        }
        // Listeners run while the boss and hero are still invulnerable.
        if (HeavyZDamagableLogic.OnHeavezJumpedToNextPhase != null)
        {
            HeavyZDamagableLogic.OnHeavezJumpedToNextPhase(this);
        }
        GetComponent<HeavyZLogic>().LandSoundEffect();
        SingleInstance<PinballUtility>.Instance.CameraShake(1f, 2f, 50f, 0, false);
        heavyZRageLevel = 1;
        SingleInstance<BattleController>.Instance.forbidStrategy = false;
        GetComponent<ZombieLogic>().Alert(SingleInstance<BattleController>.Instance.ShipStim, false);
        ExecuteEvents.Execute(base.gameObject, null, delegate (IInvulnerable x, BaseEventData y)
        {
            x.ExitInvulnerable();
        });
        ExecuteEvents.Execute(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyGameObject, null, delegate (IInvulnerable x, BaseEventData y)
        {
            x.ExitInvulnerable();
        });
        // Cleared last, so damage and death stay ignored through every landing step above.
        this.isJumping = false;
    }

    /// <summary>
    /// Ignored mid-jump. While smashing ground the hit becomes a counter with multiplied damage.
    /// The base applies the damage with FX on, then the spell caster receives the same possibly
    /// modified data.
    /// </summary>
    public override void OnApplyDamage(CalculatedDamageData damageData, bool showDamageFx = true)
    {
        if (isJumping)
        {
            return;
        }
        if (this.spellCaster.isSmashingGround)
        {
            damageData.isCounter = true;
            damageData.damage *= this.smashGroundCounterAttackDamageMultiplier;
        }
        base.OnApplyDamage(damageData, true);
        this.spellCaster.HandleOnTakeDamage(damageData);
    }

    /// <summary>
    /// Ignored mid-jump. The current stage is set to auto-win before base.OnDeath runs. Clean-up
    /// follows: child spawners are deactivated, including inactive ones; every other alive zombie
    /// gets IDeath; active ice mages are killed; lasers are hidden and the receiver stopped. The
    /// death cinematic runs only in adventure mode when the caster is not TooCloseToShip.
    /// </summary>
    public override void OnDeath(int _deadWay = 0, bool random = true)
    {
        if (isJumping)
        {
            return;
        }
        SingleInstance<BattleController>.Instance.CurrentStage.autoWinBattle = true;
        base.OnDeath(_deadWay, random);
        ExecuteEvents.Execute(base.gameObject, null, delegate (IFaintable x, BaseEventData y)
        {
            x.ExitFaint();
        });
        ExecuteEvents.Execute(base.gameObject, null, delegate (IEffectable x, BaseEventData y)
        {
            x.KillAll();
        });
        ZombieSpawnerLogic[] childSpawners = GetComponentsInChildren<ZombieSpawnerLogic>(true);
        foreach (ZombieSpawnerLogic zombieSpawnerLogic in childSpawners)
        {
            zombieSpawnerLogic.gameObject.SetActive(false);
        }
        foreach (GameObject zombie in SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies)
        {
            if (!(zombie == base.gameObject))
            {
                ExecuteEvents.Execute(zombie, null, delegate (IDeath x, BaseEventData y)
                {
                    x.OnDeath(0, true);
                });
            }
        }
        List<GameObject> iceMages = this.spellCaster.iceMages;
        int count = iceMages.Count;
        for (int j = 0; j < count; j++)
        {
            GameObject iceMage = iceMages[j];
            // Destroyed or inactive mage entries are skipped.
            if (iceMage != null && iceMage.activeInHierarchy)
            {
                ExecuteEvents.Execute(iceMage, null, delegate (DamagableZombieLogic x, BaseEventData y)
                {
                    x.OnDeath(0, true);
                });
            }
        }
        foreach (GameObject laser in this.spellCaster.lasers)
        {
            laser.SetActive(false);
        }
        this.spellCaster.laserReceiver.Stop();
        if (!this.spellCaster.TooCloseToShip && SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.adventure)
        {
            StartCoroutine(DeathFocus());
        }
    }

    /// <summary>
    /// Holds the camera on the boss for 6 seconds, then releases it with Defocus(false).
    /// </summary>
    private IEnumerator DeathFocus()
    {
        focusPropCinematic.FocusOnThisObject();
        yield return new WaitForSeconds(6f);
        focusPropCinematic.Defocus(false);
    }

    public override void OnDisappear()
    {
        base.OnDisappear();
        if (SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.adventure)
        {
        }
    }

    /// <summary>
    /// heavy == 1 selects the stronger 1.5 shake and the huge dust effect; any other value uses the
    /// 1.0 shake and the normal effect. Both spawn below the spine with y pinned to 0.1.
    /// </summary>
    public void FallDownOnDeath(int heavy)
    {
        if (heavy == 1)
        {
            SingleInstance<PinballUtility>.Instance.CameraShake(0.5f, 1.5f, 30f, 0, false);
            Vector3 position = GetComponent<GenericCharacterBody>().spine.position;
            position.y = 0.1f;
            UnityEngine.Object.Instantiate(fallDownFx_Huge, position, fallDownFx_Huge.transform.rotation);
        }
        else
        {
            SingleInstance<PinballUtility>.Instance.CameraShake(0.5f, 1f, 30f, 0, false);
            Vector3 position = GetComponent<GenericCharacterBody>().spine.position;
            position.y = 0.1f;
            UnityEngine.Object.Instantiate(fallDownFx_Normal, position, fallDownFx_Huge.transform.rotation);
        }
    }
}
