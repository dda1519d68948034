using UnityEngine;

public class UICountdown : MonoBehaviour
{
}
