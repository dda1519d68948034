// Stand-in for the Fast Shadow Projector plugin's simple shadow component: it can be switched on and off and projects nothing.
using UnityEngine;

public class FS_ShadowSimple : MonoBehaviour
{
}
