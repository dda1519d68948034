using UnityEngine;

/// <summary>
/// The account panel where the player signs in or links a full account.
/// </summary>
public class UIAuthPanel : MonoBehaviour
{
    public GameObject fullAccountPanel;

    public bool IsOpened
    {
        get { return gameObject.activeSelf; }
    }

    public void ShowPanel()
    {
        gameObject.SetActive(true);
    }

    /// <summary>
    /// The device's own sign-in gave no answer in time, so the panel is opened to sign in here.
    /// </summary>
    public void OnNativeSocialAuthenticateTimeout()
    {
        ShowPanel();
    }
}
