using UnityEngine;

public class SurvivalModeChestSpawner : MonoBehaviour
{
}
