using UnityEngine;

public class GatchaShop : MonoBehaviour
{
}
