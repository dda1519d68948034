/*
 * Holds the text and icon that the event panel fills for each bonus row.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_EventPanel_BonusItem : MonoBehaviour
{
    public Text textItem;
    public Image imageItem;
}
