using UnityEngine;

public class NormalBounceLogic : MonoBehaviour
{
}
