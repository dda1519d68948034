using UnityEngine;

public class PrefabMeta : MonoBehaviour
{
}
