using UnityEngine;

public class MeshMerger : MonoBehaviour
{
}
