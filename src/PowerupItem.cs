/*
 * Power-up item whose genre is read in Init from the "genre" custom data, parsed by
 * EnumExtensions.TryParseEnum with the current genre passed as its first argument.
 */
using UnityEngine;
using ZombieRollerz;

[System.Serializable]
public class PowerupItem : Item
{
    public PowerUp.Genre genre;
    public PowerupItem()
    {
        this.type = ItemType.none;
    }

    public override void Init()
    {
        base.Init();
        string sPower = string.Empty;
        if (this.customDataDictionary.TryGetValue("genre", out sPower))
        {
            EnumExtensions.TryParseEnum<PowerUp.Genre>(this.genre, sPower, out this.genre);
        }
    }
}
