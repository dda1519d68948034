using UnityEngine;

public class PowerUp : MonoBehaviour
{
}
