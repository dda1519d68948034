using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;

/// <summary>
/// Melee attacker for enemy units; it charges a player target in range and otherwise attacks in
/// place, with the hit applied on the animation event.
/// </summary>
public class BasicCharacterMeleeAttack : AbstracterCharacterAttackable
{
    public enum AttackWay
    {
        normal,
        charge,
    }

    public AudioClip[] sfx_melee_attack;
    public LayerMask specialSFXLayer;
    public AudioClip[] sfx_melee_attackOnSpecialLayer;

    // whether the character has charged
    protected bool hasCharged;
    // used to save the raycast result between the character and his target
    protected RaycastHit chargeRaycastHit;

	protected bool isCharging;

    #region Attack
    public float attackAreaRadius = 0.3f;
    #endregion // Attack

    #region Charge
    [Header("Charge")]
    public float chargeDistance = 3.5f;
    public float attackAnimDistanceBeforeReachAttackRange = 0.5f;
    public float chargeSpeedMultiplier = 5f;
    #endregion // Charge

    /// <summary>
    /// Values start at -99 so the first raycast, closest point refresh and charge are not delayed.
    /// </summary>
    protected float lastChargeRaycastTime = -99f;
    protected float rayCastInterval = 0.5f;
    protected float lastUpdateClosetPointTime = -99f;
    protected float updateClosetPointInterval = 1f;

    private float lastChargeTime = -99f;


    protected IFlipperHittable flipperHittable;

    protected IMovable movable;
    protected IPathMovable pathMovable;
    protected IFaintable faintable;
    protected IStimulatable stimulatable;
    protected ICrawl crawl;
    protected ISpellCaster spellCaster;

    /// <summary>
    /// Fixed buffer for OverlapSphereNonAlloc; any hits past 20 in one swing are ignored.
    /// </summary>
    protected Collider[] damagableTargetsInAttackArea;

    protected CustomAttribute attribute_Damage;
    protected CustomAttribute attribute_AttackInterval;
    protected CustomAttribute attribute_AttackRange;

    protected bool hasSetTarget = false;


    public override int Damage
    {
        get
        {
            if (attribute_Damage == null)
            {
                // The Character instance may not exist yet at Awake, so the attribute is fetched
                // lazily and cached on first success.
                if (characterRef.GetClassInstance() != null)
                { // Attribute of instance will be null at Awake
                    attribute_Damage = characterRef.GetClassInstance().GetAttribute((int)CharacterAttributeName.Attack);
                }
                else if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM))
                {
                    Debug.LogError("Failed to get character_Damage attribute: no character found");
                }
            }

            if (attribute_Damage == null)
            {
                // Fallback damage of 1 until the attribute is available.
                return 1;
            }

