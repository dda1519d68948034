using UnityEngine;

public class UIDynamicText : MonoBehaviour
{
}
