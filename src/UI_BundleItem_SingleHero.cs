/*
 * Single-hero bundle tile. After the base setup it reads HeroID from custom data and destroys the
 * tile if no hero matches. Otherwise it shows the hero's element icon, star count, localized name
 * and the bundle's main image. An unparsable HeroID falls back to 0 and goes through the same
 * lookup.
 */
using PlayFab.ClientModels;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_BundleItem_SingleHero : UI_BundleItem
{
    public TextMeshProUGUI heroName;
    public Image bundleImage;

    [Header("Groups")]
    public Transform starGroup;

    public Transform elementGroup;

    [Header("ElementObjects")]
    public GameObject fireElement;

    public GameObject waterElement;
    public GameObject electricElement;
    public GameObject natureElement;

    public override void init(StoreItem sItem, UI_BundlePanel bundlePanel)
    {
        base.init(sItem, bundlePanel);

        string heroCode = getValue("HeroID");
        int heroId = 0;
        if (!int.TryParse(heroCode, out heroId))
        {
            heroId = 0;
        }

        Hero sHero = HeroPool.Instance.GetHero(heroId);
        if (sHero == null)
        {
            // Destroy takes effect at the end of the frame; returning here skips the rest of the
            // setup.
            Destroy(this.gameObject);
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.HIGH))
            {
                Debug.LogError("Recieved an invalid heroID, destroying the bundle so player can't see it");
            }
            return;
        }

        setElement(sHero.Element);
        setStars(sHero.Star);
        string tempName;
        // The localization key is the hero name after KeepAlphabeticalAndTransToLower; when the
        // key is missing the raw name is shown.
        if (TextDatabase.Instance.uielementDict.TryGetValue(CustomMethods.KeepAlphabeticalAndTransToLower(sHero.Name), out tempName))
        {
            heroName.text = tempName;
        }
        else
        {
            heroName.text = sHero.Name;
        }

        var mainIcon = GlobalGameController.Instance.GetIcon(bundleMainImageString());
        if (mainIcon != null)
        {
            bundleImage.sprite = mainIcon;
            bundleImage.rectTransform.sizeDelta = new Vector2(mainIcon.pivot.x * 2f, mainIcon.pivot.y * 2f);
        }
    }

    /// <summary>
    /// Every child of elementGroup is hidden first, so an element other than these four leaves none
    /// shown.
    /// </summary>
    public void setElement(ElementType eType)
    {
        foreach (Transform child in elementGroup)
        {
            child.gameObject.SetActive(false);
        }
        if (eType == ElementType.Fire)
        {
            fireElement.SetActive(true);
        }
        if (eType == ElementType.Water)
        {
            waterElement.SetActive(true);
        }
        if (eType == ElementType.Electricity)
        {
            electricElement.SetActive(true);
        }
        if (eType == ElementType.Nature)
        {
            natureElement.SetActive(true);
        }
    }

    /// <summary>
    /// Stars are the children of starGroup in sibling order: amount 3 with five children shows the
    /// first three, and amount 0 or less hides them all.
    /// </summary>
    public void setStars(int amount)
    {
        foreach (Transform child in starGroup)
        {
            if (child.GetSiblingIndex() < amount)
            {
                child.gameObject.SetActive(true);
            }
            else
            {
                child.gameObject.SetActive(false);
            }
        }
    }
}
