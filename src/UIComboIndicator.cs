using UnityEngine;

public class UIComboIndicator : MonoBehaviour
{
}
