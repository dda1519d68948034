using UnityEngine;

/// <summary>
/// The costume choice of a hero: a button for each of the hero's costumes; a press on one the
/// player owns makes the hero wear it.
/// </summary>
public class UI_SkinPanel : UI_Panel
{
    public Transform contentPanel;
    public GameObject skinButtonPrefab;

    public Hero currentHero;

    public void init(Hero hero)
    {
        currentHero = hero;
        foreach (Transform child in contentPanel)
        {
            Destroy(child.gameObject);
        }
        foreach (Costume costume in Singleton<ItemPool>.Instance.CostumeList)
        {
            if (costume.HeroId != hero.ID)
            {
                continue;
            }
            GameObject button = Instantiate(skinButtonPrefab, contentPanel);
            button.transform.localScale = Vector3.one;
            button.GetComponent<UI_SkinButton>().init(costume, costume == hero.Costume);
        }
    }

    /// <summary>
    /// The costume id is kept in the hero's save entry.
    /// </summary>
    public void wearCostume(Costume costume)
    {
        if (!costume.IsUnlocked)
        {
            return;
        }
        currentHero.CostumeId = costume.ItemId;
        init(currentHero);
    }
}
