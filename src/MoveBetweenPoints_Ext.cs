using UnityEngine;

public class MoveBetweenPoints_Ext : MonoBehaviour
{
}
