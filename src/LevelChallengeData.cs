using System;

/// <summary>
/// One challenge of a level as the level data holds it: its type, up to three text parameters, its
/// level (1 for a super challenge) and the mode it is played in.
/// </summary>
[Serializable]
public struct LevelChallengeData
{
    public LevelChallenge.Type type;
    public string param1;
    public string param2;
    public string param3;
    public int level;
    public LevelMode levelMode;

    public LevelChallengeData(LevelChallenge.Type _type)
    {
        type = _type;
        param1 = string.Empty;
        param2 = string.Empty;
        param3 = string.Empty;
        level = 0;
        levelMode = LevelMode.any;
    }
}
