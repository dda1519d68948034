using UnityEngine;

public class UILog : MonoBehaviour
{
}
