using UnityEngine;

public class ZombieWave : MonoBehaviour
{
}
