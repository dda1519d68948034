using UnityEngine;

public class UIDisableColor : MonoBehaviour
{
}
