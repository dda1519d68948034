using System.Collections;
using UnityEngine;
using ZombieRollerz;

/// <summary>
/// A hero's costume from the catalog: which hero wears it (custom data "heroID"), its battle power,
/// an optional hero icon of its own ("overrideIcon"), and the prefab that dresses the hero,
/// loaded from Resources/Prefabs/Costumes/&lt;item id&gt; when equipped. A hero's default costume
/// ("..._default") is always unlocked; the others once the player owns the item.
/// </summary>
[System.Serializable]
public class Costume : Item
{
    public const string prefabFolder = "Prefabs/Costumes/";

    public int HeroId;
    public int battlePower;
    public bool doOverrideHeroIcon;
    public Condition condition = new Condition_AlwaysSuccess();

    private string overrideIconName;
    private Sprite overrideHeroIcon;
    private GameObject prefab;

    public Costume()
    {
        this.type = ItemType.costume;
    }

    public override void Init()
    {
        base.Init();
        if (customDataDictionary == null)
            return;
        string value;
        if (customDataDictionary.TryGetValue("heroID", out value))
            int.TryParse(value, out HeroId);
        if (customDataDictionary.TryGetValue("battlePower", out value))
            int.TryParse(value, out battlePower);
        if (customDataDictionary.TryGetValue("overrideIcon", out overrideIconName))
            doOverrideHeroIcon = !string.IsNullOrEmpty(overrideIconName);
    }

    public bool IsUnlocked
    {
        get { return ItemId.EndsWith("_default") || Singleton<GlobalGameController>.Instance.CurrentPlayer.GetItemAmountByItemId(ItemId) > 0; }
    }

    public Sprite OverrideHeroIcon
    {
        get
        {
            if (overrideHeroIcon == null && doOverrideHeroIcon)
                overrideHeroIcon = Resources.Load<Sprite>("Sprites/" + overrideIconName);
            return overrideHeroIcon;
        }
    }

    public GameObject Prefab => prefab;

    public IEnumerator LoadPrefab()
    {
        if (prefab != null)
            yield break;
        ResourceRequest request = Resources.LoadAsync<GameObject>(prefabFolder + ItemId);
        yield return request;
        prefab = request.asset as GameObject;
    }

    public void UnloadPrefab()
    {
        prefab = null;
    }

    /// <summary>
    /// A new instance of the costume's prefab, or null when it has no costume logic.
    /// </summary>
    public CostumeLogic InstantiateCostume()
    {
        if (prefab == null)
            return null;
        GameObject instance = Object.Instantiate(prefab);
        CostumeLogic logic = instance.GetComponent<CostumeLogic>();
        if (logic == null)
            Object.Destroy(instance);
        return logic;
    }
}
