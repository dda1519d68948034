/*
 * Lets the player tap ground points to place fire totems, then spawns a configured totem at each
 * point. CastSkillBegan resets the point and mark lists, and SkillCoroutine then feeds each
 * frame's input to CheckPlayerInput while inQte is true. Each tap on the ground adds a point and a
 * ground mark until maxTotemAmount points exist. FinishQTE then clears inQte, which ends the
 * polling, and starts SpawnTotem on the BattleController. SpawnTotem builds the totems from the
 * level-derived charge, radius and damage values, returns the marks to the pool and ends the cast.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Rewired;

public class UltimateSkill_FireTotem : UltimateSkill {
    [Header("Level 1-5")]
    public GameObject totemPrefab;
    public int baseTotems;
    public int baseCharges;
    public float chargesPerLevel;
    public float baseDamageScaling;
    public float damageScalingPerLevel;
    public float baseExplosionRadius;
    public float explosionRadiusPerLevel;
    public LayerMask explosionLayer;
    public ExplosionParameter explosionData;
    public ExplosionPhysicsParameter explosionPhysicData;
    public BattleEffectName elementalEffect;
    public BattleEffect.BasicParam elementalEffectParam;
    public float triggerInterval;
    [Header("Level 3-5")]
    public int baseTotemsAdded;
    public float totemsAddedPerLevel;
    [Header("Level 5")]
    public float lastTwoChargeBonusDamage;
    [Header("Level 6-10")]
    public float L6_BaseDamageMultiplier = 1f;
    public float L6_damageMultiplierPerlevel = 1f;
    public float L10_DamagePerTickScaling = 1f;
    public float L10_TicksPerSecond = 1f;
    public float L10_IgniteDuration = 1f;
    [Header("Level 10")]
    public GameObject L10_DotRing;

    //misc
    public bool chanceConsumation;
    public float chanceNotConsumeCharge;
    public bool totemWillNotDetonateIfNoEnemies;
    public Vector3 spawnPositionOffset = new Vector3(0, 0, 0);

    public LayerMask triggerLayer;
    public GameObject ui_num_counter_prefab;
    public GameObject fx_groundMark_prefab;

    /// <summary>
    /// Assigned zero in CastSkillBegan; nothing shown in this class reads it.
    /// </summary>
    private int totemIndex;
    /// <summary>
    /// Ground points chosen during the input phase, in tap order. SpawnTotem reads them after the
    /// phase ends, adding spawnPositionOffset to each.
    /// </summary>
    private List<Vector3> spawnPositionHeap;
    /// <summary>
    /// Ground marks for the chosen points. ClearMark returns them to the pool once every totem has
    /// spawned.
    /// </summary>
    private List<GameObject> markList;
    /// <summary>
    /// Single movable mark that follows the pointer while a joystick is the last known input. It is
    /// created lazily and destroyed when the input phase ends or the input type changes.
    /// </summary>
    GameObject mark_placeholder_instance;
    UISkillHintNumCounterView ui_num_counter_instance;

    /// <summary>
    /// Only the starting value. The Level setter overwrites it.
    /// </summary>
    int maxTotemAmount = 4;
    float delay = 0.05f;
    int calculatedTotemChargeAmount;
    float calculatedExplosionRadius;
    /// <summary>
    /// Computed on each read, so it uses the hero's element damage at totem spawn time. Example:
    /// base 2, per level 0.5, Level 3 gives 3 times the element damage.
    /// </summary>
    float calculatedDamage { get { return (baseDamageScaling + damageScalingPerLevel * (Level - 1)) * Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.Attribute_ElementDamage.CurrentValue; } }
    
    public override int Level {
        get {
            return base.Level;
        }
        set {
            base.Level = value;

            // Charges stop growing after level 5 because the level is clamped to 0–5 before use.
            // Example: baseCharges 3, chargesPerLevel 0.5, level 4 gives 3 + 1.5 = 4.5, rounded up
            // to 5.
            calculatedTotemChargeAmount = (int)Mathf.Ceil(baseCharges + chargesPerLevel * (Mathf.Clamp(value, 0, 5) - 1));
            // The radius has no clamp and keeps growing with every level.
            calculatedExplosionRadius = baseExplosionRadius + explosionRadiusPerLevel * (value - 1);

            if (value >= 3) {
                // From level 3 on, the extra totems are added on top of baseTotems. Example:
                // baseTotems 3, baseTotemsAdded 1, totemsAddedPerLevel 0.5, level 4 gives 4.5,
                // rounded up to 5.
                maxTotemAmount = (int)Mathf.Ceil(baseTotems + baseTotemsAdded + totemsAddedPerLevel * (value - 3));
            } else {
                maxTotemAmount = baseTotems;
            }

            if (value >= 5) {
                // Two more charges from level 5, added after the ceiling. These match the last two
                // charges that SpawnTotem gives bonus damage.
                calculatedTotemChargeAmount += 2;
            }
        }
    }

    protected float calculatedL6DamageMultiplier {
        get {
            if (Level >= 6) {
                // With the defaults of 1 and 1, level 6 gives 2 and level 7 gives 3. Below level 6
                // the multiplier is a neutral 1.
                return 1f + L6_BaseDamageMultiplier + L6_damageMultiplierPerlevel * (Level - 6);
            }

            return 1f;
        }
    }

    public override void CastSkillBegan(GameObject target, Vector3 position) {
        base.CastSkillBegan(target, position);
        if (spawnPositionHeap == null) {
            spawnPositionHeap = new List<Vector3>();
        }

        if (markList == null) {
            markList = new List<GameObject>();
        }

        // The lists are reused between casts and emptied here, so points and marks from a previous
        // cast are not carried over.
        totemIndex = 0;
        spawnPositionHeap.Clear();
        markList.Clear();

        createMarkInstance();
    }

    public void createMarkInstance() {
        if (SingleInstance<InputController>.Instance.LastKnownInput == ControllerType.Joystick && mark_placeholder_instance == null) {
            // Created only for joystick input and only if none exists. It starts 20 units back
            // from the stage, parented to the stage, until CheckPlayerInput moves it under the
            // pointer.
            mark_placeholder_instance = GameObject.Instantiate(fx_groundMark_prefab, SingleInstance<BattleController>.Instance.CurrentStage.transform.position + (Vector3.back * 20f) + (Vector3.up * 0.1f), fx_groundMark_prefab.transform.rotation, SingleInstance<BattleController>.Instance.CurrentStage.transform) as GameObject;
            ScaleParticles scaleParticles = mark_placeholder_instance.GetComponent<ScaleParticles>();
            if (scaleParticles != null) {
                // Sized to the explosion diameter so the player sees the area a totem will cover.
                scaleParticles.particleSize = calculatedExplosionRadius * 2f;
                scaleParticles.UpdateScale();
            }
        }
    }

    public void destroyMarkInstance() {
        if (mark_placeholder_instance != null) {
            Destroy(mark_placeholder_instance);
        }
    }

    protected override IEnumerator SkillCoroutine() {
        // Waits one frame before the input phase starts.
        yield return null;
        spellHintCoroutine = SingleInstance<BattleController>.Instance.StartCoroutine(SkillHintCoroutine());
        inQte = true;
        // Polls input once per frame. It returns true only after FinishQTE clears inQte.
        yield return new WaitUntil(() => {
            if (!inQte)
                return true;
            CheckPlayerInput(SingleInstance<InputController>.Instance.CurPressingPosition, SingleInstance<InputController>.Instance.CurrentTouchID, SingleInstance<InputController>.Instance.CurTouchPhase);
            return false;
        });
    }

    protected override IEnumerator SkillHintCoroutine() {
        if (ui_num_counter_prefab != null) {
            ui_num_counter_instance = GameObject.Instantiate(ui_num_counter_prefab).GetComponent<UISkillHintNumCounterView>();
            if (ui_num_counter_instance != null) {
                ui_num_counter_instance.MySkill = this;
                // The counter starts with the total number of totems the player may place.
                ui_num_counter_instance.ShowUI(maxTotemAmount);

                if (!SingleInstance<BattleController>.Instance.isDisableSkillHint) {
                    // The hint waits for any cinematic to end, plus 2.5 unscaled seconds when
                    // learnedSkill is true.
                    yield return new WaitUntil(() => !SingleInstance<BattleController>.Instance.InCinematic);
                    if (learnedSkill) {
                        yield return new WaitForSecondsRealtime(2.5f);
                    }
                    ui_num_counter_instance.ShowUIHint();
                }
            }
        }
    }

    void CheckPlayerInput(Vector2 position, int touchID, TouchPhase phase) {
        if (inQte) {
            // The input phase stays open while canInput is false, but taps are ignored.
            if (!canInput)
                return;

            if (SingleInstance<InputController>.Instance.LastKnownInput == ControllerType.Joystick) {
                // Only the first touch moves the placeholder. If the placeholder is missing, a
                // Began or Moved event creates it again instead of moving it.
                if (touchID == 0) {
                    if (phase == TouchPhase.Moved || phase == TouchPhase.Began) {
                        if (mark_placeholder_instance != null) {
                            RaycastHit hit;
                            Ray ray = Camera.main.ScreenPointToRay(position);
                            // Casts at most 100 units against the ground layer. If the ray misses,
                            // the mark stays where it was.
                            if (Physics.Raycast(ray, out hit, 100, GlobalSettings.groundLayer)) {
                                mark_placeholder_instance.transform.position = hit.point + Vector3.up * 0.1f;
                            }
                        } else {
                            createMarkInstance();
                        }
                    }
                }
            } else {
                // With touch or mouse input, the joystick placeholder is removed.
                destroyMarkInstance();
            }

            // A point is added only on a Began event of the first touch whose ray reaches the
            // ground. A tap that misses adds nothing and does not count.
            if (spawnPositionHeap.Count <= maxTotemAmount && touchID == 0 && phase == TouchPhase.Began) {
                RaycastHit hit;
                Ray ray = Camera.main.ScreenPointToRay(position);
                if (Physics.Raycast(ray, out hit, 100, GlobalSettings.groundLayer)) {
                    spawnPositionHeap.Add(hit.point);

                    Vector3 markPos = hit.point;
                    // The mark sits at a fixed height of 0.1 instead of the hit height.
                    markPos.y = 0.1f;
                    GameObject mark = Instantiate(fx_groundMark_prefab, markPos, fx_groundMark_prefab.transform.rotation) as GameObject;

                    if (mark != null) {
                        mark.transform.localRotation = Quaternion.Euler(-90, 0, 0);
                        markList.Add(mark);

                        ScaleParticles scaleParticles = mark.GetComponent<ScaleParticles>();
                        if (scaleParticles != null) {
                            // Placed marks use a fixed size of 3, unlike the placeholder, which is
                            // sized to the explosion radius.
                            scaleParticles.particleSize = 3f;
                            scaleParticles.UpdateScale();
                        }
                    }

                    if (ui_num_counter_instance != null) {
                        ui_num_counter_instance.UpdateProgress(spawnPositionHeap.Count);
                    }
                }
            }

            // Ends the input phase as soon as the point count reaches maxTotemAmount, in the same
            // frame as the last tap.
            if (spawnPositionHeap.Count >= maxTotemAmount) {
                if (ui_num_counter_instance != null) {
                    Destroy(ui_num_counter_instance);
                }
                FinishQTE();
            }
        }
    }

    protected override void FinishQTE() {
        // The inQte guard lets the spawn sequence start only once, even if FinishQTE is reached
        // again.
        if (inQte) {
            inQte = false;
            if (ui_num_counter_instance != null) {
                ui_num_counter_instance.Close();
            }
            if (spellMainCoroutine != null) {
                SingleInstance<BattleController>.Instance.StopCoroutine(spellMainCoroutine);
            }
            // Runs on the BattleController, not on this component.
            SingleInstance<BattleController>.Instance.StartCoroutine(SpawnTotem());

            destroyMarkInstance();
            if (delegateOnSkillQteFinished != null) {
                delegateOnSkillQteFinished(this);
            }
        }
    }

    IEnumerator SpawnTotem() {
        for (int i = 0; i < spawnPositionHeap.Count; ++i) {
            Vector3 pos = spawnPositionHeap[i] + spawnPositionOffset;
            
            // Totems come from the shared object pool. A null spawn skips configuration for that
            // point, but the spacing delay still applies.
            GameObject totemGO = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(totemPrefab, pos, Quaternion.identity);
            if (totemGO != null) {
                TotemLogic totemLogicInstance = totemGO.GetComponent<TotemLogic>();
                totemLogicInstance.owner = owner;
                totemLogicInstance.collisionRingVFX.localScale = Vector3.one * calculatedExplosionRadius;
                
                // Fixed damage mode, so this value is the total per explosion. It is read fresh
                // for each totem.
                totemLogicInstance.damageParam.baseDamage = calculatedDamage * calculatedL6DamageMultiplier;
                totemLogicInstance.damageParam.damageMode = DamageMode.fixedValue;

                totemLogicInstance.effectableLayer = explosionLayer;
                totemLogicInstance.elementalEffect = elementalEffect;
                totemLogicInstance.elementalEffectParam = elementalEffectParam;
                totemLogicInstance.explosionData = explosionData;
                // The radius is set after explosionData is assigned, so it overrides any radius
                // stored in the inspector data.
                totemLogicInstance.explosionData.radius = calculatedExplosionRadius;

                totemLogicInstance.explosionPhysicData = explosionPhysicData;
                totemLogicInstance.minTriggerInterval = triggerInterval;
                totemLogicInstance.totemCount = calculatedTotemChargeAmount;
                // The charge count is passed both as a field and to createTotems.
                totemLogicInstance.createTotems(calculatedTotemChargeAmount);
                // Cleared before the level 10 check, so a pooled totem keeps no ring link unless
                // SpawnDoTRing sets one below.
                totemLogicInstance.linkedDoTInstance = null;

                if (Level >= 5) {
                    totemLogicInstance.dealBonusDamage = true;
                    totemLogicInstance.bonusDamageMultiplier = lastTwoChargeBonusDamage;
                    // Works with lastTwoChargeBonusDamage. Index 2 matches the two charges added
                    // at level 5.
                    totemLogicInstance.chargeIndexWithMoreDamage = 2;
                }

                totemLogicInstance.triggerExplodeLayer = triggerLayer;

                if (Level >= 10) {
                    SpawnDoTRing(pos, totemLogicInstance);
                }
            }

            // Totems appear 0.05 scaled seconds apart, one after another.
            yield return new WaitForSeconds(delay);
        }
        ClearMark();
        // The cast ends one unscaled second after the last totem, whatever the time scale.
        yield return new WaitForSecondsRealtime(1f);
        CastSkillOver();
    }

    public void SpawnDoTRing(Vector3 pos, TotemLogic totemLogicInstance) {
        GameObject ring = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(L10_DotRing, pos, Quaternion.identity);
        ring.transform.localScale = Vector3.one * calculatedExplosionRadius;

        DamagableOnTouch_Ext d = ring.GetComponent<DamagableOnTouch_Ext>();
        // Per-tick damage is truncated to an int and passed as both of the first two values.
        // Example: scaling 1.5 with element damage 33 gives 49.5, truncated to 49.
        d.SetDamage((int)(L10_DamagePerTickScaling * Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.Attribute_ElementDamage.CurrentValue), (int)(L10_DamagePerTickScaling * Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.Attribute_ElementDamage.CurrentValue), 0);

        d.dealsDamageOnTick = true;
        d.ticksPerSecond = L10_TicksPerSecond;
        d.effectParam.duration = L10_IgniteDuration;
        d.damagableLayerWhenTouching = triggerLayer;

        // Links the ring to its totem so TotemLogic can reach it.
        totemLogicInstance.linkedDoTInstance = ring;
    }

    void ClearMark() {
        // Returns each mark to the pool from last to first. The list is then emptied so the next
        // cast starts with no marks.
        for (int i = markList.Count - 1; i >= 0; --i) {
            GameObject markInstance = markList[i];
            SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(markInstance);
        }
        markList.Clear();
    }
}
