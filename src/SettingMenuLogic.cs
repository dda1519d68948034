using UnityEngine;

/// <summary>
/// The setting menu scene's logic: starting the game leaves the menu for the map (which sends a
/// player who has not finished the first level straight into its battle).
/// </summary>
public class SettingMenuLogic : MonoBehaviour
{
    public void OnStartGame()
    {
        Singleton<GlobalGameController>.Instance.GoToScene(GlobalGameController.mapScene);
    }
}
