using UnityEngine;

public class ZombiePropLogic : MonoBehaviour
{
}
