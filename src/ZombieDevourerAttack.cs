/*
 * Drives the devourer's ranged attack. Each frame Update checks that it may attack, switches to
 * the ship when the current target is not attackable, faces the target and calls SpitSkull when
 * the range check passes. It then sets the attack-interval multiplier from the rage level.
 * SpitSkull only starts an animation; the skulls are fired later, when the animation's hit event
 * calls OnAttackAnimHit. That runs ShootAmmo for a single fan, or the ShootBulletAround volley at
 * rage level 2. The shared isAttacking flag spans these steps and keeps a new attack from starting
 * before the last one has fired.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;

public class ZombieDevourerAttack : BasicCharacterRangeAttack {
    [Header("Sound Effects")]
    public AudioClip sfx_SpitSkeletons;
    #region private
    /// <summary>
    /// Supplies the food state that gates IsAttackable, the stomach room that sets the fan size and
    /// the growth progress that scales launch force.
    /// </summary>
    private ZombieDevourerSpellCaster devourerSpellCaster;
    private GenericCharacterBody characterBody;
    private IHealth health;
    /// <summary>
    /// Read without null checks in Update, SpitSkull, OnAttackAnimHit and both firing methods, so
    /// the GameObject needs a component implementing IEnragable.
    /// </summary>
    private IEnragable enrable = null;
    /// <summary>
    /// Rewritten by each ShootAmmo call; after normalising, its y is replaced with shootAmmoHeight,
    /// so it is not unit length.
    /// </summary>
    private Vector3 directionToTarget = Vector3.zero;
    #endregion
    #region devouerAttack
    [Header("Devourer Attack")]
    // Ammo
	public float shootAmmoInterval = 0.1f;              // ammo interval between each ammo of shootOneTime
    public float validMeleeAttackAreaRadius = 2f;       // melee attack area         
    public float meleeModeAttackSpeedMultiplier = 5f;        // speed of attack speed multiplier during melee mode   
    public float shootAmmoForce = 200;                  // velocity of ammo
    public float shootAmmoHeight = 1f;                  // the height to spawn ammo
    public float shootAmmoAngleDiff = 60f;              // bullet fire to the direction of target with this angle difference
    public int minAmmoNum = 1;                          // min ammo number for each attack
    public int maxAmmoNum = 6;                          // max ammo number for each attack
    #endregion
    #region Rage State 1
    [Header("Enrage lvl 1")]
    // attack
    public float state_1_AttackIntervalMultiplier = 0.7f;
    #endregion
    #region Rage State 2
    [Header("Enrage lvl 2")]
    public float state_2_ShootAmmoInterval = 0.2f;      // ammo interval between each ammo of shootOneTime

    public float state_2_AttackIntervalMultiplier = 0.5f;
    /// <summary>
    /// Skull count for a rage-level-2 volley. With the defaults, 10 skulls at 0.2 s span about 2 s,
    /// because the coroutine also waits after the last skull.
    /// </summary>
    public int state_2_AmmoNum = 10;
    #endregion
    #region implemented abstract members
    protected override void Awake()
    {
        base.Awake();
        this.characterBody = this.gameObject.GetComponent<GenericCharacterBody>();
        this.devourerSpellCaster = this.GetComponent<ZombieDevourerSpellCaster>();
        this.enrable = this.GetComponent<IEnragable>();
        // m_Audio plays the spit sound in OnAttackAnimHit and ShootBulletAround.
        this.m_Audio = this.GetComponent<AudioSource>();
    }

    protected override void Update()
    {
        // Returning here also skips the rage multiplier update at the end, so the interval
        // multiplier keeps its last value while attacking is blocked.
        if(!this.IsAttackable)
        {
            if(this.isAttacking)
            {
                this.StopAttack();
            }
            return;
        }

        if (!IsTargetAttackable(this.attackTarget))
        {
            // change to attack the ship
            this.SetAttackTarget(SingleInstance<BattleController>.Instance.ShipStim);
        }
        else
        {
            // look at target target
            this.movable.RotateTo(this.attackTarget.transform.position, 1);

            // calculate distance
            CalculateDistance(this.AttackTarget); 

            //attack
            if (this.CanRangeAttacK() && !this.isAttacking)
            {
                // Guarded by !isAttacking, which stays true from SpitSkull until the hit event has
                // finished firing, so only one attack is in flight at a time.
                SpitSkull();
            }
        }

        // enrage
        if (this.enrable.CurrentRageLevel == 1)
        {
            // With the defaults, level 1 gives 0.7 and level 2 gives 0.5; any other level resets
            // the multiplier to 1.
            this.attackIntervalMultiplier = state_1_AttackIntervalMultiplier;
        }
        else if (this.enrable.CurrentRageLevel == 2)
        {
            this.attackIntervalMultiplier = state_2_AttackIntervalMultiplier;
        }
        else
        {
            this.attackIntervalMultiplier = 1;

        }
    }

    public override void SetActive(bool active)
    {
        base.SetActive(active);

        if(active)
        {
            // Each activation resets the ammo count to minAmmoNum and falls back to the ship when
            // no target is set yet.
            this.CurrentAmmoNumForEachShoot = this.minAmmoNum;

            if(this.AttackTarget == null)
            {
                SetAttackTarget(SingleInstance<BattleController>.Instance.ShipStim);
            }
        }
        else
        {
            // Also stops a running ShootBulletAround volley.
            StopAllCoroutines();
        }
    }

    public override bool IsAttackable
    {
        get
        {
            // Attacking is refused while the spell caster is heading to or eating food, on top of
            // whatever the base class requires.
            return base.IsAttackable
                && !this.devourerSpellCaster.IsApproachingToFood
                && !this.devourerSpellCaster.IsEatingFood;
        }
        set
        {
            // The setter writes straight through; the food conditions apply only when the value is
            // read.
            base.IsAttackable = value;
        }
    }
    #endregion
    #region public
    public void SpitSkull()
    {
        this.isAttacking = true;
        this.currentDamageMultiplier = 1f;
        this.lastAttackTime = Time.time;

        if (this.enrable.CurrentRageLevel < 2)
        {
            // Below rage level 2, Random.Range with int bounds excludes the upper bound and so
            // picks animation 0 or 1; from level 2 up, animation 2 is always used.
            this.gameObject.ExecuteEvents().Execute<CharacterAnim>((x, y) =>
            {
                // 1. play animation
                x.OnAnimAttack(UnityEngine.Random.Range(0, 2), AttackInterval);
            });
        }
        else
        {
            this.gameObject.ExecuteEvents().Execute<CharacterAnim>((x, y) =>
            {
                // 1. play animation
                x.OnAnimAttack(2, AttackInterval);
            });
        }
    }

    public override void OnRangedAttackChargeAnimStart() { }

    public override void OnRangedAttackPrepareAnimStart() { }

    /// <summary>
    /// Called on the animation's hit frame. Below level 2 the fan is fired and isAttacking is
    /// cleared at once. At level 2 isAttacking stays true until the coroutine ends, so Update
    /// starts no new attack during the volley.
    /// </summary>
    public override void OnAttackAnimHit()
    {
        if (this.enrable.CurrentRageLevel < 2)
        {
            // fire skull
            ShootAmmo();
            this.isAttacking = false;
            AudioManager.PlayAudio(m_Audio, sfx_SpitSkeletons);
        }
        else
        {
            StartCoroutine(ShootBulletAround());
        }
    }

    /// <summary>
    /// shoot ammo
    /// </summary>
    public override void ShootAmmo()
    {
        if (this.ammo == null)
        {
            return;
        }

        // One skull per unit of stomach room plus one, so room 2 gives 3 skulls; rage level 2
        // overrides this with state_2_AmmoNum.
        this.CurrentAmmoNumForEachShoot = this.devourerSpellCaster.CurrentStomachRoom + 1;
        if (this.enrable.CurrentRageLevel == 2)
        {
            this.CurrentAmmoNumForEachShoot = this.state_2_AmmoNum;
        }

        this.directionToTarget = (this.attackTarget.transform.position - this.transform.position).normalized;
        // move a bit upper
        this.directionToTarget.y = this.shootAmmoHeight;

        // shoot out multipul ammos
        var totalTheta = shootAmmoAngleDiff * 2;
        // Spreads skulls evenly inside plus or minus shootAmmoAngleDiff without reaching the
        // edges. With 60 and 3 skulls, theta is 120 / 4 = 30, and the yaw offsets below come out
        // as -30, 0 and 30.
        var theta = totalTheta / (CurrentAmmoNumForEachShoot + 1);
        for (int i = 0; i < this.CurrentAmmoNumForEachShoot; i++)
        {
            if (this.attackTarget != null)
            {
                // spawn skull
                Vector3 spawnPos = spawnAmmoTransform != null ? spawnAmmoTransform.position : this.transform.position + this.transform.forward * 0.5f;
                var skull = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(this.ammo, spawnPos);

                // bullet and force apply
                if (skull != null)
                {
                    // Random starting pitch about the X axis only.
                    skull.transform.rotation = Quaternion.Euler(UnityEngine.Random.Range(0, 360), 0, 0);
                    // The ammo tier follows the current rage level.
                    skull.ExecuteEvents().Execute<IEvolvable>((x, y) =>
                    {
                        x.SetTier(this.enrable.CurrentRageLevel);
                    });
                    var ammo = skull.GetComponent<IAmmo>();
                    ammo.SetOwner(this.characterRef.GetClassInstance());
                    ammo.SetAttackTarget(this.attackTarget);

                    // The aim point is the target position shifted along world X by the x of a
                    // random point in the unit circle, so by -1 to 1 units.
                    Vector3 throwTarget = this.attackTarget.transform.position + (UnityEngine.Random.insideUnitCircle).x * Vector3.right;
                    ammo.MoveTo(throwTarget, this.throwSpeed, 10);

                    var rigidbody = skull.GetComponent<Rigidbody>();
                    if (rigidbody != null)
                    {
                        float spawnTheta = theta * (i + 1) - shootAmmoAngleDiff;
                        Vector3 force = Quaternion.Euler(0, spawnTheta, 0) * this.directionToTarget;
                        // Square root of growth progress, clamped to 1 to 1.5. Progress 0.25 gives
                        // 1, progress 2 gives about 1.41, and anything from 2.25 up gives 1.5.
                        float heightMultiplier = Mathf.Clamp(Mathf.Sqrt(this.devourerSpellCaster.GrowupProgress), 1f, 1.5f);
                        rigidbody.AddForce(force * this.shootAmmoForce * heightMultiplier, ForceMode.Impulse);
                    }
                }
            }
        }
    }


    /// <summary>
    /// Shoot bullet around
    /// </summary>
    /// <returns></returns>
    public IEnumerator ShootBulletAround()
    {
        // Without an ammo prefab the attack ends at once, so isAttacking does not block later
        // attacks.
        if (this.ammo == null)
        {
            this.isAttacking = false;
            yield break;
        }

        this.CurrentAmmoNumForEachShoot = this.state_2_AmmoNum;

        // The loop stops early once isAttacking turns false. The wait still runs when the target
        // is null, so the spacing of the volley is kept.
        for (int i = 0; i < this.CurrentAmmoNumForEachShoot && this.isAttacking; i++)
        {
            if (this.attackTarget != null)
            {
                // spawn skull
                Vector3 spawnPos = spawnAmmoTransform != null ? spawnAmmoTransform.position : this.transform.position + this.transform.forward * 0.5f;
                var skull = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(this.ammo, spawnPos);

                // bullet and force apply
                if (skull != null)
                {
                    skull.transform.rotation = Quaternion.Euler(UnityEngine.Random.Range(0, 360), 0, 0);
                    skull.ExecuteEvents().Execute<IEvolvable>((x, y) =>
                    {
                        x.SetTier(this.enrable.CurrentRageLevel);
                    });
                    var ammo = skull.GetComponent<IAmmo>();
                    ammo.SetOwner(this.characterRef.GetClassInstance());
                    ammo.SetAttackTarget(this.attackTarget);

                    // random position near zombie
                    Vector3 throwTarget = this.attackTarget.transform.position
                        + (UnityEngine.Random.insideUnitCircle).x * Vector3.right;
                    ammo.MoveTo(throwTarget, this.throwSpeed, 10);

                    // velocity
                    var rigidbody = skull.GetComponent<Rigidbody>();
                    if (rigidbody != null)
                    {
                        Vector3 spawnDirection = spawnAmmoTransform != null ? spawnAmmoTransform.forward : this.transform.forward;
                        // Each volley skull is pushed straight along the spawn point's forward at
                        // 1.5 times shootAmmoForce, instead of in a fan.
                        rigidbody.AddForce(spawnDirection * this.shootAmmoForce * 1.5f, ForceMode.Impulse);
                    }

                    // The sound plays once per skull, unlike the single sound of a fan shot.
                    AudioManager.PlayAudio(m_Audio, sfx_SpitSkeletons);
                }
            }
            yield return new WaitForSeconds(this.state_2_ShootAmmoInterval);
        }

        // Clearing the flag here lets Update start the next attack.
        this.isAttacking = false;
    }

	public virtual int CheckAttackableTargetsInAttackArea ()
	{
		// The default centre is one localScale.x ahead of the body; the left hand position
		// replaces it when the body has one.
		Vector3 attackCenter = this.transform.position + this.transform.forward * this.transform.localScale.x;;

		if (this.characterBody != null && this.characterBody.leftHand != null) {
			attackCenter = this.characterBody.leftHand.position;
		}

		// The non-alloc query writes colliders into the damagableTargetsInAttackArea buffer and
		// returns how many it wrote, capped at the buffer length. Callers read the hits from that
		// buffer.
		int damagableTargetsInAttackAreaCount = Physics.OverlapSphereNonAlloc (attackCenter, this.validMeleeAttackAreaRadius, this.damagableTargetsInAttackArea, this.attackableLayer);
		return damagableTargetsInAttackAreaCount;							
	}

	/// <summary>
	/// Applys the damage to target.
	/// </summary>
	/// <param name="target">Target.</param>
	public virtual void ApplyDamageToTarget(GameObject target)
	{
		// Targets exposing a Character go through DamageCalculator with the current damage
		// multiplier; any other object gets flat damage.
		if (target.CanHandleEvent<IAttributeContainerReference<Character>> ()) {
			
			Character targetCharacter = target.GetComponent<IAttributeContainerReference<Character>> ().GetClassInstance ();
			CalculatedDamageData damageData = DamageCalculator.Calculate (this.characterRef.GetClassInstance (), targetCharacter, this.currentDamageMultiplier, this.gameObject);				
			target.ExecuteEvents ().Execute<IOnAppyDamage> ((x, y) => {
				x.OnApplyDamage (damageData);
			});
		} else {
			
			// Flat damage is rounded up, so 12.3 becomes 13, and is sent with Relation.none and
			// the false flag.
			var damageData = new CalculatedDamageData (Mathf.CeilToInt (this.Damage), Relation.none, false, this.gameObject);
			target.gameObject.ExecuteEvents ().Execute<IOnAppyDamage> ((x, y) => {
				x.OnApplyDamage (damageData);
			});
		}
	}
    #endregion

}
