/*
 * Charms an ordinary enemy zombie so that it fights its own side for a while. CanCharmTarget
 * screens the target. Start strips the target's other effects, adds attack when the degree is
 * above 1, makes it immune to the ball but open to zombie damage, attaches a StimulatorLogic,
 * moves it to the Character layer and spawns an effect that Update keeps on top of it. Update
 * retargets the zombie and counts the timer down, and Die reverses each change Start made. A
 * permanent charm never times out: it drains the target's health every few seconds and sends it a
 * death event when the charm ends.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BattleEffectCharm : BattleEffect
{
	private EffectableObjectColorMod tintColorMod;
	private IEffectable targetEffectable;
	private IAttackable targetAttackable;
	private Character targetCharacter;
	private BattleEffect.BasicParam effect_accelerateParam;
	/// <summary>
	/// Layer the target had before Start moved it to the Character layer; Die writes it back.
	/// </summary>
	private int initLayer;
	private LayerMask initAttackLayermask;
	private LevelLogic currentStage;

    #region fx
    /// <summary>
    /// Shared by every charm instance and loaded by the first constructor that finds them null.
    /// ClearReference on any instance empties them for all, so the next constructor loads them
    /// again.
    /// </summary>
    private static GameObject fx_prefab;
    private static GameObject fx_finish_prefab;
    private GameObject fx_instance;
    /// <summary>
    /// Offset from the target's pivot to the top of its physics bounds, so the effect keeps riding
    /// on top as the target moves.
    /// </summary>
    private Vector3 fx_positionOffset;
    #endregion

    private Animator targetAnim;
    private AttributeModifier atkModifier;
    private AttributeModifier animSpeedModifier;

    /// <summary>
    /// Seconds the target lies down when a timed charm ends, and seconds between self-damage ticks
    /// of a permanent charm.
    /// </summary>
    private int knockDownDuration = 4, permanentCharmSelfDamage_interval = 3;

    /*
     * isPermanentCharm: If charm is not a scheduled one, it will cost some HP to target, targets will die if HP <= 0
     *                      1.In the Update(), calculates the self-damage for isPermanentCharm
     *                      2.During Die()
     */
    public bool isPermanentCharm;
    /// <summary>
    /// Built on the first tick and reused afterwards; Die zeroes its damage so the next permanent
    /// charm measures its own target's MaxHP.
    /// </summary>
    private CalculatedDamageData permanentCharmSelfDamage;

    public BattleEffectCharm(Character _sender)
	{
		attribute.name = BattleEffectName.charm;
		attribute.element = ElementType.None;
		
		sender = _sender;
		
		genes = BattleEffectGenre.debuff;
		durationFade = true;
		maxStackLevel = 1;
		
		tintColorMod = new EffectableObjectColorMod("be_attackAlly", true, Color.magenta, false, Color.white);
		tintColorMod.priority = 10;
		
		// Parameters of the accelerate effect that OnBallHit gives the target when the player's
		// ball strikes it.
		effect_accelerateParam = new BasicParam(5, 1.5f, false);

        if (fx_prefab == null)
        {
            fx_prefab = Resources.Load<GameObject>("Prefabs/Particles/Particle_Zombie_Charmed");
        }
        if (fx_finish_prefab == null)
        {
            fx_finish_prefab = Resources.Load<GameObject>("Prefabs/Particles/Particle_Zombie_CharmFinished");
        }

        // Its value is filled from param.initDegree in Start, and only when that degree is above
        // 1.
        atkModifier.algorithmType = AttributeModifierAlgorithmType.Addition;
        atkModifier.level = 2;

        // Attached to the target's animator in Start; the same instance is removed in Die.
        animSpeedModifier = new AttributeModifier(1.5f, AttributeModifierAlgorithmType.LinearMultiplication);
    }

    public override void ClearReference()
    {
        base.ClearReference();
        fx_prefab = null;
        fx_finish_prefab = null;
    }

    /// <summary>
    /// Returns true only for an active, zombie-tagged object on the enemy layer that has an
    /// IEffectable, is not immune to all effects, has a ZombieLogic, is neither a group leader nor
    /// a boss, and whose zombieName is one of the listed names. Each stage runs only if the
    /// previous ones left result true, so no later stage can undo a failure. A charmed zombie sits
    /// on the Character layer, so it fails the layer test here.
    /// </summary>
    public static bool CanCharmTarget(GameObject target)
    {
        bool result = false;
        if (target != null && target.activeSelf &&
            CustomMethods.HasLayer(target, GlobalSettings.enemyLayer) &&
            target.CompareTag(GlobalSettings.tag_zombie))
        {
            // can be effected
            IEffectable effectable = target.GetComponent<IEffectable>();
            if(effectable != null)
            {
                result = true;
            }

            // can be effected, but has immunity
            if (result)
            {
                IEffectImmune immune = target.GetComponent<IEffectImmune>();
                if (immune != null && immune.ImmuneToAllEffects)
                {
                    result = false;
                }
            }

            // can be effected boss & other that cant be effected
            if (result)
            {
                ZombieLogic zombieLogic = target.GetComponent<ZombieLogic>();
                ZombieGroupLeader zombieGroupLeader = target.GetComponent<ZombieGroupLeader>();
                if (zombieLogic != null && zombieGroupLeader == null && zombieLogic.isBoss == false)
                {
                    if (zombieLogic.zombieName == "Farmer" ||
                        zombieLogic.zombieName == "Male" ||
                        zombieLogic.zombieName == "Boy" ||
                        zombieLogic.zombieName == "Ranger" ||
                        zombieLogic.zombieName == "Warrior01" ||
                        zombieLogic.zombieName == "IceMage" ||
                        zombieLogic.zombieName == "Summoner" ||
                        zombieLogic.zombieName == "Mole")
                    {
                        result = true;
                    }
                    else
                    {
                        result = false;
                    }
                }
                else
                {
                    result = false;
                }
            }
        }
        return result;
    }
    public override void Start(GameObject _target)
	{
		base.Start(_target);
		
		if (!isActive)
			return;

        // Checked before other effects are cleared, but the clearing below runs whether or not the
        // charm can take hold.
        bool canBeEffected = CanCharmTarget(target);
		
		// remove other effects
		targetEffectable = target.GetComponent<IEffectable>();
        if (targetEffectable != null)
        {
            // The predicate is false only for this charm, so it is the one effect kept out of
            // KillAll.
            targetEffectable.KillAll(delegate(BattleEffect input)
            {
                return !ReferenceEquals(input, this);
            });
        }

        if (!canBeEffected)
        {
            // Only the base teardown runs, and target is cleared after it, so nothing that Start
            // never changed gets undone.
            base.Die();
            target = null;
            return;
        }
		
		targetAttackable = target.GetComponent<IAttackable>();
		
		currentStage = SingleInstance<BattleController>.Instance.CurrentStage;
        // For a permanent charm, the first Update cuts any value above 3 seconds down to the
        // self-damage interval.
        timer = Duration;

		// Example: an initDegree of 3 adds an Addition modifier of 3 to both Attack and
		// ElementAttack. With a degree of 1 or below nothing is added, and targetCharacter stays
		// null, so Die removes nothing.
		if (param.initDegree > 1)
		{
			IAttributeContainerReference<Character> container = target.GetComponent<IAttributeContainerReference<Character>>();
			if (container != null)
			{
				targetCharacter = container.GetClassInstance();
				if (targetCharacter != null)
				{
                    atkModifier.value = param.initDegree;
					targetCharacter.GetAttribute(CharacterAttributeName.Attack).AddModifier(atkModifier);
					targetCharacter.GetAttribute(CharacterAttributeName.ElementAttack).AddModifier(atkModifier);
				}
			}
		}

		// change target behaviours
		DamagableZombieLogic damagableZombieLogic = target.GetComponent<DamagableZombieLogic>();
		// Swapped back in Die: while charmed, the target ignores the ball and can be hurt by
		// zombies.
		if (damagableZombieLogic != null)
		{
			damagableZombieLogic.canBeDamagedByBall = false;
			damagableZombieLogic.canBeDamagedByZombies = true;
		}

		StimulatorLogic attackNearbyZombieLogic = target.GetComponent<StimulatorLogic>();
		// A stimulator already on the target keeps its own settings and is only activated. Either
		// way, Die deactivates and destroys the component.
		if (attackNearbyZombieLogic == null)
		{
			attackNearbyZombieLogic = target.AddComponent<StimulatorLogic>();
			attackNearbyZombieLogic.targetLayer = GlobalSettings.enemyLayer;
            attackNearbyZombieLogic.broadcastStimulateRadius = 8;
            attackNearbyZombieLogic.broadcastStimulateInterval = 3;
            attackNearbyZombieLogic.stimulationType = StimulationType.Attack;
            attackNearbyZombieLogic.stimulatorZone = StimulatorLogic.StimulatorZone.Sphere;
            attackNearbyZombieLogic.showGizmos = false;
		}
		attackNearbyZombieLogic.Activate();

		// Off the enemy layer, this zombie is skipped by other charmed zombies' target search and
		// fails CanCharmTarget.
		initLayer = target.layer;
		target.layer = LayerMask.NameToLayer("Character");

        ExecuteEvents.Execute<CharacterAnimLogic>(target, null, delegate (CharacterAnimLogic x, BaseEventData y)
        {
            x.AddAnimatorSpeedModifier(animSpeedModifier);
        });

        ExecuteEvents.Execute<IChangeColorMod>(target, null, delegate (IChangeColorMod x, BaseEventData y)
        {
            x.PushColorChange(tintColorMod);
        });

        ExecuteEvents.Execute<ICharm>(target, null, delegate (ICharm x, BaseEventData y)
        {
            x.OnCharmStart();
        });

        // Movement is switched on and any spell in progress is finished, so the target can walk to
        // the zombie it attacks.
        ExecuteEvents.Execute<IMovable>(target, null, delegate (IMovable x, BaseEventData y)
        {
            x.IsMovable = true;
        });
        ExecuteEvents.Execute<ISpellCaster>(target, null, delegate (ISpellCaster x, BaseEventData y)
        {
            x.FinishCastSpell();
        });

        if (fx_prefab != null)
        {
            // Top of the target's physics bounds minus its pivot; Update adds this offset to the
            // target's position each frame.
            fx_positionOffset = ObjectPhysicScale.GetGameObjectPhysicTop(target) - target.transform.position;
            fx_instance = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_prefab, target.transform.position + fx_positionOffset, fx_prefab.transform.rotation, SingleInstance<BattleController>.Instance.CurrentStage.transform);
        }
    }

	/// <summary>
	/// Each frame, FindNearbyAttackTarget runs when the target can attack, the effect follows the
	/// target, and the timer counts down. What happens when the timer runs out depends on
	/// isPermanentCharm.
	/// </summary>
	public override void Update()
	{
		base.Update();
		
		if (targetAttackable != null)
		{
			FindNearbyAttackTarget();
		}

        if(fx_instance != null)
        {
            fx_instance.transform.position = target.transform.position + fx_positionOffset;
        }

        if (isPermanentCharm)
        {
            if (timer > permanentCharmSelfDamage_interval)
            {
                timer = permanentCharmSelfDamage_interval;
            }

            if (timer > 0)
            {
                timer -= Time.deltaTime;
            }
            else
            {
                // Computed once per charm: MaxHP 200 gives RoundToInt(200 × 0.03) = 6 silent
                // damage every 3 seconds, with the target as its own source, until Die resets it.
                if (permanentCharmSelfDamage.damage <= 0)
                {
                    permanentCharmSelfDamage.source = target;
                    permanentCharmSelfDamage.silent = true;
                    permanentCharmSelfDamage.damage = Mathf.RoundToInt(target.GetComponent<IHealth>().MaxHP * 0.03f);
                }

                timer = permanentCharmSelfDamage_interval;

                ExecuteEvents.Execute<IOnAppyDamage>(target, null, delegate (IOnAppyDamage y, BaseEventData z)
                {
                    y.OnApplyDamage(permanentCharmSelfDamage, true);
                });
            }
        }
		else if (timer > 0)
		{
			timer -= Time.deltaTime;
		}
		else
		{
            // A timed charm has expired: the target falls down for knockDownDuration seconds, and
            // Die then restores it.
            ExecuteEvents.Execute<IFaintable>(target, null, delegate (IFaintable x, BaseEventData y)
            {
                x.FallDown(knockDownDuration, false, true, FallDownAnimWay.random);
            });
			Die();
		}
	}

	/// <summary>
	/// Undoes Start in turn: layer, attack modifiers, attack target, stimulator, damage flags,
	/// tint, animator speed and looping effect, then plays the finish effect. Returns at once when
	/// target is null, which covers a Start that cleared target because the charm could not take
	/// hold.
	/// </summary>
	public override void Die()
	{
        if (target == null)
            return;
        
		target.layer = initLayer;
		maxStackLevel = 1;
		canBePurged = true;

        permanentCharmSelfDamage.damage = 0;

		if (targetCharacter != null)
		{
			targetCharacter.GetAttribute(CharacterAttributeName.Attack).RemoveModifier(atkModifier);
			targetCharacter.GetAttribute(CharacterAttributeName.ElementAttack).RemoveModifier(atkModifier);
		}
		
		// Drops the target chosen by FindNearbyAttackTarget, so the zombie stops attacking its own
		// side.
		if (targetAttackable != null)
		{
			targetAttackable.SetAttackTarget(null);
		}

		StimulatorLogic attackNearbyZombieLogic = target.GetComponent<StimulatorLogic>();
		if (attackNearbyZombieLogic != null)
		{
			attackNearbyZombieLogic.Deactivate();
			GameObject.Destroy(attackNearbyZombieLogic);
		}

		DamagableZombieLogic damagableZombieLogic = target.GetComponent<DamagableZombieLogic>();
		if (damagableZombieLogic != null)
		{
			damagableZombieLogic.canBeDamagedByBall = true;
			damagableZombieLogic.canBeDamagedByZombies = false;
		}

        ExecuteEvents.Execute<IChangeColorMod>(target, null, delegate (IChangeColorMod x, BaseEventData y)
        {
            x.RemoveColorChange(tintColorMod.name);
        });

        ExecuteEvents.Execute<ICharm>(target, null, delegate (ICharm x, BaseEventData y)
        {
            x.OnCharmFinished();
        });

        ExecuteEvents.Execute<CharacterAnimLogic>(target, null, delegate (CharacterAnimLogic x, BaseEventData y)
        {
            x.RemoveAnimatorSpeedModifier(animSpeedModifier);
        });

        if (fx_instance != null)
        {
            SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(fx_instance);
            fx_instance = null;
        }

        // The finish effect is spawned with no parent and is not kept, unlike the looping one
        // parented to the stage.
        if (fx_finish_prefab != null)
        {
            fx_positionOffset = ObjectPhysicScale.GetGameObjectPhysicTop(target) - target.transform.position;
            SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_finish_prefab, target.transform.position + fx_positionOffset, fx_finish_prefab.transform.rotation, null);
        }

        // The flag is cleared before the death event is sent, so running Die again cannot send it
        // a second time.
        if (isPermanentCharm)
        {
            isPermanentCharm = false;

            ExecuteEvents.Execute<IDeath>(target, null, delegate (IDeath x, BaseEventData y)
            {
                x.OnDeath(0, true);
            });
        }

        base.Die();
	}

    /// <summary>
    /// Each extra stack extends the remaining time by a full Duration; for a permanent charm, the
    /// next Update clamps it back to 3 seconds.
    /// </summary>
    public override void AddStack(int level = 1)
    {
        base.AddStack(level);

        timer += Duration;
    }

    /// <summary>
    /// Only a ball tagged as the player gives the target an accelerate effect. The effect is built
    /// from the constructor's parameters and credited to the current hero.
    /// </summary>
    public override void OnBallHit(Collider ball, Vector3 position)
    {
        base.OnBallHit(ball, position);

        if (ball.gameObject.CompareTag(GlobalSettings.tag_player) && targetEffectable != null)
        {
            BattleEffect accBe = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.accelerate, effect_accelerateParam, Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);
            targetEffectable.Add(accBe, false);
        }
    }

    /// <summary>
    /// Keeps the current attack target while it is still on the enemy layer. Otherwise it scans
    /// alivedZombies by squared distance and picks the closest active enemy-layer zombie other than
    /// the target; the 1e9 start accepts any zombie within about 31,623 units. With no candidate,
    /// the attack target stays null.
    /// </summary>
    private void FindNearbyAttackTarget()
	{
		if (targetAttackable.AttackTarget == null ||
			CustomMethods.HasLayer(targetAttackable.AttackTarget, GlobalSettings.enemyLayer) == false)
		{
			targetAttackable.SetAttackTarget(null);
			float closetDistanceSqr = 1e9f;
			GameObject closetEnemy = null;

			if (currentStage != null && currentStage.alivedZombies.Count > 0)
			{
				for (int i = 0; i < currentStage.alivedZombies.Count; ++i)
				{
					GameObject zombie = currentStage.alivedZombies[i];
					if (zombie != target && zombie != null && zombie.activeSelf && CustomMethods.HasLayer(zombie, GlobalSettings.enemyLayer))
					{
						float distanceSqr = Vector3.SqrMagnitude(zombie.transform.position - target.transform.position);
						if (distanceSqr < closetDistanceSqr)
						{
							closetDistanceSqr = distanceSqr;
							closetEnemy = zombie;
						}
					}
				}

                if (closetEnemy != null)
                {
                    targetAttackable.SetAttackTarget(closetEnemy);
                }
			}
		}
	}
}
