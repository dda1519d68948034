using UnityEngine;

public class UIDialogBubble : MonoBehaviour
{
}
