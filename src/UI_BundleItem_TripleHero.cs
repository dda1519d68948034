/*
 * Three-hero bundle tile. After the base setup, each of the three serializable heroBar sections is
 * filled from a hero fetched by a fixed ID, regardless of the bundle's custom data. A heroBar
 * shows its hero's element, stars and localized name the same way the single-hero tile does, but
 * sets no image.
 */
using System;
using PlayFab.ClientModels;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_BundleItem_TripleHero : UI_BundleItem
{
    public heroBar section1;
    public heroBar section2;
    public heroBar section3;

    public override void init(StoreItem sItem, UI_BundlePanel bundlePanel)
    {
        base.init(sItem, bundlePanel);

        // The hero IDs are hard-coded here, so changing the featured heroes means editing these
        // three lines.
        section1.init(HeroPool.Instance.GetHero(10004));
        section2.init(HeroPool.Instance.GetHero(10008));
        section3.init(HeroPool.Instance.GetHero(10006));
    }

    /// <summary>
    /// Serializable, so each section's references are assigned in the Inspector as nested fields of
    /// this component.
    /// </summary>
    [Serializable]
    public class heroBar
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

        public void init(Hero h)
        {
            setElement(h.Element);
            setStars(h.Star);
            string tempName;
            if (TextDatabase.Instance.uielementDict.TryGetValue(CustomMethods.KeepAlphabeticalAndTransToLower(h.Name), out tempName))
            {
                heroName.text = tempName;
            }
            else
            {
                heroName.text = h.Name;
            }
        }

        /// <summary>
        /// Hides every element child, then shows the one that matches eType; any other type shows
        /// none.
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
        /// Shows the first amount children by sibling index, so 2 shows indices 0 and 1.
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
}
