using UnityEngine;

public class TreasureLogic : MonoBehaviour
{
}
