using UnityEngine;

public class UIReruitButton : MonoBehaviour
{
}
