using UnityEngine;

public class CostumeLogic : MonoBehaviour
{
}
