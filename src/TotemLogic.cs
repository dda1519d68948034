using UnityEngine;

public class TotemLogic : MonoBehaviour
{
}
