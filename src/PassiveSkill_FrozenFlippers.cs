/*
 * Gives the ship's flippers a stock of ice charges that weaken hits on the ship. A recharge
 * coroutine adds one charge every calculatedTimeNeeded seconds, up to calculatedAbsorbAmount. Each
 * qualifying hit on the ship spends one charge to cut its damage and, from level 3, freezes the
 * source. From level 5 the charges add flipper damage against zombies, and from level 10 a direct
 * pinball shot on an enemy fires two projectiles per charge. Setup runs on enable if a
 * BattleController exists, otherwise on the battle-began event; the initialized and registered
 * flags stop it running twice, and OnDisable clears both flags and the charges.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;

public class PassiveSkill_FrozenFlippers : PassiveSkill {
  [Header("Level 1-5")]
  public int baseAbsorbAmount;
  public float absorbAmountPerLevel;
  public float baseTimeNeededForRecharge;
  public float timeNeededForRechargePerLevel;
  public float baseDamageReduction;
  public float damageReductionPerCharge;

  [Header("Level 3-5")]
  public float baseFrozenDuration;
  public float frozenDurationPerLevel;

  [Header("Level 5")]
  public float bonusDamagePerCharge;

  [Header("Level 6-10")]
  public float L6_BaseDamageMultiplier = 1;
  public float L6_damageMultiplierPerlevel = 1;

  [Header("Level 10")]
  public GameObject L10_ProjectilePrefab;
  public DamageCalculator.Param L10_ProjectileDamage;
  public float L10_ProjectileFlySpeed;
  public float L10_ShootInterval = 0.15f;

  [Header("FX")]
  public GameObject flipperAttachmentLeft;
  public GameObject flipperAttachmentRight;
  public Material flipperFrostMaterial;
  public GameObject flipperLosesFX;
  public Vector3 flipperFXLossOffset;

  /// <summary>
  /// Charge count shared by damage reduction, flipper bonus, projectile count and FX. addCharge and
  /// removeCharge clamp it to 0..calculatedAbsorbAmount, but initFrozenFlippers sets it to 1
  /// directly.
  /// </summary>
  protected int currentCharges;
  protected int calculatedAbsorbAmount;
  protected float calculatedTimeNeeded;
  protected float calculatedFrozenDuration;

  protected FlipperPhysicalLogic fpl_left;
  protected FlipperPhysicalLogic fpl_right;

  protected GameObject leftFlipperFXInstance;
  protected GameObject rightFlipperFXInstance;

  protected ChangeMaterialLogic cml_left;
  protected ChangeMaterialLogic cml_right;

  bool registered;
  bool initialized;

  Coroutine savedRechargeRoutine;

  /// <summary>
  /// Returns 1 below level 6. From level 6 it adds the base value and one step per level past 6;
  /// with the defaults of 1 and 1, level 6 gives 2 and level 8 gives 1+1+2 = 4.
  /// </summary>
  protected float calculatedL6DamageMultiplier
  {
    get
    {
      if(Level >= 6){
        return 1f + L6_BaseDamageMultiplier + (L6_damageMultiplierPerlevel * (Level-6));
      }
      return 1f;
    }
  }

  /// <summary>
  /// One charge gives the base reduction, and each extra charge adds one step. With base 0.2, step
  /// 0.1 and 3 charges the result is 0.4. Zero charges give no reduction.
  /// </summary>
  protected float calculatedDamageReduction(int charges){
    if(charges > 0){
      return baseDamageReduction + (damageReductionPerCharge * (charges - 1));
    }
    return 0;
  }

  public override int Level {
    get {
      return base.Level;
    }
    set {
      // The derived values below are recomputed only here, so edits to the base fields take effect
      // only when Level is set again. Example: base absorb 2, per-level 0.5, level 4 gives 2 +
      // floor(1.5) = 3.
      base.Level = value;
      calculatedAbsorbAmount = baseAbsorbAmount + Mathf.FloorToInt(absorbAmountPerLevel * (value - 1));
      calculatedTimeNeeded = baseTimeNeededForRecharge + timeNeededForRechargePerLevel * (value - 1);
      if(value >= 3){
        calculatedFrozenDuration = baseFrozenDuration + (frozenDurationPerLevel * (value - 3));
      }else{
        calculatedFrozenDuration = 1;
      }
    }
  }

  void OnEnable ()
  {
    BattleController.OnBattleBegan += onBattleBegan;
    FlipperGameLogic.beforeFlipperHitZombie += beforeFlipperHitZombie;

    // With no BattleController yet, only the recharge timer starts, and onBattleBegan does the
    // full setup later. initFrozenFlippers restarts the timer in either case.
    if (SingleInstance<BattleController>.Instance != null) {
      initFrozenFlippers ();
    } else {
      if (savedRechargeRoutine != null) {
        StopCoroutine (savedRechargeRoutine);
      }
      savedRechargeRoutine = StartCoroutine (rechargeCoroutine ());
    }

    PinballGameLogic.OnBallHitObject += PinballGameLogic_OnBallHitObject;
  }

  void OnDisable ()
  {
    BattleController.OnBattleBegan -= onBattleBegan;
    // The subscription is made in initFrozenFlippers, guarded by registered; resetting registered
    // below lets the next setup subscribe again.
    DamagableShip.beforeSufferDamage -= beforeShipSufferDamage;
    FlipperGameLogic.beforeFlipperHitZombie -= beforeFlipperHitZombie;
    StopAllCoroutines ();
    PinballGameLogic.OnBallHitObject -= PinballGameLogic_OnBallHitObject;
    registered = false;
    initialized = false;
    currentCharges = 0;
    // With zero charges this hides the attachments and may spawn the loss effect.
    updateFlipperFX ();
  }

  void PinballGameLogic_OnBallHitObject (PinballGameLogic pinball, GameObject target, Vector3 hitPosition, bool isDirectShoot)
  {
    if (!target.HasLayer (GlobalSettings.enemyLayer) || Level < 10) {
      return;
    }
    if (isDirectShoot) {
      StartCoroutine (L10ShootProjectiles (target.transform));
    }
  }
    
  /// <summary>
  /// Fires currentCharges*2 shots, alternating sides and starting on the right because the first
  /// count is odd. With 3 charges that is right, left, right, left, right, left. currentCharges is
  /// read each loop, so charges gained or lost mid-volley change its length.
  /// </summary>
  IEnumerator L10ShootProjectiles(Transform hitTransform){
    int currentProjectileCount = 0;
    for(int i = 0; i < currentCharges*2; i++){
      currentProjectileCount++;
      if(currentProjectileCount % 2 == 0){
        FireProjectile(fpl_left.transform.position, hitTransform.position);
      }else{
        FireProjectile(fpl_right.transform.position, hitTransform.position);
      }
      yield return new WaitForSeconds(L10_ShootInterval);
    }
  }

  void FireProjectile(Vector3 spawnPosition, Vector3 targetPosition){
    // The aim is flattened onto the horizontal plane so projectiles travel level.
    Vector3 direction = new Vector3(targetPosition.x - spawnPosition.x, 0, targetPosition.z - spawnPosition.z);
    direction.Normalize();

    GameObject spawnGO = SingleInstance<BattleController>.Instance.gameObjectPool.
      Spawn(L10_ProjectilePrefab, spawnPosition + direction, Quaternion.LookRotation(direction,Vector3.up));

    if (spawnGO != null){
      GenericAmmo ammo = spawnGO.GetComponent<GenericAmmo> ();
      ammo.SetOwner (owner);
      ammo.MoveTo (spawnPosition + (direction * 40), L10_ProjectileFlySpeed, 10);

      ammo.damageParam = L10_ProjectileDamage;
      // Scales the element multiplier by the level-6 multiplier.
      ammo.damageParam.elementMultiplier = ammo.damageParam.elementMultiplier * calculatedL6DamageMultiplier;
      ammo.maxHitAmount = 1000;
      ammo.maxFlyDuration = 5f;
      ExecuteEvents.Execute<IActive> (spawnGO, null, (x, y) => x.SetActive (true));
    }
  }

  /// <summary>
  /// The timer drops by frame time and a charge is added once it reaches zero. calculatedTimeNeeded
  /// is re-read at each reset, so a Level change applies from the next cycle. The loop ends only
  /// when the coroutine is stopped.
  /// </summary>
  IEnumerator rechargeCoroutine ()
  {
    float timer = calculatedTimeNeeded;
    while (true) {
      if (timer <= 0) {
        addCharge ();
        timer = calculatedTimeNeeded;
      }
      timer -= Time.deltaTime;
      yield return null;
    }
  }

  void addCharge ()
  {
    currentCharges = Mathf.Clamp (currentCharges + 1, 0, calculatedAbsorbAmount);
    updateFlipperFX ();
  }

  void removeCharge ()
  {
    currentCharges = Mathf.Clamp (currentCharges - 1, 0, calculatedAbsorbAmount);
    updateFlipperFX ();
  }

  void updateFlipperFX ()
  {
    // The attachments exist only after initFrozenFlippers, so before setup the FX are left alone.
    if (leftFlipperFXInstance == null || rightFlipperFXInstance == null) {
      return;
    }
    if (currentCharges <= 0) {
      // The loss effect spawns only when an attachment was still showing, so it plays once per
      // drop to zero.
      if ((leftFlipperFXInstance.activeSelf || rightFlipperFXInstance.activeSelf) && SingleInstance<BattleController>.Instance != null) {
        SingleInstance<BattleController>.Instance.gameObjectPool.
          Spawn (flipperLosesFX, SingleInstance<BattleController>.Instance.Ship.transform.position + flipperFXLossOffset, Quaternion.identity);
      }
        
      leftFlipperFXInstance.SetActive (false);
      rightFlipperFXInstance.SetActive (false);
    } else {
      leftFlipperFXInstance.SetActive (true);
      rightFlipperFXInstance.SetActive (true);
      updateIceChunks (leftFlipperFXInstance.transform);
      updateIceChunks (rightFlipperFXInstance.transform);
    }
  }

  void updateIceChunks (Transform flipperFXTransform)
  {
    if (currentCharges > 0) {
      foreach (Transform t in flipperFXTransform) {
        // Child index i stands for i+1 charges, so 2 charges show only the second child. Children
        // with "VFX" in the name stay visible at any count above zero.
        if (t.GetSiblingIndex () == currentCharges - 1 || t.name.Contains ("VFX")) {
          t.gameObject.SetActive (true);
        } else {
          t.gameObject.SetActive (false);
        }
      }
    } else {
      foreach (Transform t in flipperFXTransform) {
        t.gameObject.SetActive (false);
      }
    }
  }

  void onBattleBegan ()
  {
    initFrozenFlippers ();
  }

  void initFrozenFlippers ()
  {
    if (initialized) {
      return;
    }
    if (!registered) {
      DamagableShip.beforeSufferDamage += beforeShipSufferDamage;
      registered = true;
    }


    // The flipper lookups and attachments are created once and kept through disable, because
    // OnDisable does not clear them.
    if (fpl_left == null || fpl_right == null) {
      fpl_left = SingleInstance<BattleController>.Instance.Ship.leftFlipper;
      fpl_right = SingleInstance<BattleController>.Instance.Ship.rightFlipper;
      cml_left = fpl_left.GetComponent<ChangeMaterialLogic> ();
      cml_right = fpl_right.GetComponent<ChangeMaterialLogic> ();
      GameObject go;
      go = GameObject.Instantiate (flipperAttachmentLeft);
      leftFlipperFXInstance = go;
      go.transform.SetParent (fpl_left.transform);
      go.transform.localPosition = Vector3.zero;
      go.transform.localRotation = Quaternion.identity;

      go = GameObject.Instantiate (flipperAttachmentRight);
      rightFlipperFXInstance = go;
      // The negative z scale mirrors the attachment for the right side. It is set before
      // parenting, and SetParent by default keeps the world transform.
      go.transform.localScale = new Vector3 (0.01f, 0.01f, -0.01f);
      go.transform.SetParent (fpl_right.transform);
      go.transform.localPosition = Vector3.zero;
      go.transform.localRotation = Quaternion.identity;
    }

    if (fpl_left != null && fpl_right != null) {
      // Each battle setup starts with one charge.
      currentCharges = 1;
      updateFlipperFX ();
    }

    // Restarting the coroutine resets the recharge timer to a full interval.
    if (savedRechargeRoutine != null) {
      StopCoroutine (savedRechargeRoutine);
    }
    savedRechargeRoutine = StartCoroutine (rechargeCoroutine ());
    initialized = true;
  }

  void beforeFlipperHitZombie (FlipperGameLogic flipper, GameObject zombie, ref CalculatedDamageData damageData, ref Vector3 kickZombieDirection, ref float kickZombieForce)
  {
    if (Level >= 5) {
      // New damage is d + (int)((d + bonus*critDamage*charges) * multiplier). With d 10, bonus 1,
      // crit 2, 3 charges and multiplier 1, that is 10 + 16 = 26. At zero charges the damage still
      // rises by d*multiplier.
      damageData.damage = damageData.damage + (int)((damageData.damage + bonusDamagePerCharge * owner.GetAttribute (CharacterAttributeName.CritDamage).CurrentValue * currentCharges) * calculatedL6DamageMultiplier);
    }
  }

  void beforeShipSufferDamage (DamagableShip ship, ref CalculatedDamageData damageData)
  {
    if (damageData.damage > 0 && currentCharges > 0 && damageData.source != null) {
      // Hits whose source carries IAmmo are ignored and spend no charge.
      if (damageData.source.GetComponent<IAmmo> () != null) {
        return;
      }
      if (Level >= 3){
        if (ExecuteEvents.CanHandleEvent<IEffectable> (damageData.source)) {
          BattleEffect effect = Singleton<BattleEffectPool>.Instance.Get (BattleEffectName.frozen, owner);
          effect.param.duration = calculatedFrozenDuration;
          effect.param.initDegree = 1;
          if (effect != null) {
            ExecuteEvents.Execute<IEffectable> (damageData.source, null, (x, y) => x.Add (effect, false));
          }
        }
      }
      // The reduction uses the count before the charge is spent. Damage 50 at 0.3 reduction
      // becomes (int)35 = 35.
      damageData.damage = (int)(damageData.damage * (1-calculatedDamageReduction (currentCharges)));
      removeCharge ();
    }
  }
}
