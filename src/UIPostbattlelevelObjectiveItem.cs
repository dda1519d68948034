using UnityEngine;

public class UIPostbattlelevelObjectiveItem : MonoBehaviour
{
}
