using UnityEngine;

/// <summary>
/// The costume choice of a hero.
/// </summary>
public class UI_SkinPanel : UI_Panel
{
    public Hero currentHero;

    public void init(Hero hero)
    {
        currentHero = hero;
    }
}
