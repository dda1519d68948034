using UnityEngine;

public class PhaseTimeCounter : MonoBehaviour
{
}
