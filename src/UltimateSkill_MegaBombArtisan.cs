/*
 * Runs a placed-bomb ultimate in two phases. During the QTE phase, SkillCoroutine polls input
 * every frame through CheckPlayerInput. Each new ground tap records a spawn position, clamped away
 * from the ship, and leaves a ground mark, while joystick input also moves a placeholder cursor
 * mark. When enough positions are stored, FinishQTE ends the QTE once and starts SpawnBomb on
 * BattleController. SpawnBomb creates one MegaBombArtisan per stored position with level-scaled
 * damage, chill, knockup and halftime settings, links them from level 5, returns the marks to the
 * pool and finally calls CastSkillOver. spawnPositionHeap and markList are shared between these
 * steps and are cleared at each cast.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Rewired;

public class UltimateSkill_MegaBombArtisan : UltimateSkill {

    [Header("Level 1-5")]
    public GameObject prefab;
    /// <summary>
    /// Added to every stored position at spawn time, not when the tap is recorded.
    /// </summary>
    public Vector3 spawnPositionOffset = new Vector3(0, 0, 0);
    public int maxBombAmount = 1;
    public float baseDamageScale = 1.0f;
    public float damageScalePerLevel = 0.25f;
    public float baseDamagePerHitScale = 0.25f;
    public float damagePerHitScalePerLevel = 0.1f;
    /// <summary>
    /// Stored positions have z limited to the ship's z minus this value.
    /// </summary>
    public int minDistanceToShip = 5;

    /// <summary>
    /// Used as the chill effect's initDegree from level 3.
    /// </summary>
    public float chillParam = 0.7f;
    [Header("Level 3-5")]
    public float baseChillFreezeDur = 0f;
    public float chillFreezeDurPerLevel = 0f;

    [Header("Level 5 (+1 Bomb)")]
    public bool linkBombs = true;

    [Header("Level 6-10")]
    public float L6_BaseDamageMultiplier = 1.0f;
    public float L6_damageMultiplierPerlevel = 1.0f;
    public float L6_KnockupRangeMultiplier = 0.5f;
    public bool L6_KnockupZombies = true;
    public float L6_KnockupForce = 5000f;
    public float L6_KnockdownDuration = 2f;
    public float L6_BaseKnockupInterval = 5f;
    public float L6_knockupIntervalPerLevel = -0.5f;

    [Header("Level 10")]
    public bool L10_CreateHalftimeExplosion = true;


    [Header("UI Stuff")]
    public GameObject ui_num_counter_prefab;
    public GameObject fx_groundMark_prefab;

	/// <summary>
	/// Tap positions in the order they were made; SpawnBomb spawns bombs in this order.
	/// </summary>
	private List<Vector3> spawnPositionHeap;
    /// <summary>
    /// Scaled-time pause between consecutive bomb spawns.
    /// </summary>
    private float delay = 0.05f;
    private List<GameObject> markList;
    /// <summary>
    /// Cursor mark shown only for joystick input, separate from the per-tap marks in markList.
    /// </summary>
    private GameObject mark_placeholder_instance;
    private UISkillHintNumCounterView ui_num_counter_instance;

    protected float CalculatedBaseDamage
    {
        get
        {
            // Level 1 gives 1.0x, level 5 gives 2.0x the owner's ElementAttack attribute.
            return (baseDamageScale + (Level - 1) * damageScalePerLevel) * owner.GetAttribute((int)CharacterAttributeName.ElementAttack).CurrentValue;
        }
    }

    protected float CalculatedDamagePerHit
    {
        get
        {
            // Level 1 gives 0.25 times ElementAttack and level 5 gives 0.65 times with the default
            // values.
            return (baseDamagePerHitScale + (Level - 1) * damagePerHitScalePerLevel) * owner.GetAttribute((int)CharacterAttributeName.ElementAttack).CurrentValue;
        }
    }

    protected float CalculatedChillFreezeDur
    {
        get
        {
            if (Level >= 3)
            {
                // Level 3 gives the base value and each later level adds chillFreezeDurPerLevel;
                // with both defaults at 0 the result stays 0.
                return (baseChillFreezeDur + (chillFreezeDurPerLevel * (Level - 3)));
            }
            return 0;
        }
    }

    protected float calculatedL6DamageMultiplier
    {
        get
        {
            if (Level >= 6)
            {
                // Includes an extra 1 on top of the base: with the defaults, level 6 gives 2.0 and
                // level 10 gives 6.0, while below level 6 damage is unscaled.
                return (1 + L6_BaseDamageMultiplier + (L6_damageMultiplierPerlevel * (Level - 6)));
            }
            return 1;
        }
    }
    
    protected float calculatedL6KnockupInterval
    {
        get
        {
            if (Level >= 6)
            {
                // Level 6 gives 5 and level 10 gives 3 with the defaults. The large fallback below
                // level 6 never reaches a bomb, because knockup is only configured from level 6.
                return (L6_BaseKnockupInterval + L6_knockupIntervalPerLevel * (Level - 6));
            }
            return (9999999);
        }
    }

    protected int MaxBombAmount
    {
        get {
            if (Level >= 5)
            {
                // With the default maxBombAmount of 1, level 5 and above allow 2 bombs.
                return (maxBombAmount + 1);
            }
            return maxBombAmount;
        }
    }

    public override void CastSkillBegan(GameObject target, Vector3 position)
    {
        base.CastSkillBegan(target, position);
        // Lists are created on first cast and cleared on each later one, so taps and marks from a
        // previous cast never carry over.
        if (spawnPositionHeap == null)
            spawnPositionHeap = new List<Vector3>();

        if (markList == null)
            markList = new List<GameObject>();

		spawnPositionHeap.Clear();
		markList.Clear();

        createMarkInstance();
    }

    public void createMarkInstance()
    {
        if (SingleInstance<InputController>.Instance.LastKnownInput == ControllerType.Joystick)
        {
            if (mark_placeholder_instance == null)
            {
                // The placeholder starts 20 units behind and 0.1 above the stage origin and is
                // parented to the stage.
                mark_placeholder_instance = Instantiate(fx_groundMark_prefab, SingleInstance<BattleController>.Instance.CurrentStage.transform.position + (Vector3.back * 20) + (Vector3.up * 0.1f), fx_groundMark_prefab.transform.rotation, SingleInstance<BattleController>.Instance.CurrentStage.transform) as GameObject;

                var particle = mark_placeholder_instance.GetComponent<ScaleParticles>();
                if (particle != null)
                {
                    particle.particleSize = 3;
                    particle.UpdateScale();
                }
            }
        }
    }

    public void destroyMarkInstance()
    {
        // Uses Destroy rather than the pool because the placeholder was created with Instantiate.
        if (mark_placeholder_instance != null)
            Destroy(mark_placeholder_instance);
    }

    protected override IEnumerator SkillCoroutine()
    {
        yield return null;

        spellHintCoroutine = SingleInstance<BattleController>.Instance.StartCoroutine(SkillHintCoroutine());

        inQte = true;
        // The predicate runs once per frame and does the input polling itself. It ends the
        // coroutine as soon as FinishQTE clears inQte.
        yield return new WaitUntil(() => {
            if (!inQte)
                return true;
            CheckPlayerInput(SingleInstance<InputController>.Instance.CurPressingPosition, SingleInstance<InputController>.Instance.CurrentTouchID, SingleInstance<InputController>.Instance.CurTouchPhase);
            return false;
        });
    }

    protected override IEnumerator SkillHintCoroutine()
    {
        if (ui_num_counter_prefab != null)
        {
            ui_num_counter_instance = Instantiate(ui_num_counter_prefab).GetComponent<UISkillHintNumCounterView>();
            if (ui_num_counter_instance != null)
            {
                ui_num_counter_instance.MySkill = this;
                ui_num_counter_instance.ShowUI(MaxBombAmount);

                if (!SingleInstance<BattleController>.Instance.isDisableSkillHint)
                {
                    // The hint waits for any cinematic to end, plus 2.5 real seconds when
                    // learnedSkill is set.
                    yield return new WaitUntil(() => !SingleInstance<BattleController>.Instance.InCinematic);

                    if (learnedSkill)
                    {
                        yield return new WaitForSecondsRealtime(2.5f);
                    }

                    ui_num_counter_instance.ShowUIHint();
                }
            }
        }
    }

    private void CheckPlayerInput(Vector2 position, int touchID, TouchPhase phase)
    {
        if (inQte)
        {
            if (!canInput)
                return;

            // With joystick input, touch 0 moving or beginning drags the placeholder across the
            // ground, with the same ship clamp on z; with other input the placeholder is removed.
            if (SingleInstance<InputController>.Instance.LastKnownInput == ControllerType.Joystick)
            {
                if (touchID == 0)
                {
                    if (phase == TouchPhase.Moved || phase == TouchPhase.Began)
                    {
                        if (mark_placeholder_instance != null)
                        {
                            RaycastHit hit;
                            Ray ray = Camera.main.ScreenPointToRay(position);
                            if (Physics.Raycast(ray, out hit, 100f, GlobalSettings.groundLayer))
                            {
                                Vector3 markPos = hit.point;
                                markPos.y = 0.1f;

                                // For fixing the route that spear may fly through the ship
                                Vector3 shipWorldPosition = SingleInstance<BattleController>.Instance.Ship.transform.position;
                                // Example: ship z 10 and minDistanceToShip 5 clamp a hit at z 8 to
                                // z 5.
                                markPos.z = Mathf.Min(shipWorldPosition.z - minDistanceToShip, markPos.z);

                                mark_placeholder_instance.transform.position = markPos;
                            }
                        }
                        else
                        {
                            createMarkInstance();
                        }
                    }
                }
            }
            else
            {
                destroyMarkInstance();
            }

            if (spawnPositionHeap.Count <= MaxBombAmount)
            {
                // Only a new press of touch 0 that hits groundLayer within 100 units records a
                // position, so holding or dragging adds nothing.
                if (touchID == 0 && phase == TouchPhase.Began)
                {
                    RaycastHit hit;
                    Ray ray = Camera.main.ScreenPointToRay(position);
                    if (Physics.Raycast(ray, out hit, 100f, GlobalSettings.groundLayer))
                    {
                        Vector3 spawnPos = hit.point;

                        // For fixing the route that spear may fly through the ship
                        Vector3 shipWorldPosition = SingleInstance<BattleController>.Instance.Ship.transform.position;
                        spawnPos.z = Mathf.Min(shipWorldPosition.z - minDistanceToShip, spawnPos.z);

                        spawnPositionHeap.Add(spawnPos);

                        // The mark sits at the raw hit point, while the stored spawn position uses
                        // the clamped z.
                        Vector3 markPos = hit.point;
                        markPos.y = 0.1f;
                        GameObject markInstance = Instantiate(fx_groundMark_prefab, markPos, fx_groundMark_prefab.transform.rotation) as GameObject;
                        if (markInstance != null)
                        {
                            markInstance.transform.localRotation = Quaternion.Euler(-90, 0, 0);
                            markList.Add(markInstance);

                            var particle = markInstance.GetComponent<ScaleParticles>();
                            if (particle != null)
                            {
                                particle.particleSize = 3;
                                particle.UpdateScale();
                            }

                        }

                        if (ui_num_counter_instance != null)
                        {
                            ui_num_counter_instance.UpdateProgress(spawnPositionHeap.Count);
                        }
                    }
                }
            }

            // Reaching the bomb count ends the QTE straight away; the check runs on every poll,
            // not only after a tap.
            if (spawnPositionHeap.Count >= MaxBombAmount)
            {
                if (ui_num_counter_instance != null)
                {
                    Destroy(ui_num_counter_instance);
                }
                FinishQTE();
            }
        }
    }

    protected override void FinishQTE()
    {
        // The inQte guard means SpawnBomb and the finish delegate run once per QTE, even if this
        // is called again.
        if (inQte)
        {
            inQte = false;

            if (ui_num_counter_instance != null)
            {
                ui_num_counter_instance.Close();
            }

            if (spellMainCoroutine != null)
            {
                SingleInstance<BattleController>.Instance.StopCoroutine(spellMainCoroutine);
            }

            // Running SpawnBomb on BattleController keeps the spawn sequence separate from this
            // component's coroutines.
            SingleInstance<BattleController>.Instance.StartCoroutine(SpawnBomb());
            destroyMarkInstance();

            if (delegateOnSkillQteFinished != null)
            {
                delegateOnSkillQteFinished(this);
            }
        }
    }

    private IEnumerator SpawnBomb()
    {
        List<MegaBombArtisan> mbaList = new List<MegaBombArtisan>();

        for (int i = 0; i < spawnPositionHeap.Count; ++i)
        {
            Vector3 pos = spawnPositionHeap[i] + spawnPositionOffset;
            GameObject totemGO = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(prefab, pos, Quaternion.identity);
            MegaBombArtisan mba = totemGO.GetComponent<MegaBombArtisan>();
            // Example at level 6 with ElementAttack 100 and default values: base damage is 225 × 2
            // = 450 and damage per hit is 75 × 2 = 150.
            mba.baseDamage = CalculatedBaseDamage * calculatedL6DamageMultiplier;
            mba.damagePerHit = CalculatedDamagePerHit * calculatedL6DamageMultiplier;
            mba.SetOwner(owner);
            mba.enableBomb();
            mbaList.Add(mba);

            if (Level >= 3)
            {
                mba.chillOnHit = true;
                mba.elementalEffectParam.duration = CalculatedChillFreezeDur;
                mba.elementalEffectParam.initDegree = chillParam;
            }

            if (Level >= 6)
            {
                mba.knockupZombies = true;
                mba.knockupRangeMultiplier = L6_KnockupRangeMultiplier;
                mba.knockupStrength = L6_KnockupForce;
                mba.knockdownDuration = L6_KnockdownDuration;
                mba.knockupInterval = calculatedL6KnockupInterval;
            }

            if (Level >= 10)
            {
                mba.createHalftimeExplosion = true;
            }

            yield return new WaitForSeconds(delay);
        }

        // Linking is done after every bomb exists, and all bombs share this same list, so each one
        // sees the full set.
        if (Level >= 5)
        {
            for (int i = 0; i < mbaList.Count; ++i)
            {
                mbaList[i].linkHits = true;
                mbaList[i].linkList = mbaList;
            }
        }

        // Marks are returned to the pool before the one-second realtime wait that precedes
        // CastSkillOver.
        ClearMark();
        yield return new WaitForSecondsRealtime(1.0f);

        CastSkillOver();
    }

    private void ClearMark()
    {
        // Every mark goes back to the pool, including the ones created with Instantiate, and the
        // list is emptied for the next cast.
        for (int i = markList.Count - 1; i >= 0; i--)
        {
            GameObject eachMark = markList[i];
            SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(eachMark);
        }
        markList.Clear();
    }
}
