using UnityEngine;

public class PinballBeamLight : MonoBehaviour
{
}
