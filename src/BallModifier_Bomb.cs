/*
 * Gives a ball bomb charges that fill through AddCharge and are spent on hits. Each hit on a
 * hitLayer target while charged spawns a sticky bomb, either installed in a hat on the target's
 * head or dropped near the ball, and arms it with a level-scaled fuse. Charges are shown as
 * indicator objects orbiting the ball in a detached group, one per charge, spawned from and
 * returned to the battle object pool. Spawned bombs are tracked in existedBombs until they report
 * an explosion. Level thresholds unlock hat placement, incendiary bombs, an extra oil bomb when a
 * full store is spent, and faster charging.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class BallModifier_Bomb : BallModifier {
    [Header("Bomb")]
    public int spawnBomb_maxEnergyCap_base = 1;
    public int spawnBomb_maxEnergyCap_growth = 1;
    public int spawnBomb_maxEnergyCap_max = 5;
    /// <summary>
    /// Integer division makes the cap rise by one every two levels, clamped to
    /// spawnBomb_maxEnergyCap_max. With the defaults, levels 1 and 2 give 1, levels 3 and 4 give 2,
    /// level 5 gives 3, and level 9 and above give 5.
    /// </summary>
    public int spawnBomb_maxEnergyCap => Mathf.Min(spawnBomb_maxEnergyCap_max,
                                                    spawnBomb_maxEnergyCap_base + (level - 1) / 2 * spawnBomb_maxEnergyCap_growth);

    public ParticleSystem ball_fx;
    int spawnBomb_energy;
    public int chargeThreshold = 5;
    int chargeValue = 0;
    private float spawnBombRadius = 0.5f;
    private float lastSpawnBombTime = -99;
    public GameObject bomb_prefab;

    public float delayExplosionTime_base = 4;
    public float delayExplosionTime_reduction = -0.2f;
    public float delayExplosionTime_min = 2;
    /// <summary>
    /// Fuse length in seconds, shortening by 0.2 per level from 4 and floored at 2: level 6 gives 4
    /// + 5 * -0.2 = 3, and level 11 reaches the floor.
    /// </summary>
    public float delayExplosionTime => Mathf.Max(delayExplosionTime_min, delayExplosionTime_base + (level - 1) * delayExplosionTime_reduction);
    public float bombDamageMultiplier_base = 1.5f;
    public float bombDamageMultiplier_growth = 0.3f;
    public SkillGrowableValue_Float bombDamageMultiplier_growthTier2;

    /// <summary>
    /// Passed to each bomb as its elementMultiplier; with the defaults, level 3 gives 1.5 + 2 * 0.3
    /// = 2.1 plus the tier-2 value.
    /// </summary>
    public float BombDamageMultiplier => bombDamageMultiplier_base + (level - 1) * bombDamageMultiplier_growth + bombDamageMultiplier_growthTier2.finalValue(level);
    Animator ball_anim;
    int ball_anim_hash_isCharged;
    int ball_anim_hash_trigger;

    List<GameObject> existedBombs;

    [Header("Incendiary")]
    public SkillGrowableValue_Int incendiary_duration;

    [Header("Charge Indicator")]
    public GameObject fx_chargeIndicatorPrefab;
    public Transform fx_chargeIndicatorGroup;
    public float fx_chargeIndicatorPositionOffset = 1;

    [Header("Hat")]
    public bool hat_enabled;
    public GameObject hat_prefab;

    /// <summary>
    /// Setting level 4 or higher turns on hat placement; lowering the level later leaves it on.
    /// </summary>
    public override int Level {
        get {
            return base.Level;
        }

        set {
            base.Level = value;
            if (level >= 4) {
                hat_enabled = true;
            }
        }
    }

    [Header("Oil Bomb")]
    public int oilBomb_level = 10;

    public GameObject oilBomb_prefab;
    [Header("Charing speed Up")]
    public int chargingSpeedUp_level = 10;
    public float chargingSpeedUp_multiplier = 0.7f;


    protected override void Awake() {
        base.Awake();
        // This is only the initial capacity; the list grows if more bombs are tracked.
        existedBombs = new List<GameObject>(10);
        ignoreNormalBounceBallHitModifier = true;
        ball_anim_hash_isCharged = Animator.StringToHash("isCharged");
        ball_anim_hash_trigger = Animator.StringToHash("Trigger");
        ball_anim = pinballGameLogic.GetComponentInChildren<Animator>();
        Singleton<BattleEffectPool>.Instance.AddPooledList(BattleEffectName.burn, 30);
        // Starts fully charged at the current cap, which also spawns that many indicators.
        AddEnergy(spawnBomb_maxEnergyCap);
    }

    protected override void OnEnable() {
        base.OnEnable();
        if (fx_chargeIndicatorGroup != null) {
            // Unparenting puts the indicator group in world space, so it no longer follows the
            // ball's rotation or scale. Update copies only the ball's position onto it each frame.
            fx_chargeIndicatorGroup.transform.SetParent(null);
            fx_chargeIndicatorGroup.gameObject.SetActive(true);
        }
    }

    protected override void OnDisable() {
        base.OnDisable();
        if (fx_chargeIndicatorGroup != null) {
            fx_chargeIndicatorGroup.gameObject.SetActive(false);
        }
    }

    protected override void Update() {
        base.Update();
        if (fx_chargeIndicatorGroup != null) {
            fx_chargeIndicatorGroup.transform.position = transform.position;
        }
    }

    /// <summary>
    /// Counts bombs that are still active and prunes entries that are destroyed or deactivated. The
    /// loop runs backwards so RemoveAt does not skip the next entry.
    /// </summary>
    int GetExistingBombAmount() {
        int result = 0;
        for (int i = existedBombs.Count - 1; i >= 0; i--) {
            GameObject currentBomb = existedBombs[i];
            if (currentBomb != null && currentBomb.activeSelf) {
                result++;
            }
            else {
                existedBombs.RemoveAt(i);
            }
        }
        return result;
    }

    void AddEnergy(int energy) {
        // Does nothing at or above the cap and clamps the gain to the room left. For example, with
        // a cap of 3 and 2 stored, AddEnergy(3) becomes a gain of 1, which also spawns just one
        // indicator.
        if (spawnBomb_energy < spawnBomb_maxEnergyCap) {
            energy = Mathf.Min(spawnBomb_maxEnergyCap - spawnBomb_energy, energy);
            spawnBomb_energy += energy;
            if (spawnBomb_energy >= 1) {
                ball_anim.SetBool(ball_anim_hash_isCharged, true);
                if (ball_fx != null && !ball_fx.isPlaying) {
                    ball_fx.Play();
                }
            }
            for (int i = 0; i < energy; i++) {
                SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_chargeIndicatorPrefab, fx_chargeIndicatorGroup.transform.position, fx_chargeIndicatorGroup);
            }
            AdjustChargeIndicatorAlignment();
        }
    }

    void LoseEnergy() {
        if (spawnBomb_energy >= 0) {
            // Spending a charge also discards partial progress toward the next one, and returns
            // the last indicator to the pool before respacing the rest.
            spawnBomb_energy--;
            chargeValue = 0;
            int childCount = fx_chargeIndicatorGroup.childCount;
            if (childCount > 0) {
                SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(fx_chargeIndicatorGroup.GetChild(childCount - 1).gameObject);
                AdjustChargeIndicatorAlignment();
            }
            if (spawnBomb_energy == 0) {
                ball_anim.SetBool(ball_anim_hash_isCharged, false);
                if (ball_fx != null) {
                    ball_fx.Pause();
                }
            }
        }
    }

    void AdjustChargeIndicatorAlignment() {
        int childCount = fx_chargeIndicatorGroup.childCount;
        if (childCount <= 0) {
            return;
        }
        // Indicators are spread evenly on a circle of radius fx_chargeIndicatorPositionOffset
        // around the group; with integer degrees, 3 children sit at 0, 120 and 240.
        int angle = 360 / childCount;
        for (int i = 0; i < childCount; i++) {
            fx_chargeIndicatorGroup.GetChild(i).localPosition = Quaternion.Euler(0, i * angle, 0) * Vector3.forward * fx_chargeIndicatorPositionOffset;
        }
    }

    public override void HitTarget(GameObject target) {
        base.HitTarget(target);
        // Base hit handling runs first. A bomb is spawned only for a target on hitLayer while at
        // least one charge is stored, and each bomb spends one charge.
        if (CustomMethods.HasLayer(target, hitLayer.value) && spawnBomb_energy > 0) {
            GameObject newBomb = SpawnBomb(target);
            if(newBomb != null)
            {
                // Checked before LoseEnergy, so the oil bomb drops only when the spent charge came
                // from a full store at oilBomb_level or higher.
                if (level >= oilBomb_level && spawnBomb_energy >= spawnBomb_maxEnergyCap)
                {
                    DropOilBomb(newBomb.transform.position);
                }
                LoseEnergy();
                lastSpawnBombTime = Time.time;
                existedBombs.Add(newBomb);
                // The bomb is activated through IActive before its fuse starts. The fuse length is
                // read from delayExplosionTime at this moment, so a later level change does not
                // alter bombs already armed.
                ExecuteEvents.Execute<IActive>(newBomb,
                    null,
                    (x, y) =>
                    {
                        x.SetActive(true);
                    });
                GenericBomb newBombComponent = newBomb.GetComponent<GenericBomb>();
                if (newBombComponent != null)
                {
                    // The explode callback removes the bomb from existedBombs. Bombs without
                    // GenericBomb stay tracked until GetExistingBombAmount prunes them or
                    // ClearBomb clears them.
                    newBombComponent.OnGenericBombExplode += OnGenericBombExplode;
                    newBombComponent.Explode(newBombComponent.explosionData, delayExplosionTime);
                }
            }
        }
    }

    GameObject SpawnBomb(GameObject target) {
        GameObject bombGO = null;
        StickyBomb bombScr = null;
        //try to put bomb on the target's head
        if (hat_enabled)
        { 
            // A hat is placed only on a living target whose hat anchor has no children yet, so
            // each head holds at most one hat bomb. A NullReferenceException during setup is
            // caught and logged when gameplay logging allows it.
            GenericCharacterBody cb = target.GetComponent<GenericCharacterBody>();
            IHealth ih = target.GetComponent<IHealth>();
            if (cb != null && cb.hat != null && cb.hat.childCount <= 0 && ih != null && !ih.IsDead)
            {
                try
                {
                    GameObject hat = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(hat_prefab, cb.hat.position, cb.hat);
                    bombGO = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(bomb_prefab, hat.transform.position, bomb_prefab.transform.rotation, hat.transform);
                    hat.GetComponent<WatermelonHat>().InstallBomb(target, bombGO, target.GetComponent<DamagableLogic>(), cb.hat);
                    bombScr = bombGO.GetComponent<StickyBomb>();
                    bombScr.OnInstalled();
                }
                catch (System.NullReferenceException)
                {
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM))
                    {
                        Debug.LogErrorFormat("Failed to spawn the bomb hat on target [{0}]'s head.", target.name);
                    }
                }
            }
        }
        //if head is invalid then spawn a modifier bomb to the field
        if (!bombGO)
        {
            // Fallback placement: a random horizontal point within spawnBombRadius of the ball,
            // parented to the current stage rather than to the target.
            Vector3 position = CustomMethods.RandomHorizontalPointInsideUnit(pinballGameLogic.transform.position, spawnBombRadius, 0.1f);
            bombGO = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(bomb_prefab, position, bomb_prefab.transform.rotation, SingleInstance<BattleController>.Instance.CurrentStage.transform);
            bombScr = bombGO.GetComponent<StickyBomb>();
            bombScr.OnInstallFailed();
        }
        if (bombScr != null)
        {
            //Stickybomb's properties
            bombScr.damageParam.elementMultiplier = BombDamageMultiplier;
            bombScr.SetOwner(owner);
            // The incendiary upgrade unlocks at the level stored in incendiary_duration. It turns
            // the bomb's elemental effect into a degree-1 burn whose duration grows with level.
            if (level >= incendiary_duration.level)
            {
                bombScr.elementalEffect = BattleEffectName.burn;
                bombScr.elementalEffectParam.initDegree = 1;
                bombScr.elementalEffectParam.duration = incendiary_duration.finalValue(level);
            }
        }

        // Restarts the trigger animation from normalized time 0, even if it is already playing.
        ball_anim.Play(ball_anim_hash_trigger, -1, 0f);
        return bombGO;
    }

    /// <summary>
    /// Detonates every tracked active bomb through IBomb with no delay, then forgets all of them.
    /// </summary>
    void ClearBomb() {
        for (int i = 0; i < existedBombs.Count; i++) {
            GameObject bomb = existedBombs[i];
            if (bomb != null && bomb.activeSelf) {
                IBomb iComponent = bomb.GetComponent<IBomb>();
                if (iComponent != null) {
                    iComponent.Explode(0);
                }
            }
        }
        existedBombs.Clear();
    }

    public override void AddCharge(int _chargeValue) {
        base.AddCharge(_chargeValue);
        // Charge accumulates only while below the cap. The threshold is chargeThreshold, scaled by
        // chargingSpeedUp_multiplier from chargingSpeedUp_level, then lowered by one when nothing
        // is stored. With the defaults that is 5, or RoundToInt(3.5) = 4 at level 10, and 4 or 3
        // respectively when empty.
        if (spawnBomb_energy < spawnBomb_maxEnergyCap) {
            chargeValue += _chargeValue;
            int threshold = chargeThreshold;
            if (level >= chargingSpeedUp_level) {
                threshold = Mathf.RoundToInt(chargeThreshold * chargingSpeedUp_multiplier);
            }
            if (spawnBomb_energy == 0) {
                threshold--;
            }
            // Progress resets to zero rather than carrying the excess over, and only one charge is
            // gained per call, however large _chargeValue is.
            if (chargeValue >= threshold) {
                AddEnergy(1);
                chargeValue = 0;
            }
        }
    }

    void OnGenericBombExplode(GenericBomb bomb) {
        // Assigning null drops every handler on the bomb's event, not only this one, so this
        // callback fires at most once per subscription.
        bomb.OnGenericBombExplode = null;
        if (existedBombs.Contains(bomb.gameObject)) {
            existedBombs.Remove(bomb.gameObject);
        }
    }

    void DropOilBomb(Vector3 position) {
        // The oil bomb starts 10 units up and no further in z than 7 units before the stage's
        // origin: with the stage at z = 20, a bomb at z = 15 drops from z = 13.
        position.y = 10;
        position.z = Mathf.Min(SingleInstance<BattleController>.Instance.CurrentStage.transform.position.z - 7, position.z );
        // Any exception while spawning or setting up the oil bomb is swallowed, so the drop is
        // simply skipped.
        try
        {
            GameObject newBomb = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(oilBomb_prefab, position, oilBomb_prefab.transform.rotation, SingleInstance<BattleController>.Instance.CurrentStage.transform);
            GenericBomb bomb = newBomb.GetComponent<GenericBomb>();
            bomb.SetOwner(owner);
            bomb.SetActive(true);
        }
        catch (System.Exception) { }
    }
}
