using PlayFab;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The account panel where the player signs in or links a full account. It stays on the global
/// canvas and shows its panel when a login fails; the guest button calls
/// PlayFabManager.LoginWithDeviceId itself.
/// </summary>
public class UIAuthPanel : MonoBehaviour
{
    public GameObject panel;
    public GameObject fullAccountPanel;
    public Text warningText;

    public InputField userNameInput;
    public InputField passwordInput;
    public InputField displayNameInput;
    public InputField emailInput;

    public bool IsOpened
    {
        get { return panel.activeSelf; }
    }

    void OnEnable()
    {
        PlayFabManager.LogFailure += OnLoginFailure;
        PlayFabManager.ebh += OnLoginSuccess;
    }

    void OnDisable()
    {
        PlayFabManager.LogFailure -= OnLoginFailure;
        PlayFabManager.ebh -= OnLoginSuccess;
    }

    public void ShowPanel()
    {
        panel.SetActive(true);
    }

    void HidePanel()
    {
        fullAccountPanel.SetActive(false);
        panel.SetActive(false);
    }

    /// <summary>
    /// The device's own sign-in gave no answer in time, so the panel is opened to sign in here.
    /// </summary>
    public void OnNativeSocialAuthenticateTimeout()
    {
        ShowPanel();
    }

    /// <summary>
    /// Shows the error's warning text, as the login's own error log words it, and opens the panel.
    /// </summary>
    void OnLoginFailure(PlayFabErrorCode error)
    {
        string message;
        if (!Singleton<TextDatabase>.Instance.uielementDict.TryGetValue("warning_" + error.ToString(), out message))
        {
            message = string.Format("{0}\n{1}", Singleton<TextDatabase>.Instance.uielementData.error_login, error);
        }
        warningText.text = message;
        ShowPanel();
    }

    void OnLoginSuccess(bool newAccount)
    {
        HidePanel();
    }

    public void OnLoginButtonClicked()
    {
        Singleton<PlayFabManager>.Instance.LoginWithPlayfab(userNameInput.text, passwordInput.text);
    }

    public void OnRegisterButtonClicked()
    {
        Singleton<PlayFabManager>.Instance.registerWithPlayfab(userNameInput.text, passwordInput.text, displayNameInput.text);
    }

    public void OnLinkFullAccountButtonClicked()
    {
        Singleton<PlayFabManager>.Instance.AddUserNamePassword(userNameInput.text, passwordInput.text, emailInput.text, (result, error) =>
        {
            if (error != null)
                OnLoginFailure(error.Error);
            else
                HidePanel();
        });
    }

    public void OnRecoverButtonClicked()
    {
        Singleton<PlayFabManager>.Instance.SendAccountRecoveryEmail(emailInput.text, () => warningText.text = string.Empty, OnLoginFailure);
    }
}
