/*
 * Picks one prop pattern and plays its spawn inside a cinematic; the caller clears it later. Start
 * collects the normal patterns from this object's children and the boss patterns from a separate
 * group, and sorts each pattern's units. Spawn moves a persistent, reshuffled index through the
 * array for the chosen mode. It skips patterns already used this round and those whose CanSpawn is
 * false, then waits on the chosen pattern's own coroutine. Only the last chosen pattern is kept
 * for Clear.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SurvivalModePropSpawner : MonoBehaviour
{
    /// <summary>
    /// Selects which pattern array Spawn draws from.
    /// </summary>
    public enum Mode
    {
        normal,
        boss
    }

    public SurvivalModeSpawnerAttribute attribute;
    public List<SurvivalModeSpawnableObject> spawnableObjects;

    public SurvivalModeStageController StageController
    {
        get
        {
            return (SurvivalModeStageController)BattleController.Instance.CurrentStage;
        }
    }

    public GameObject bossPropPatternsGroup;

    SurvivalModePropPattern[] bossPropPatternList;
    SurvivalModePropPattern[] propPatternList;

    int pattern_id;

    void Start()
    {
        propPatternList = GetComponentsInChildren<SurvivalModePropPattern>();
        if (bossPropPatternsGroup != null)
        {
            bossPropPatternList = bossPropPatternsGroup.GetComponentsInChildren<SurvivalModePropPattern>();
        }

        // bossPropPatternList is still null when no boss group is assigned. The empty arrays let
        // the loops below and Spawn run without null checks.
        if (propPatternList == null)
            propPatternList = new SurvivalModePropPattern[0];
        if (bossPropPatternList == null)
            bossPropPatternList = new SurvivalModePropPattern[0];

        foreach (var pattern in propPatternList)
        {
            pattern.Sort();
        }

        foreach (var pattern in bossPropPatternList)
        {
            pattern.Sort();
        }

        validCoordinatePoints = new List<StageCoordinatePoint>();
        // A pattern is not picked again until every pattern of its mode has been spawned.
        spawnedPatterns = new List<SurvivalModePropPattern>(10);
    }
    List<StageCoordinatePoint> validCoordinatePoints;
    SurvivalModePropPattern lastPropPattern;
    List<SurvivalModePropPattern> spawnedPatterns;

    public IEnumerator Spawn(Mode mode = Mode.normal)
    {
        // The cinematic is exited at the end even when the array is empty or no pattern qualifies.
        BattleController.Instance.EnterCinematic(MovieMaskStyle.normal, true);

        // The list is built once, on the first call, from every stage point whose supportedMode
        // has the prop flag set.
        if (validCoordinatePoints.Count == 0)
        {
            var stageArea = BattleController.Instance.CurrentStage.MyStageArea;
            for (int i = 0; i < stageArea.pointList.Count; i++)
            {
                var point = stageArea.pointList[i];
                if ((point.supportedMode & StageModeMask.prop) > 0)
                {
                    validCoordinatePoints.Add(point);
                }
            }
        }

        SurvivalModePropPattern[] patterns = null;

        if (mode == Mode.normal)
        {
            patterns = propPatternList;
        }
        else
        {
            patterns = bossPropPatternList;
        }

        var patternLength = patterns.Length;

        if (patternLength > 0)
        {
            // When every pattern of this mode is in spawnedPatterns, only those are removed, so
            // the other mode's history is kept.
            if (System.Array.TrueForAll(patterns, spawnedPatterns.Contains))
            {
                spawnedPatterns.RemoveAll(p => System.Array.IndexOf(patterns, p) >= 0);
            }
            // pattern_id carries over between calls, so the search resumes where the last one
            // stopped.
            if(pattern_id >= patternLength)
            {
                pattern_id = 0;
            }

            bool findPattern = false;
            int searchedPatternAmount = 0;

            // At most patternLength candidates are checked. For example, with 3 patterns and
            // pattern_id 2, it checks index 2, wraps to 0, reshuffles, checks 0 and 1, and then
            // gives up.
            while (!findPattern && searchedPatternAmount < patternLength)
            {
                if(pattern_id >= patternLength)
                {
                    pattern_id = 0;
                }

                if(pattern_id == 0)
                {
                    // This shuffles the stored field array itself, because patterns refers to it.
                    CustomMethods.ShuffleArray(patterns);
                }

                var pattern = patterns[pattern_id];
                searchedPatternAmount++;
                // CanSpawn runs before the spawnedPatterns test. A pattern that is then rejected
                // has still reshuffled its settings and may have recorded a center.
                if (pattern.CanSpawn && spawnedPatterns.Contains(pattern) == false)
                {
                    findPattern = true;
                    lastPropPattern = pattern;
                    spawnedPatterns.Add(lastPropPattern);
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.LOW))
                    {
                        Debug.LogFormat("Pick the pattern {0} at index {1}", lastPropPattern.name, pattern_id);
                    }
                }
                pattern_id++;
            }

            if (findPattern && lastPropPattern != null)
            {
                // The coroutine is started on the pattern's own MonoBehaviour, so it stops if that
                // pattern's GameObject is deactivated.
                yield return lastPropPattern.StartCoroutine(lastPropPattern.Spawn(BattleController.Instance.CurrentStage.MyStageArea));
            }
        }
        System.GC.Collect();
        BattleController.Instance.ExitCinematic();
    }

    public void Clear()
    {
        // Dropping the reference makes a second Clear do nothing.
        if (lastPropPattern != null)
        {
            lastPropPattern.Clear();
            lastPropPattern = null;
        }
    }
}