            return (int)attribute_Damage.CurrentValue;
        }
    }

    public override float AttackRange
    {
        get
        {
            if (attribute_AttackRange == null && characterRef.GetClassInstance() != null)
            {
                attribute_AttackRange = characterRef.GetClassInstance().GetAttribute((int)CharacterAttributeName.AttackRange);
            }

            if (attribute_AttackRange == null)
            {
                return 1f;
            }

            return attribute_AttackRange.CurrentValue;
        }
    }

    protected override float AttackInterval
    {
        get
        {
            if (attribute_AttackInterval == null)
            {
                if (characterRef.GetClassInstance() != null)
                { // Attribute of instance will be null at Awake
                    attribute_AttackInterval = characterRef.GetClassInstance().GetAttribute((int)CharacterAttributeName.AttackInterval);
                }
                else if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM))
                {
                    Debug.LogError("Failed to get character_MovementSpeed attribute: no character found");
                }
            }

            if (attribute_AttackInterval == null)
            {
                return 5f;
            }

            // Never below 0.2 s, so an attribute at zero or below cannot cause an attack every
            // frame.
            return Mathf.Max(0.2f, attribute_AttackInterval.CurrentValue);
        }
    }



    public override bool IsAttackable
    {
        get
        {
            // Every one of these components is dereferenced except spellCaster, so faintable,
            // stimulatable and crawl must be present on the object.
            return isActivated
            && !isConfused
            && isAttackable
            && !SingleInstance<BattleController>.Instance.PauseZombieBehavior
            && !faintable.InFaint
            && !stimulatable.IsStimulated
            && !crawl.isCrawling
            && (spellCaster == null || !spellCaster.isCastingSpell);
        }
        set
        {
            isAttackable = value;
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        hasCharged = false;
        isCharging = false;

        hasSetTarget = false;
    }

    protected override void Awake()
    {
        base.Awake();

        damagableTargetsInAttackArea = new Collider[20];

        flipperHittable = gameObject.GetComponent<IFlipperHittable>();

        movable = GetComponent<IMovable>();
        pathMovable = GetComponent<IPathMovable>();
        faintable = GetComponent<IFaintable>();
        stimulatable = GetComponent<IStimulatable>();
        crawl = GetComponent<ICrawl>();
        spellCaster = GetComponent<ISpellCaster>();
    }

	protected override void Update()
	{
        if (!IsAttackable)
        {
            if (isAttacking)
            {
                StopAttack();
            }
            return;
        }

        if (!IsTargetAttackable(attackTarget))
        {
            if (gameObject.HasLayer(GlobalSettings.enemyLayer))
            {
                // Enemies with no valid target head for ShipStim once the stage phase is 2 or
                // more, or once they have ever had a target; earlier they stay idle.
                if (SingleInstance<BattleController>.Instance.CurrentStage.CurrentPhase >= 2 || hasSetTarget)
                {
                    SetAttackTarget(SingleInstance<BattleController>.Instance.ShipStim);
                }
                else
                {
                    SetAttackTarget(null);
                }   
            }
            else
            {
                SetAttackTarget(null);
            }
            
        }
        else
        {
            // Remembers that a target was once set, which switches the fallback above to ShipStim.
            hasSetTarget = true;

            CalculateDistance(attackTarget);

            // Charging is checked first; the isAttacking flag set by either coroutine blocks both
            // checks until the swing ends.
            if (CanCharge())
            {
                StartCoroutine(ChargeCoroutine());
            }
            else if (CanMeleeAttack())
            {
                StartCoroutine(MeleeAttackCoroutine());
            }

            // The closest point costs a collider query, so it is refreshed at most once per
            // second.
            if (Time.time - lastUpdateClosetPointTime > updateClosetPointInterval)
            {
                lastUpdateClosetPointTime = Time.time;
                closetPointAroundTarget = GetClosetPositionNearTarget(AttackTarget);
            }
        }
    }

	/// <summary>
	/// Judge whether this character can charge his target. If the function returns true, the enemy will charge the character at once.
   /// The character can charge his target if and only if:
   /// 1. He cannot be in attack animation or charge animation
   /// 2. The distance to the target is between chargeDistance and attackDistance.
   /// 3. The target is a player (which means when the ship attack a zombie the zombie should not charge the ship)
   /// 4. There is no obstacle along the path between character and target.
	/// </summary>
	/// <returns><c>true</c>, if this character can charge, <c>false</c> otherwise.</returns>
	public bool CanCharge()
	{
		// A fixed 5 second gap is kept between charges, separate from the attack cooldown.
		if (isAttacking || isCharging || Time.time - lastChargeTime < 5.0f)
		{
			return false;
		}

        // Only player-tagged targets between AttackRange and chargeDistance are charged, and the
        // raycast runs at most every 0.5 s.
        if (distanceToTarget < chargeDistance && distanceToTarget > AttackRange && attackTarget.CompareTag(GlobalSettings.tag_player) && Time.time - lastChargeRaycastTime > rayCastInterval)
        {
            lastChargeRaycastTime = Time.time;
            Vector3 direction = (GetClosetPositionNearTarget(attackTarget) - transform.position).normalized;
            // Cast from 0.5 up, at length chargeDistance - 0.5 but never under 0.75; for example
            // 3.5 gives 3.0.
            bool isHitCast = Physics.Raycast(transform.position + Vector3.up * 0.5f, direction, out chargeRaycastHit, Mathf.Max(chargeDistance - 0.5f, 0.75f), (int)movable.UnwalkableLayer);  
            if (!isHitCast) // if no hit, zombie can charge
            {
                return true;
            }
            else
            {
                // A hit on the player itself still counts as a clear path.
                if (chargeRaycastHit.collider.tag.CompareTo(GlobalSettings.tag_player) == 0)
                {
                    return true;
                }
            }
        }
        return false;
	}

    /// <summary>
    /// The coroutine to play the charge animation.
    /// </summary>
    /// <returns>The coroutine.</returns>
    protected IEnumerator ChargeCoroutine()
    {
		lastChargeTime = Time.time;
		isAttacking = true;
		isCharging = true;

		ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimPrepareAttack(0f, (int)AttackWay.normal));
		
		movable.SetDestination(AttackTarget.transform);
		// Flattens the unit to y = 0 before moving.
		Vector3 tempPos = transform.position;
		tempPos.y = 0;
		transform.position = tempPos;

        // acceleration
        yield return new WaitUntil(() =>
        {
            if (!isCharging || !IsAttackable || !isAttacking)
            {
                return true;
            }

            movable.RotateTo(movable.CurrentDestination, 1f);
            Vector3 moveAxis = (movable.CurrentDestination - transform.position).normalized;
            movable.Move(moveAxis, chargeSpeedMultiplier);
            // The swing starts 0.5 units before real range so the hit frame lands about when the
            // target is reached.
            if (distanceToTarget <= AttackRange + attackAnimDistanceBeforeReachAttackRange)
            {
                currentDamageMultiplier = 1f;

				lastAttackTime = Time.time;
				ExecuteEvents.Execute<CharacterAnim>(gameObject, null,  (x, y) => x.OnAnimAttack(1.0f, AttackInterval));
                // Ending the charge lets WaitUntil return next frame; isAttacking stays true until
                // OnAttackAnimHit clears it.
                isCharging = false;
            }
            return false;
        });

		isCharging = false;
		hasCharged = false;
    }

    public override void StopAttack()
    {
        base.StopAttack();

		isCharging = false;

        // Sent through ExecuteEvents so a missing IFlipperHittable is harmless.
        ExecuteEvents.Execute<IFlipperHittable>(gameObject, null, (x, y) => x.ToggleIgnoreFlipperHit(false));
    }

    /// <summary>
    /// Judge whether this character can attack his target. The conditions of his attacking his target are:
    /// 1. He cannot be in attack or charge animation.
    /// 2. He cannot be in cool down time.
    /// 3. The distance to target is less than his attack range.
    /// </summary>
    /// <returns><c>true</c>, if this character can attack, <c>false</c> otherwise.</returns>
    /// <remarks>
    /// If he meet the conditions the character will prepare to attack. He will perform a play the attack animation
    /// after a few seconds.
    /// </remarks>
    public bool CanMeleeAttack()
    {
        // Melee needs no cooldown, no attack already running, and the target within AttackRange.
        if (!isAttacking && !InCoolDown && distanceToTarget <= AttackRange)
        {
            return true;
        }
        return false;
    }

    protected virtual IEnumerator MeleeAttackCoroutine()
	{
		isAttacking = true;
		
		Vector3 tempPos = transform.position;
		tempPos.y = 0;
		transform.position = tempPos;

		yield return new WaitUntil(()=>
		{
			if (!IsAttackable || !isAttacking || attackTarget == null)
			{
				return true;
			}

			// The swing starts only once RotateTo reports the unit is facing the target; until
			// then it keeps turning each frame.
			if (movable.RotateTo(attackTarget.transform.position, 2f))
			{
				currentDamageMultiplier = 1f;

				lastAttackTime = Time.time;
				ExecuteEvents.Execute<CharacterAnim>(gameObject, null,  (x, y) => x.OnAnimAttack(0f, AttackInterval));
				return true;
			}
			return false;
		});
	}

	protected override Vector3 GetClosetPositionNearTarget(GameObject target)
	{
		if (target != null)
		{
			Collider collider = target.GetComponent<Collider>();
			if (collider != null)
			{
				// Using the closest collider point lets large targets be hit from their edge
				// rather than their centre.
				return CustomPhysics.GetClosetPointOnCollider(collider, transform.position);
			}
			else
			{
				return target.transform.position;
			}
		}

		return transform.position;
	}

    /// <summary>
    /// Judge whether this character is in cool down
    /// If he's in cool down he cannot attack his target.
    /// </summary>
    /// <returns><c>true</c>, if the character is in cool down, <c>false</c> otherwise.</returns>
    protected override bool InCoolDown
    {
        get
        {
            float timeSinceLastAttack = Time.time - lastAttackTime;

            return timeSinceLastAttack < AttackInterval;
        }
    }

    /// <summary>
    /// Run when the character's attack animation is tagged as hit, do the following:
    /// 1. Check if there is any damagable target in attackArea;
    /// 2. For each damagable target applies the attack.
    /// </summary>
    public override void OnAttackAnimHit()
	{
		// Clearing the flag here lets Update start the next charge or melee; it is the main place
		// the attack ends.
		isAttacking = false;
		int damagableCount = CheckAttackableTargetsInAttackArea();
        bool hasHitTargetOnSpecialLayer = false;
        if (damagableCount > 0)
        {
            for (int i = 0; i < damagableCount; i++)
            {
                ApplyDamageToTarget(damagableTargetsInAttackArea[i].gameObject);
                // The layer index is turned into a bit mask to test it against specialSFXLayer.
                if (CustomMethods.HasLayer(1 << damagableTargetsInAttackArea[i].gameObject.layer, specialSFXLayer))
                {
                    hasHitTargetOnSpecialLayer = true;
                }
            }
        }

        if (m_Audio != null)
        {
            if (hasHitTargetOnSpecialLayer)
            {
                AudioManager.PlayAudio(m_Audio, sfx_melee_attackOnSpecialLayer);
            }
            else
            {
                AudioManager.PlayAudio(m_Audio, sfx_melee_attack);
            }
        }

        // At the time after animation attack, the ignore flipper effect shoud be deactivate
        if (flipperHittable != null)
		{
			flipperHittable.ToggleIgnoreFlipperHit(false);
		}
    }

    protected virtual void ApplyDamageToTarget(GameObject target)
    {

        if (ExecuteEvents.CanHandleEvent<IAttributeContainerReference<Character>>(target))
        {
            // Targets with a Character go through DamageCalculator; others take the flat Damage
            // value.
            Character targetChara = target.GetComponent<IAttributeContainerReference<Character>>().GetClassInstance();
            CalculatedDamageData damageData = DamageCalculator.Calculate(characterRef.GetClassInstance(), targetChara, currentDamageMultiplier, gameObject);
            ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) => x.OnApplyDamage(damageData));
        }
        else
        {
            CalculatedDamageData damageData = new CalculatedDamageData(Mathf.CeilToInt(Damage), Relation.none, false, gameObject);
            ExecuteEvents.Execute<IOnAppyDamage>(target.gameObject, null, (x, y) => x.OnApplyDamage(damageData));
        }

    }

    /// <summary>
    /// Checks if there is attackable target in attackArea.
    /// </summary>
    /// <returns>The number of attackable targets in the attackArea.</returns>
    protected virtual int CheckAttackableTargetsInAttackArea()
	{
        // Check targets inside a volume
        Vector3 overlapCenter = transform.position + transform.forward * AttackRange;

		int damagableTargetsCount = Physics.OverlapSphereNonAlloc(overlapCenter, attackAreaRadius, damagableTargetsInAttackArea, attackableLayer);

		return damagableTargetsCount;
    }

	/// <summary>
	/// Set the specified target as attack target of this character.
	/// </summary>
	/// <returns><c>true</c>, if attack target was set, <c>false</c> otherwise.</returns>
	/// <param name="target">Target.</param>
	public override bool SetAttackTarget(GameObject target)
    {
		base.SetAttackTarget(target);

		if (target == null)
		{
            // A cleared target restores isAttackable only for a unit that has had a target before.
            if (hasSetTarget)
            {
                isAttackable = true;
            }

            // A huge distance stops range and charge checks passing until a new distance is
            // computed.
            distanceToTarget = 999999;

			movable.ClearDestination();

			return true;
		}
		else if (IsTargetAttackable(target))
		{
			closetPointAroundTarget = GetClosetPositionNearTarget(target);
			CalculateDistance(target);

            // Moves straight to the target only when no path is being followed, so a path already
            // set is kept.
            if (pathMovable == null || pathMovable.CurrentPath == null)
            {
                movable.SetDestination(target.transform);
            }

			return true;
		}

		// A target that fails the checks is dropped, but the cached components from the base call
		// stay set.
		attackTarget = null;
		return false;
	}
}
