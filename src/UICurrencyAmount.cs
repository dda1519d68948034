using UnityEngine;

public class UICurrencyAmount : MonoBehaviour
{
}
