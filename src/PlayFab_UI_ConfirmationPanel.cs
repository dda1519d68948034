using UnityEngine;
using UnityEngine.UI;

// Panel that stores additional data and info about the shop item
public class PlayFab_UI_ConfirmationPanel : MonoBehaviour
{

    public Text itemName;
    public Text itemDescription;
    public Image itemImage;

    /// <summary>
    /// Closing only deactivates the object; its fields stay as they were.
    /// </summary>
    public void closePanel()
    {
        this.gameObject.SetActive(false);
    }
}
