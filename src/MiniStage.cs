using UnityEngine;

public class MiniStage : MonoBehaviour
{
}
