using UnityEngine;

public class UIBar : MonoBehaviour
{
}
