using UnityEngine;

public class UIInterlude : MonoBehaviour
{
}
