using UnityEngine;

/// <summary>
/// Data of a group of zombies: the number that tells the group's colliders apart.
/// </summary>
public class ZombieGroupData : ScriptableObject
{
    public int groupNumber;
}
