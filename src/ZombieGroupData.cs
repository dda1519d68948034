using UnityEngine;

public class ZombieGroupData : ScriptableObject
{
}
