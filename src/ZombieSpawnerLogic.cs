using UnityEngine;

public class ZombieSpawnerLogic : MonoBehaviour
{
}
