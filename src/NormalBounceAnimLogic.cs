using UnityEngine;

public class NormalBounceAnimLogic : MonoBehaviour
{
}
