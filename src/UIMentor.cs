using UnityEngine;

public class UIMentor : MonoBehaviour
{
}
