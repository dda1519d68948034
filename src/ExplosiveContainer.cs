using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One kind of explosive a bomber can throw: its weight among the bomber's kinds and the prefab
/// versions it comes in, each with its own weight.
/// </summary>
[Serializable]
public class ExplosiveContainer
{
    [Serializable]
    public class Version
    {
        public GameObject prefab;
        public float probability = 1f;
    }

    public float totalProbability = 1f;
    public List<Version> versions = new List<Version>();

    /// <summary>
    /// True when there is a version to throw.
    /// </summary>
    public bool Check()
    {
        return versions != null && versions.Exists(v => v.prefab != null);
    }

    /// <summary>
    /// Weighted pick among the versions; with weights 1 and 3 the second comes three times as
    /// often.
    /// </summary>
    public GameObject GetRandomVersionByProbability()
    {
        float total = 0f;
        for (int i = 0; i < versions.Count; i++)
        {
            total += versions[i].probability;
        }
        float roll = UnityEngine.Random.Range(0f, total);
        float sum = 0f;
        for (int i = 0; i < versions.Count; i++)
        {
            sum += versions[i].probability;
            if (roll <= sum)
            {
                return versions[i].prefab;
            }
        }
        return versions.Count > 0 ? versions[versions.Count - 1].prefab : null;
    }
}
