using UnityEngine;

public class UIDynamicNumber : MonoBehaviour
{
}
