using UnityEngine;

public class UIAuthPanel : MonoBehaviour
{
}
