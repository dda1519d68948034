/*
 * Lets the player draw an ice wall on the ground during the skill's input phase, then builds the
 * wall. SkillCoroutine polls CheckPlayerInput every frame while inQte holds. Finger moves that hit
 * the ground layer become evenly spaced points in spawnPositions and fill a progress bar measured
 * against maxWallLength. FinishQTE hands those points to SpawnWall, which groups them into wall
 * units, gives each its owner and lifetime, and ends the cast. After Duration it may leave a water
 * surface at the walls' centre. A mark object follows the cursor only for joystick input.
 */
using Rewired;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class UltimateSkill_IceWall : UltimateSkill
{
    [Header("Icewall")]
    public float durationIncrement = 2f;
    public int base_maxWallLength = 18;
    public int maxWallLengthIncrement = 3;
    /// <summary>
    /// Wall length grows with level: level 1 gives 18, and level 3 gives 18 + 2 * 3 = 24.
    /// </summary>
    private int maxWallLength
    {
        get
        {
            return base_maxWallLength + (level - 1) * maxWallLengthIncrement;
        }
    }
    public GameObject icewall_path_prefab = default;
    public GameObject mark_prefab = default;
    public GameObject icewall_prefab = default;
    public GameObject ui_hint_prefab = default;
    public bool showIcewallPath = true;

    [Header("Refresh retrieve ball cd")]
    public bool resetBallistaCooldown;

    [Header("Melt")]
    public bool generateWaterSurface;
    public float waterSurface_duration = 10f;
    public GameObject waterSurface_prefab = default;
    /// <summary>
    /// Counts how many nodes spaced maxNodeDistance apart fit in the wall length, rounded up; at
    /// level 1 that is about 18 / 0.3 = 60.
    /// </summary>
    private int CalculateMaxNodeCount()
    {
        return Mathf.CeilToInt(maxWallLength / maxNodeDistance);
    }

    /// <summary>
    /// Stores the given list itself, not a copy, so later drawing adds to and clears the caller's
    /// list.
    /// </summary>
    public void SetSpawnPositions(List<Vector3> _spawnPositions)
    {
        spawnPositions = _spawnPositions;
    }
    public List<Vector3> GetSpawnPositions()
    {
        return spawnPositions;
    }
    List<GameObject> icewall_list;
    public List<GameObject> IcewallList => icewall_list;
    /// <summary>
    /// Raised once for each new spawn point, with its position; OnIcewallRedraw is raised when a
    /// stroke that is too short is thrown away.
    /// </summary>
    public Action<Vector3> OnIcewallDraw;
    public Action OnIcewallRedraw;

    public override int Level 
    { 
        get => base.Level; 
        set
        {
            base.Level = value; 
            // At level 3 and up, the retrieve-ball cooldown is reset when the wall is finished; at
            // level 5 and up, a water surface is added after the walls expire.
            if (level >= 3)
            {
                resetBallistaCooldown = true;
            }

            if (level >= 5)
            {
                generateWaterSurface = true;
            }

            // Each Level set adds only the difference from the bonus already applied, so the
            // total duration bonus stays durationIncrement * (level - 1).
            float targetDurationBonus = durationIncrement * (level - 1);
            durationMod = new AttributeModifier(targetDurationBonus - appliedDurationBonus, AttributeModifierAlgorithmType.Addition);
            appliedDurationBonus = targetDurationBonus;

            DurationAttribute.AddModifier(durationMod);
        }
    }
    private AttributeModifier durationMod;
    private float appliedDurationBonus = 0f;

    /// <summary>
    /// These are the ground spacing between wall units, the spacing between sampled stroke points,
    /// and the share of maxWallLength a stroke must exceed to be accepted.
    /// </summary>
    float minDistanceBetweenWallUnit = 1.2f;
    float maxNodeDistance = 0.3f;
    float minDistanceRatio = 0.2f;

    /// <summary>
    /// Drawing state for the current stroke: whether its first point is recorded, the last recorded
    /// point, the latest ground hit under the finger, and the stroke length so far.
    /// </summary>
    bool hasDrewValidWall = false;
    Vector3 lastSpawnPosition;
    Vector3 curFingerPosition;
    float totalLenth = 0f;
    List<Vector3> spawnPositions;
    Vector3[] icewall_path_nodes;
    int maxNodeCount;
    /// <summary>
    /// Allocates the buffers once, so icewall_path_nodes keeps the length computed from the level
    /// at this point, even though SkillHintCoroutine recomputes maxNodeCount later.
    /// </summary>
    void Awake()
    {
        maxNodeCount = CalculateMaxNodeCount();

        spawnPositions = new List<Vector3>();
        icewall_path_nodes = new Vector3[maxNodeCount];
        icewall_list = new List<GameObject>();
    }
    public override void CastSkillBegan(GameObject target, Vector3 position)
    {
        // Only a fresh cast resets the stroke and the wall list; a call made while the skill is
        // already active does nothing here.
        if (!isActive)
        {
            base.CastSkillBegan(target, position);

            totalLenth = 0f;
            hasDrewValidWall = false;
            spawnPositions.Clear();
            icewall_list.Clear();

            createPlaceholderInstance();
        }
    }

    UISkillHintProgressView ui_skill_hint_instance;
    GameObject icewall_placeholder_instance;

    public void createPlaceholderInstance()
    {
        // The mark is made only for joystick input and starts 20 units behind the stage origin,
        // parented to the stage, until the first aim moves it.
        if (SingleInstance<InputController>.Instance.LastKnownInput == ControllerType.Joystick)
        {
            if (icewall_placeholder_instance == null)
            {
                icewall_placeholder_instance = GameObject.Instantiate(mark_prefab, SingleInstance<BattleController>.Instance.CurrentStage.transform.position + Vector3.back * 20 + Vector3.up * 0.1f, mark_prefab.transform.rotation, SingleInstance<BattleController>.Instance.CurrentStage.transform);
            }
        }
    }
    public void destroyPlaceholderInstance()
    {
        // The field is not set to null, but Unity's overloaded null check reports the destroyed
        // object as null afterwards, which lets createPlaceholderInstance build a new one.
        if (icewall_placeholder_instance != null)
        {
            GameObject.Destroy(icewall_placeholder_instance);
        }
    }
    protected override IEnumerator SkillCoroutine()
    {
        // Waits one frame, then runs the hint on BattleController so it runs apart from this
        // component's coroutines, and polls input every frame until inQte is cleared.
        yield return null;
      
        spellHintCoroutine = SingleInstance<BattleController>.Instance.StartCoroutine(SkillHintCoroutine());

        inQte = true;

        yield return new WaitUntil(() =>
        {
            if (!inQte)
                return true;

            CheckPlayerInput(SingleInstance<InputController>.Instance.CurPressingPosition, SingleInstance<InputController>.Instance.CurrentTouchID, SingleInstance<InputController>.Instance.CurTouchPhase);
            return false;
        });
    }
    protected override IEnumerator SkillHintCoroutine()
    {
        // Nothing is shown until canInput is true. The 1.7 s delay uses real time, so it passes
        // even when time scale is slowed; afterwards every path node is reset to the main ball's
        // position.
        yield return new WaitUntil(() =>
        {
            return canInput;
        });
        

        ui_skill_hint_instance = GameObject.Instantiate(ui_hint_prefab).GetComponent<UISkillHintProgressView>();
       
        ui_skill_hint_instance.MySkill = this;

        ui_skill_hint_instance.ShowUI();

        if (!SingleInstance<BattleController>.Instance.isDisableSkillHint)
        {
            if (learnedSkill)
            {
                yield return new WaitForSecondsRealtime(1.7f);
            }

            if (ui_skill_hint_instance != null)
            {
                ui_skill_hint_instance.ShowUIHint();
            }
        }
   

        maxNodeCount = CalculateMaxNodeCount();

        for (int i = 0; i < icewall_path_nodes.Length; ++i)
        {
            ref Vector3 node = ref icewall_path_nodes[i];
            node = SingleInstance<BattleController>.Instance.MainBall.transform.position;
        }
    

        yield return null;
    }

    public override void CastSkillOver()
    {
        if (isActive)
        {
            base.CastSkillOver();

            ClearMark();
            // Clears the stroke flag and reopens input, so the next cast starts from a fresh
            // touch.
            isStartDraw = false;
            canInput = true;
        }
    }

    GameObject icewall_path_go;

    void ClearMark() 
    {
        if (icewall_path_go != null)
        {
            GameObject.Destroy(icewall_path_go);
        }
    }

    

    bool isStartDraw;
    private void CheckPlayerInput(Vector2 position, int touchID, TouchPhase phase)
    {
        // Input counts only during the drawing phase.
        if (!inQte || !canInput)
            return;

        // With joystick input, the mark follows the ground hits of touch 0; with any other input
        // it is removed.
        if (SingleInstance<InputController>.Instance.LastKnownInput == ControllerType.Joystick)
        {
            if (icewall_placeholder_instance != null)
            {
                if (touchID == 0)
                {
                    if (phase == TouchPhase.Began || phase == TouchPhase.Moved)
                    {
                        Ray ray = Camera.main.ScreenPointToRay(position);
                        RaycastHit hit;
                        if (Physics.Raycast(ray, out hit, 100f, GlobalSettings.groundLayer))
                        {
                            icewall_placeholder_instance.transform.position = hit.point + Vector3.up * 0.1f;
                        }
                    }
                }
            }
            else
            {
                createPlaceholderInstance();
            }

            
         
        }
        else
        {
            destroyPlaceholderInstance();
        }

        
        // A stroke starts only on touch 0 Began, and that touch records no point, so the first
        // point comes from the next Moved.
        if (!isStartDraw)
        {
            if (touchID == 0)
            {
                if (phase == TouchPhase.Began)
                {
                    isStartDraw = true;
                }
            }
        }
        else
        {
            if (isStartDraw)
            {
                if (touchID == 0)
                {
                    if (phase == TouchPhase.Moved)
                    {
                        Ray ray = Camera.main.ScreenPointToRay(position);
                        RaycastHit hit;
                        if (Physics.Raycast(ray, out hit, 100f, GlobalSettings.groundLayer))
                        {
                            // Points sit at height 0.1, and the clamp below keeps them at least 3
                            // units short of the stage origin in z: with the stage at z = 10, a
                            // hit at z = 8 becomes z = 7.
                            curFingerPosition = hit.point;
                            curFingerPosition.y = 0.1f;

                            float hit_z_line = SingleInstance<BattleController>.Instance.CurrentStage.transform.position.z - 3f;
                            if (hit_z_line < curFingerPosition.z)
                            {
                                curFingerPosition.z = hit_z_line;
                            }

                            if (showIcewallPath && icewall_path_go == null)
                            {
                                icewall_path_go = GameObject.Instantiate(icewall_path_prefab, curFingerPosition, icewall_path_prefab.transform.rotation);
                            }

                            float distance = CustomMethods.GetHorizontalDistance(lastSpawnPosition, curFingerPosition);
                            // Hits within maxNodeDistance of the last point are ignored, so the
                            // finger must move more than 0.3 before anything is recorded.
                            if (distance > maxNodeDistance)
                            {
                                // The first accepted hit is stored as it is and adds nothing to
                                // the length.
                                if (!hasDrewValidWall)
                                {
                                    hasDrewValidWall = true;
                                    totalLenth = 0f;
                                    spawnPositions.Add(curFingerPosition);
                                    OnIcewallDraw?.Invoke(curFingerPosition);
                                }
                                else
                                {
                                    // Fills the gap with points every maxNodeDistance from the
                                    // last point: a 1.0 move gives floor(1.0 / 0.3) = 3 points, at
                                    // 0.3, 0.6 and 0.9. The 0.1 remainder gets no point, but the
                                    // full 1.0 is added to the length and the next gap starts at
                                    // the finger.
                                    int spawnCount = Mathf.FloorToInt(distance / maxNodeDistance);
                                    Vector3 direction = (curFingerPosition - lastSpawnPosition).normalized;
                                    Vector3 newSpawnPostion = curFingerPosition;
                                    for (int i = 1; i <= spawnCount; ++i)
                                    {
                                        newSpawnPostion = lastSpawnPosition + i * direction * maxNodeDistance;
                                        spawnPositions.Add(newSpawnPostion);
                                        OnIcewallDraw?.Invoke(newSpawnPostion);
                                    }

                                    totalLenth += (curFingerPosition - lastSpawnPosition).magnitude;
                                }

                                if (showIcewallPath && icewall_path_go != null)
                                {
                                    icewall_path_go.transform.position = curFingerPosition;
                                }
                                lastSpawnPosition = curFingerPosition;

                                if (ui_skill_hint_instance != null)
                                {
                                    // At level 1, drawing 9 units gives 9 / 18 = 0.5.
                                    float progress = totalLenth / maxWallLength;
                                    progress = Mathf.Clamp(progress, 0f, 1f);
                                    ui_skill_hint_instance.UpdateProgress(progress);
                                }

                                // Reaching the full length ends the drawing without waiting for
                                // the finger to lift.
                                if (totalLenth >= maxWallLength)
                                {
                                    if (inQte)
                                    {
                                        FinishQTE();
                                    }
                                }
                            }
                        }
                    }
                    else if (phase == TouchPhase.Ended)
                    {
                        // Lifting the finger accepts the stroke only if it exceeds
                        // minDistanceRatio of the length. At level 1 with 0.2, that means more
                        // than 3.6 units; otherwise the stroke is discarded.
                        if (totalLenth / maxWallLength <= minDistanceRatio)
                        {
                            ForceRedraw();
                        }
                        else
                        {
                            FinishQTE();
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Throws away the stroke but keeps inQte true, so SkillCoroutine keeps polling and the player
    /// can draw again. lastSpawnPosition is left as it is, so the next first point must be more
    /// than maxNodeDistance from where the old stroke ended.
    /// </summary>
    public void ForceRedraw()
    {
        ui_skill_hint_instance.UpdateProgress(0f);
        spawnPositions.Clear();
        totalLenth = 0f;
        isStartDraw = false;
        hasDrewValidWall = false;
        inQte = true;

        ClearMark();
        OnIcewallRedraw?.Invoke();
    }

    protected override void FinishQTE()
    {
        base.FinishQTE();

        ClearMark();

        // Walls are built only when a point was recorded; the retrieve-ball reset below runs
        // either way.
        if (hasDrewValidWall)
        {
            if (ui_skill_hint_instance != null)
            {
                ui_skill_hint_instance.Close();
                ui_skill_hint_instance = null;
            }

            SingleInstance<BattleController>.Instance.StartCoroutine(SpawnWall());

            destroyPlaceholderInstance();
        }

        if (resetBallistaCooldown)
        {
            SingleInstance<BattleController>.Instance.ResetRetrieveBallCooldown();
        }
    }
    
    /// <summary>
    /// Walks the points once and spawns one unit per frame. The first point gets a unit; each later
    /// unit takes points until their summed horizontal spacing reaches minDistanceBetweenWallUnit
    /// or the list ends. With points 0.3 apart, that is four or five points per unit depending on
    /// float rounding, so units land about 1.2 apart, and the last unit may cover less.
    /// </summary>
    public IEnumerator SpawnWall()
    {
        Vector3 lastPoint = Vector3.zero;
        Vector3 curPoint = Vector3.zero;
        Vector3 startPoint = Vector3.zero;
        float distance = 0f;

        for (int i = 0; i < spawnPositions.Count;)
        {
            if (i == 0)
            {
                lastPoint = curPoint = startPoint = spawnPositions[i];
                ++i;
            }
            else
            {
                distance = 0f;
                startPoint = spawnPositions[i];
                do
                {
                    curPoint = spawnPositions[i];
                    distance += CustomMethods.GetHorizontalDistance(lastPoint, curPoint);
                    lastPoint = curPoint;
                    i++;
                } while (distance < minDistanceBetweenWallUnit && i < spawnPositions.Count);
            }

            GameObject wallUnit = GameObject.Instantiate(icewall_prefab, curPoint, icewall_prefab.transform.rotation);
            wallUnit.transform.SetParent(SingleInstance<BattleController>.Instance.CurrentStage.transform);
            if (wallUnit != null)
            {
                if (wallUnit.activeSelf)
                {
                    // Each unit's forward axis is the direction of the stretch it covers, turned
                    // 90 degrees about the vertical.
                    Vector3 dir = curPoint - startPoint;

                    Vector3 lookAt = Quaternion.Euler(0, -90, 0) * dir;
                    wallUnit.transform.rotation = Quaternion.LookRotation(lookAt, Vector3.up);

                    icewall_list.Add(wallUnit);

                    IceWall icewall = wallUnit.GetComponent<IceWall>();
                    if (icewall != null)
                    {
                        icewall.SetOwner(owner);

                        icewall.DelayedDeath(Duration);
                    }
                }
            }
            yield return null;
        }

        // The cast ends once all units exist; the wait below then counts Duration - 0.1 seconds
        // from that point before checking for surviving walls.
        CastSkillOver();

        timer = Duration - 0.1f;
        yield return new WaitUntil(() =>
        {
            if (timer > 0f)
            {
                timer -= Time.deltaTime;
                return false;
            }
            return true;
        });

        if (icewall_list.Count > 0)
        {
            // Find returns the first surviving wall, and a destroyed one converts to false, so the
            // water surface needs at least one unit still alive; this also keeps the count in
            // CreateWaterSurface above zero.
            if (icewall_list.Find(iw => iw != null))
            {
                CreateWaterSurface();
            }
        }
    }

    private void CreateWaterSurface()
    {
        if (waterSurface_prefab == null || !generateWaterSurface)
            return;

        // The water surface sits at the average position of the surviving units: walls at x = 0
        // and x = 2 give x = 1.
        Vector3 centerPoint = Vector3.zero;
        int activeIcewallCount = 0;
        for(int i = 0; i < icewall_list.Count; ++i)
        {
            if (icewall_list[i] != null)
            {
                centerPoint += icewall_list[i].transform.position;
                ++activeIcewallCount;
            }
        }

        centerPoint /= activeIcewallCount;

        GameObject waterSurface = GameObject.Instantiate(waterSurface_prefab, centerPoint, waterSurface_prefab.transform.rotation);

        // The duration is passed through Unity's event system to whatever IGroundSurface component
        // the instance carries.
        ExecuteEvents.Execute<IGroundSurface>(waterSurface, null, (x, y) =>
        {
            x.SetTime(waterSurface_duration);
        });
    }

    /// <summary>
    /// Changes the share of maxWallLength a lifted stroke must exceed, as checked on
    /// TouchPhase.Ended.
    /// </summary>
    public void SetMinDistanceRatio(float r)
    {
        minDistanceRatio = r;
    }
}
