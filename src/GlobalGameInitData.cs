using System;

/// <summary>
/// Start-up switches that the first scene's GlobalGameControllerCreater hands to
/// GlobalGameController.Initialize.
/// </summary>
[Serializable]
public class GlobalGameInitData
{
    public bool offlineMode;
    public bool useLocalPlayerSave;
    public bool compressSave;
    public bool enableAds = true;
    public bool simulateAssetBundleMode;
    public bool checkSessionOnFocus;
    public bool playPrologueStages = true;

    // Test switches
    public bool useOverrideHeroSequence;
    public int[] overrideHeroSequence = new int[] { };
    public bool alwaysFreeRevive;
    public bool testAllTutorial;
    public bool testSkillTextData;
}
