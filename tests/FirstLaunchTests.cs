using System.IO;
using PlayFab;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The first launch: the account panel on the global canvas opens when the login fails, and its
/// buttons sign the player in.
/// </summary>
public class FirstLaunchTests : SystemTest
{
    public FirstLaunchTests()
    {
        PlayFabBackend.SetTitleData("version", Application.version);
    }

    static UIAuthPanel Auth => Singleton<UIGlobalCanvas>.Instance.uiAuthPanel;
    static PlayFabManager Manager => Singleton<PlayFabManager>.Instance;

    /// <summary>A click on a button of the panel that holds the call its prefab wires to it.</summary>
    static void Click(UnityAction call)
    {
        var button = new GameObject("Button").AddComponent<Button>();
        button.transform.SetParent(Auth.panel.transform);
        button.onClick.AddListener(call);
        button.OnPointerClick(null);
        EngineLoop.Run(5);
    }

    [Fact]
    public void ANewDeviceStartOpensThePanelAndTheGuestButtonLogsInAndGoesOn()
    {
        var controller = Launch();

        Assert.True(Auth.IsOpened);
        Assert.Equal(Singleton<TextDatabase>.Instance.uielementData.warning_AccountNotFound, Auth.warningText.text);
        Assert.False(controller.m_Configuration.files.ContainsKey("hero"));

        Click(Manager.LoginWithDeviceId);

        Assert.True(Manager.isLoggedIn);
        Assert.False(Auth.IsOpened);
        Assert.True(controller.m_Configuration.files.ContainsKey("hero"));
    }

    /// <summary>A name registered in the panel on one device, then logged in with on a new one.</summary>
    [Theory]
    [InlineData("secret1", true)]
    [InlineData("wrong1", false)]
    public void ARegisteredNameLogsInOnANewDeviceAndAWrongPasswordShowsTheErrorAndKeepsThePanel(string password, bool loggedIn)
    {
        Launch();
        Auth.userNameInput.text = "hero1";
        Auth.passwordInput.text = "secret1";
        Auth.displayNameInput.text = "Hero";
        Click(Auth.OnRegisterButtonClicked);
        Assert.True(Manager.isLoggedIn);
        Assert.False(Auth.IsOpened);

        File.Delete(MetaFile);
        var controller = Relaunch();
        Auth.userNameInput.text = "hero1";
        Auth.passwordInput.text = password;
        Click(Auth.OnLoginButtonClicked);

        Assert.Equal(loggedIn, Manager.isLoggedIn);
        Assert.Equal(!loggedIn, Auth.IsOpened);
        Assert.Equal(loggedIn, controller.m_Configuration.files.ContainsKey("hero"));
        if (!loggedIn)
            Assert.Equal(Singleton<TextDatabase>.Instance.uielementData.warning_InvalidUsernameOrPassword, Auth.warningText.text);
    }
}
