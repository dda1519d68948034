using UnityEngine;

public class UIPreBattlePurchaseButtons : MonoBehaviour
{
}
