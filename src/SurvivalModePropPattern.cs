/*
 * Places one prop layout on a free stage coordinate point and later removes it. Reading CanSpawn
 * checks the current phase against the configured range and the boss and miniboss switches, then
 * shuffles the candidate Settings. It stores the first unlocked, empty point it finds, together
 * with that setting's index. Spawn must follow a true read: it marks that point occupied, turns
 * the pattern to the setting's angle, instantiates each Unit as a child one at a time with random
 * pauses, and then reveals the preset group. Clear frees the point and kills or destroys the
 * active children; the preset group is hidden in Awake and hidden again by Clear.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class SurvivalModePropPattern : MonoBehaviour
{
    [Header("Preset Objects")]
    public Transform presetObjectGroup;
    /// <summary>
    /// Spawn waits a random time between minSpawnPropInterval and maxSpawnPropInterval after each
    /// unit and each preset child. With the defaults, a ten-unit list takes between 0.2 and 2
    /// seconds.
    /// </summary>
    public float maxSpawnPropInterval = 0.2f;
    public float minSpawnPropInterval = 0.02f;
    public int minPhase = 0;
    public bool enableInMinibossLevel = true;
    public bool enableInBossLevel = true;
    public int maxPhase = 99;

    [HideInInspector]
    public StageCoordinatePoint center;
    /// <summary>
    /// These are the candidate placements. CanSpawn shuffles this list in place on every read, so
    /// currentSettingID indexes the order left by the last read.
    /// </summary>
    public List<Settings> preSettings;
    /// <summary>
    /// These are the props Spawn creates, with offsets relative to the pattern's own transform.
    /// Sort orders them by height.
    /// </summary>
    public List<Unit> list;
    /// <summary>
    /// Index into preSettings of the placement chosen by the last successful CanSpawn; Spawn reads
    /// its angle from here.
    /// </summary>
    private int currentSettingID;

    /// <summary>
    /// Reading this is not a pure check. A true result overwrites center and currentSettingID,
    /// which Spawn relies on, and every read reorders preSettings.
    /// </summary>
    public bool CanSpawn
    {
        get
        {
            LevelLogic currentStage = BattleController.Instance.CurrentStage;
            //phase out of range
            if (currentStage.CurrentPhase < minPhase || currentStage.CurrentPhase > maxPhase)
            {
                return false;
            }

            // Multiples of 9 count as boss phases, including phase 0. Because they are also
            // multiples of 3, turning off enableInMinibossLevel blocks them as well.
            if (currentStage.CurrentPhase % 9 == 0 && !enableInBossLevel)
            {
                return false;
            }

            if (currentStage.CurrentPhase % 3 == 0 && !enableInMinibossLevel)
            {
                return false;
            }

            CustomMethods.ShuffleList(preSettings);
            for (int i = 0; i < preSettings.Count; i++)
            {
                var setting = preSettings[i];
                IntVector2 coordinate;
                // A setting's center is an offset from the stage position. A setting whose world
                // position maps to no coordinate point is skipped.
                if (currentStage.MyStageArea.GetCoordinatePointOfWorldPosition(
                    setting.center.ToVector3() + currentStage.transform.position, out coordinate))
                {
                    var coPoint = currentStage.MyStageArea.GetCoordinatePoint(coordinate.x, coordinate.z);
                    if (coPoint != null && coPoint.isUnlocked)
                    {
                        // The first unlocked, empty point in shuffled order wins, so repeated
                        // reads can pick different placements when several are free.
                        if (coPoint.currentState == StageCoordinatePoint.State.empty)
                        {
                            center = coPoint;
                            currentSettingID = i;
                            return true;
                        }
                    }
                }
            }
            // CanSpawn gives false when no setting has a free point, or when preSettings is empty.
            return false;
        }
    }

    [Header("Editor Only")]
    List<GameObject> spawnedObjectsList;
    List<Rigidbody> frozenRigidbodyList;

    private void Awake()
    {
        spawnedObjectsList = new List<GameObject>();
        frozenRigidbodyList = new List<Rigidbody>();

        if (presetObjectGroup != null)
        {
            // The group stays hidden until Spawn reveals it at the end.
            presetObjectGroup.gameObject.SetActive(false);
        }

    }

    /// <summary>
    /// Units are ordered by ascending positionOffset height, so Spawn creates lower props before
    /// the ones above them. The spawner calls this once at startup.
    /// </summary>
    public void Sort()
    {
        list.Sort((x,y) => { return x.positionOffset.y.CompareTo(y.positionOffset.y); });
    }

    public IEnumerator Spawn(StageArea stageArea)
    {
        if(center == null)
        {
            yield break;
        }

        if ((presetObjectGroup == null && list.Count == 0) || center == null || stageArea == null)
        {
            yield break;
        }
        // The point is marked before the first yield, so CanSpawn on any other pattern sees it as
        // taken while spawning is still running.
        center.currentState = StageCoordinatePoint.State.occupied;

        transform.position = center.position;
        // The pattern rotates around the vertical axis only. For example, angle 90 gives Euler (0,
        // 90, 0), and every unit offset turns with the pattern.
        transform.rotation = Quaternion.Euler(preSettings[currentSettingID].angle * Vector3.up);

        for (int i = 0; i < list.Count; i++)
        {
            var unit = list[i];
            if (unit.prefab == null)
            {
                continue;
            }

            try
            {
                // The prefab's own position and rotation are replaced right after parenting by the
                // unit's local offset and rotation.
                var go = Instantiate(unit.prefab, unit.prefab.transform.position, unit.prefab.transform.rotation);
                go.transform.SetParent(transform);
                go.transform.localPosition = unit.positionOffset;
                go.transform.localRotation = Quaternion.Euler(unit.rotation);
                spawnedObjectsList.Add(go);

                var rigidbody = go.GetComponent<Rigidbody>();
                // Non-kinematic bodies are frozen while the rest of the pattern appears, and they
                // are recorded so that only those are released at the end. Bodies that were
                // already kinematic stay as they are.
                if (rigidbody != null && rigidbody.isKinematic == false)
                {
                    rigidbody.isKinematic = true;
                    frozenRigidbodyList.Add(rigidbody);
                }

                var spawnableObject = go.GetComponent<SurvivalModeSpawnableObject>();
                if (spawnableObject != null)
                {
                    // Spawnable objects that are not CollectiveItems rise and then fall back to
                    // the ground on their own.
                    spawnableObject.LiftAndDrop();
                }
            }
            catch (System.Exception e)
            {
                if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH))
                {
                    Debug.LogErrorFormat("Failed to find a coordinate point for spawning prop pattern. " + e);
                }
            }
            // The pause also follows a unit that threw, but not a unit skipped for having no
            // prefab.
            yield return new WaitForSeconds(Random.Range(minSpawnPropInterval, maxSpawnPropInterval));
        }

        if (presetObjectGroup != null)
        {
            // Children are switched on one at a time, with the same random pauses, before the
            // group itself is activated.
            for (int i = 0; i < presetObjectGroup.childCount; i++)
            {
                if (presetObjectGroup.GetChild(i) != null)
                {
                    presetObjectGroup.GetChild(i).gameObject.SetActive(true);
                }
                yield return new WaitForSeconds(Random.Range(minSpawnPropInterval, maxSpawnPropInterval));
            }
            presetObjectGroup.gameObject.SetActive(true);
        }

        try
        {
            // Physics resumes for every frozen body at once, after the last prop and preset child
            // have appeared.
            for (int i = 0; i < frozenRigidbodyList.Count; i++)
            {
                frozenRigidbodyList[i].isKinematic = false;
            }
        }
        catch (System.Exception e)
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH))
            {
                Debug.LogErrorFormat("Failed to find a coordinate point for spawning prop pattern. " + e);
            }
        }        
    }

    /// <summary>
    /// The center point is freed first, so CanSpawn can choose it again even if removing the props
    /// fails.
    /// </summary>
    public void Clear()
    {
        if (center != null)
        {
            center.currentState = StageCoordinatePoint.State.empty;
        }

        bool clearFailed = false;

        int transformChildCount = transform.childCount;
        try
        {
            // The loop walks backwards over the child count taken before it starts.
            for (int i = transformChildCount-1; i >= 0; i--)
            {
                var go = transform.GetChild(i).gameObject;
                // Only active children are removed; inactive ones are left under the pattern.
                if (go != null && go.activeSelf)
                {
                    var logic = go.GetComponent<SpawnItemLogic>();
                    if (logic != null)
                    {
                        logic.enabled = false;
                    }

                    if (ExecuteEvents.CanHandleEvent<IDeath>(go))
                    {
                        // Objects with an IDeath handler get OnDeath(0, true) instead of Destroy,
                        // so their own death handling runs.
                        ExecuteEvents.Execute<IDeath>(go, null, (x, y) => x.OnDeath(0, true));
                    }
                    else
                    {
                        Destroy(go);
                    }
                }
            }
        }
        catch(System.Exception e)
        {
            // After a failure, the remaining children are left in place, and the whole pattern
            // object is deactivated below instead.
            clearFailed = true;
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH))
            {
                Debug.LogErrorFormat("Failed to clear a prop pattern {0}. disable the pattern directly. Exception: {1}", this.name, e);
            }
        }


        // Both lists are emptied even after a failure, so the next Spawn starts with empty lists.
        spawnedObjectsList.Clear();
        frozenRigidbodyList.Clear();

        if (presetObjectGroup != null)
        {
            presetObjectGroup.gameObject.SetActive(false);
        }

        if(clearFailed)
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// One prop: a prefab placed at positionOffset with Euler angles rotation, both in the
    /// pattern's local space.
    /// </summary>
    [System.Serializable]
    public struct Unit
    {
        public GameObject prefab;
        public Vector3 positionOffset;
        public Vector3 rotation;
    }

    /// <summary>
    /// One candidate placement. After ToVector3, center is added to the stage position and must
    /// land on a coordinate point; angle is in degrees around the vertical axis.
    /// </summary>
    [System.Serializable]
    public struct Settings
    {
        public IntVector2 center;
        public int angle;
    }
}
