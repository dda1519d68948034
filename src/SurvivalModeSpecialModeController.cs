using UnityEngine;

public class SurvivalModeSpecialModeController : MonoBehaviour
{
}
