using UnityEngine;

public class UI_LootTemplate : MonoBehaviour
{
}
