using System;

/// <summary>
/// One hero of the hero database: its assets and the high level attributes it starts with and
/// gains per level.
/// </summary>
[Serializable]
public class HeroData : CharacterData
{
    public string dialog_icon;
    public string soloBadgeIcon;
    public string defaultBall;

    public int BaseHighLvlHealth;
    public int BaseHighLvlAttack;
    public int BaseHighLvlMagic;
    public float HealthGrowth;
    public float AttackGrowth;
    public float MagicGrowth;
    public float HealthModPerSoloBadge;
    public float AttackModPerSoloBadge;
    public float MagicModPerSoloBadge;
}
