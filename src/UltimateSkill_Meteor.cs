/*
 * Lets the player tap points on the ground for a meteor strike, then drops one meteor on each
 * point. CastSkillBegan resets the state for each cast. SkillCoroutine then starts the counter
 * hint and feeds CheckPlayerInput every frame while inQte is true; each ground hit is stored in
 * spawnPositionHeap with a mark object in markList. When enough points are stored, FinishQTE ends
 * input and starts SpawnMeteor. SpawnMeteor launches the meteors in tap order, explodes each one
 * on arrival, leaves oil at the first point at high level, returns the marks to the pool and
 * finally calls CastSkillOver. With a mouse, a placeholder mark follows the cursor over the
 * ground.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class UltimateSkill_Meteor : UltimateSkill
{
    [Header("Meteor")]
    public int baseMaxMeteorAmount = 4;
    public int maxMeteorIncrementPerLevel = 1;
    public GameObject fx_meteor_prefab;
    public GameObject ui_num_counter_prefab;
    public GameObject fx_groundMark_prefab;

    public float moveDuration = 0.5f;
    /// <summary>
    /// Added to each tapped point to get the meteor's start, so meteors fall from 10 units up and 4
    /// to the left onto the point.
    /// </summary>
    public Vector3 spawnPositionOffset = new Vector3(-4, 10, 0);

    public SkillGrowableValue_Float meteorDamageMul_v1;
    public SkillGrowableValue_Float meteorDamageMul_v2;
    int maxMeteorAmount = 4;
    /// <summary>
    /// Seconds between one meteor launch and the next in SpawnMeteor.
    /// </summary>
    float delay = 0.05f;
    /// <summary>
    /// Counts meteors that have reached their target in the current cast, so that only the first
    /// arrival spawns oil; CastSkillBegan resets it.
    /// </summary>
    int explodedMeteorIndex;

    /// <summary>
    /// Ground points hit by taps, in tap order; SpawnMeteor reads it by index, and index 0 is where
    /// the oil surface goes.
    /// </summary>
    protected List<Vector3> spawnPositionHeap;
    /// <summary>
    /// One mark per stored point; ClearMark hands them to the object pool once every meteor has
    /// been launched.
    /// </summary>
    List<GameObject> markList;
    /// <summary>
    /// Mouse-only cursor mark that follows the pointer over the ground; it is never one of the
    /// stored points.
    /// </summary>
    GameObject mark_placeholder_instance;

    UISkillHintNumCounterView ui_num_counter_instance;

    [Header("Oil")]
    public int oilSurface_level = 10;
    public string oilSurface_prefab_path = "Prefabs/Items/item_surface_oil";
    public float oilSurface_baseDuration = 15;


    [Header("Extra Bounces")]
    public int extraBounce_level = 10;
    public int extraBounce_amount = 2;
    bool doMeteorBounce = false;
    GameObject oilSurface_prefab;

    public override int Level
    {
        get
        {
            return base.Level;
        }

        set
        {
            base.Level = value;

            // Bonus targets stop growing after level 4: with defaults, level 1 gives 0 * 1 + 4 = 4
            // targets, level 3 gives 2 + 4 = 6, and level 4 or higher gives 3 + 4 = 7.
            maxMeteorAmount = Mathf.Min(3, level - 1) * maxMeteorIncrementPerLevel + baseMaxMeteorAmount;

            // From level 5, SpawnMeteor gives each meteor one bounce.
            if (level >= 5)
            {
                doMeteorBounce = true;
            }
        }
    }

    public override void CastSkillBegan(GameObject target, Vector3 position)
    {
        base.CastSkillBegan(target, position);
        // Lists are created on first use and cleared on every cast, so points and marks from an
        // earlier cast never carry over.
        if (spawnPositionHeap == null)
        {
            spawnPositionHeap = new List<Vector3>();
        }

        if (markList == null)
        {
            markList = new List<GameObject>();
        }
        explodedMeteorIndex = 0;
        spawnPositionHeap.Clear();
        markList.Clear();
        createMarkInstance();
    }

    public void createMarkInstance()
    {
        // Only mouse input gets a placeholder, and the null check keeps it to one. It starts 20
        // units behind the stage center and 0.1 above it, parented to the stage, until
        // CheckPlayerInput moves it under the cursor.
        if (SingleInstance<InputController>.Instance.LastKnownInput == Rewired.ControllerType.Mouse)
        {
            if (mark_placeholder_instance == null)
            {
                mark_placeholder_instance = Instantiate(fx_groundMark_prefab, SingleInstance<BattleController>.Instance.CurrentStage.transform.position + Vector3.back * 20 + Vector3.up * 0.1f, fx_groundMark_prefab.transform.rotation, SingleInstance<BattleController>.Instance.CurrentStage.transform);
                ScaleParticles sp = mark_placeholder_instance.GetComponent<ScaleParticles>();
                if (sp != null)
                {
                    // Uses the same particle size 3 as the marks placed by taps.
                    sp.particleSize = 3;
                    sp.UpdateScale();
                }
            }
        }
    }

    public void destroyMarkInstance()
    {
        // Unity's overloaded null check treats a destroyed object as null, so createMarkInstance
        // can build a new placeholder later.
        if (mark_placeholder_instance != null)
        {
            Destroy(mark_placeholder_instance);
        }
    }

    protected override IEnumerator SkillCoroutine()
    {
        // Waits one frame before starting the hint and enabling input.
        yield return null;
        // The hint coroutine runs on BattleController, not on this component.
        spellHintCoroutine = SingleInstance<BattleController>.Instance.StartCoroutine(SkillHintCoroutine());
        inQte = true;
        // The predicate also serves as the per-frame input poll: while inQte is true it passes the
        // current pointer state to CheckPlayerInput, and it ends once FinishQTE clears inQte.
        yield return new WaitUntil(() =>
        {
            if (inQte == false)
            {
                return true;
            }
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
                // The counter starts from the number of targets the player must place.
                ui_num_counter_instance.ShowUI(maxMeteorAmount);

                if (SingleInstance<BattleController>.Instance.isDisableSkillHint == false)
                {
                    yield return new WaitUntil(() =>
                    {
                        return (SingleInstance<BattleController>.Instance.InCinematic == false);
                    });
                    // An already learned skill waits a further 2.5 unscaled seconds before the
                    // hint, so time scale does not change this wait.
                    if (learnedSkill)
                    {
                        yield return new WaitForSecondsRealtime(2.5f);
                    }

                    // Checked again because FinishQTE may have closed and cleared the counter
                    // during the waits.
                    if (ui_num_counter_instance != null)
                    {
                        ui_num_counter_instance.ShowUIHint();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Handles one frame of pointer state during the input phase: it moves the mouse placeholder,
    /// stores a ground point on a fresh press and ends the phase once enough points are stored.
    /// </summary>
    void CheckPlayerInput(Vector2 position, int touchID, TouchPhase phase)
    {
        if (inQte)
        {
            // canInput pauses taps without leaving the input phase.
            if (canInput == false)
            {
                return;
            }
            if (SingleInstance<InputController>.Instance.LastKnownInput == Rewired.ControllerType.Mouse)
            {
                //Mouse input
                if (touchID == 0 && (phase == TouchPhase.Moved || phase == TouchPhase.Began))
                {
                    // The placeholder tracks the pointer on press and drag; if it was destroyed,
                    // it is rebuilt here and starts tracking on the next event.
                    if (mark_placeholder_instance != null)
                    {
                        RaycastHit hit;
                        Ray ray = Camera.main.ScreenPointToRay(position);
                        if (Physics.Raycast(ray, out hit, 100f, GlobalSettings.groundLayer))
                        {
                            // Raised 0.1 above the hit point so the mark shows just above the
                            // ground surface.
                            mark_placeholder_instance.transform.position = hit.point + Vector3.up * 0.1f;
                        }
                    }
                    else
                    {
                        createMarkInstance();
                    }
                }
            }
            else
            {
                // Touch or pad input has no cursor, so the placeholder is removed.
                destroyMarkInstance();
            }


            // A point is stored only on a fresh press of touch 0 whose ray hits the ground layer
            // within 100 units; drags and misses add nothing.
            if (spawnPositionHeap.Count <= maxMeteorAmount && touchID == 0 && phase == TouchPhase.Began)
            {
                RaycastHit hit;
                Ray ray = Camera.main.ScreenPointToRay(position);
                if (Physics.Raycast(ray, out hit, 100f, GlobalSettings.groundLayer))
                {
                    spawnPositionHeap.Add(hit.point);
                    Vector3 markPos = hit.point;
                    // Tap marks use a fixed height of 0.1 rather than the height of the hit,
                    // unlike the placeholder.
                    markPos.y = 0.1f;
                    GameObject markGO = Instantiate(fx_groundMark_prefab, markPos, fx_groundMark_prefab.transform.rotation, null);

                    if (markGO != null)
                    {
                        // Rotation is forced so the mark lies flat on the ground.
                        markGO.transform.localRotation = Quaternion.Euler(-90, 0, 0);
                        markList.Add(markGO);
                        ScaleParticles sp = markGO.GetComponent<ScaleParticles>();
                        if (sp != null)
                        {
                            sp.particleSize = 3;
                            sp.UpdateScale();
                        }
                    }

                    if (ui_num_counter_instance != null)
                    {
                        ui_num_counter_instance.UpdateProgress(spawnPositionHeap.Count);
                    }
                }
            }

            // Input ends as soon as the stored count reaches maxMeteorAmount; at level 1 with
            // defaults, the fourth tap triggers FinishQTE.
            if (spawnPositionHeap.Count >= maxMeteorAmount)
            {
                FinishQTE();
                return;
            }
        }
    }

    protected override void FinishQTE()
    {
        // The inQte guard makes the body run once per cast, even if FinishQTE is called again.
        if (inQte)
        {
            inQte = false;

            if (ui_num_counter_instance != null)
            {
                ui_num_counter_instance.Close();
                ui_num_counter_instance = null;
            }
            if (spellMainCoroutine != null)
            {
                // SpawnMeteor is started on BattleController after this, so stopping
                // spellMainCoroutine does not stop the meteors.
                SingleInstance<BattleController>.Instance.StopCoroutine(spellMainCoroutine);
            }
            SingleInstance<BattleController>.Instance.StartCoroutine(SpawnMeteor());
            // The placeholder is removed here, while the tap marks stay until SpawnMeteor calls
            // ClearMark.
            destroyMarkInstance();
            if (delegateOnSkillQteFinished != null)
            {
                delegateOnSkillQteFinished(this);
            }
        }
    }

    IEnumerator SpawnMeteor()
    {
        // Meteors launch one per delay in tap order; each falls from its point plus
        // spawnPositionOffset down to the point over moveDuration.
        int index = 0;
        while (index < spawnPositionHeap.Count)
        {
            Vector3 targetPosition = spawnPositionHeap[index];
            targetPosition += spawnPositionOffset;
            GameObject go = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_meteor_prefab, targetPosition, fx_meteor_prefab.transform.rotation);
            if (go != null)
            {
                Meteor meteor = go.GetComponent<Meteor>();
                // Bounce count is 1 from level 5, plus extraBounce_amount from extraBounce_level;
                // with defaults, level 10 gives 1 + 2 = 3.
                if (doMeteorBounce)
                {
                    meteor.maxBounceAmount = 1;
                }
                if (level >= extraBounce_level)
                {
                    meteor.maxBounceAmount += extraBounce_amount;
                }
                // The element damage multiplier is the sum of two growable values at the current
                // level.
                meteor.damageParam.elementMultiplier = meteorDamageMul_v1.finalValue(level) + meteorDamageMul_v2.finalValue(level);
                meteor.SetActive(true);

                // Ownership is passed to every component on the meteor that handles
                // IHasOwner<Character>.
                ExecuteEvents.Execute<IHasOwner<Character>>(go, null, (x, y) => x.SetOwner(owner));

                MoveToAnimation mta = meteor.GetComponent<MoveToAnimation>();
                // A MoveToAnimation is added only if the object lacks one, so a pooled meteor that
                // already carries it reuses it.
                if (mta == null)
                {
                    mta = meteor.gameObject.AddComponent<MoveToAnimation>();
                }
                mta.MoveTo(spawnPositionHeap[index], moveDuration, EaseType.none, null, (x) =>
                {
                    // The arrival callback runs once per meteor. Only the first meteor to land,
                    // while explodedMeteorIndex is still 0, spawns oil, and it puts the oil at
                    // spawnPositionHeap[0], the first tapped point, whichever meteor lands first.
                    if (explodedMeteorIndex == 0)
                    {
                        if (level >= oilSurface_level)
                        {
                            SpawnOilSurface(spawnPositionHeap[0]);
                        }
                    }
                    explodedMeteorIndex++;
                    // The arrived object x is exploded through IBomb with zero delay.
                    ExecuteEvents.Execute<IBomb>(x, null, (y, z) => y.Explode(0f));
                });
            }
            yield return new WaitForSeconds(delay);
            index++;
        }
        // Marks go back to the pool as soon as the last meteor is launched, before the meteors
        // land.
        ClearMark();
        // With defaults this waits 0.5 + 1 = 1.5 unscaled seconds, longer than the 0.5 s fall of
        // the last meteor.
        yield return new WaitForSecondsRealtime(moveDuration + 1f);
        CastSkillOver();
    }

    void SpawnOilSurface(Vector3 pos)
    {
        // The prefab is loaded from Resources once and kept in oilSurface_prefab.
        if (oilSurface_prefab == null)
        {
            oilSurface_prefab = Resources.Load<GameObject>(oilSurface_prefab_path);
        }
        if (oilSurface_prefab != null)
        {
            // Oil is placed at ground height 0 and lasts oilSurface_baseDuration seconds, 15 by
            // default.
            pos.y = 0;
            GameObject go = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(oilSurface_prefab, pos, oilSurface_prefab.transform.rotation);
            GroundSurfaceOil surface = go.GetComponent<GroundSurfaceOil>();
            surface.SetTime(oilSurface_baseDuration);
        }
    }

    void ClearMark()
    {
        // Each mark is handed to the pool, then the list is emptied for the next cast.
        for (int i = markList.Count - 1; i >= 0; i--)
        {
            GameObject go = markList[i];
            SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(go);
        }
        markList.Clear();
    }
}
