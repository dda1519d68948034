using UnityEngine;

public class UIBattleResultLootPanel : MonoBehaviour
{
}
