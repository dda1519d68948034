using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The player's name, signature, username and ID on the profile screen.
/// </summary>
public class UI_PlayerInformationPanel : MonoBehaviour
{
    public Text CurrentNameText;
    public Text playerDescText;
    public Text playerUsernameText;
    public Text playerIDText;

    public void init()
    {
        PlayerMetaInfo metaInfo = GlobalGameController.Instance.CurrentPlayer.metaInfo;
        CurrentNameText.text = metaInfo.savedDisplayName;
        playerDescText.text = metaInfo.savedSignature;
    }
}
