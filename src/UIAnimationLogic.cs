using UnityEngine;

public class UIAnimationLogic : MonoBehaviour
{
}
