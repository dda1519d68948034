/*
 * Holds an Inspector-editable list of name and count pairs.
 */
using UnityEngine;

public class ZombieCacheOwner : MonoBehaviour
{
    [System.Serializable]
    public struct ZombieCache
    {
        public string name;
        public int num;
    }

    public ZombieCache[] caches;
}
