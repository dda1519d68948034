/*
 * Builds a badge item for one hero from the hero pool's template. The id depends only on the hero
 * number. The icon, display name and description are filled only when a template exists. The name
 * uses the localized badge text, filled with a translated hero name if one is found and the raw
 * name otherwise.
 */
using UnityEngine;
using ZombieRollerz;

[System.Serializable]
public class BadgeItem : Item
{
    public Hero associatedHero;
    public BadgeItem(int heroID)
    {
        associatedHero = Singleton<HeroPool>.Instance.GetHeroTemplate(heroID);
        this.Type = ItemType.badge;
        // For hero 7 this gives "Badge_7", even when no template was found.
        this.ItemId = string.Format("{0}_{1}", "Badge", heroID);
        if (associatedHero != null)
        {
            this.ItemImageUrl = associatedHero.BaseData.soloBadgeIcon;

            string normalized = CustomMethods.KeepAlphabeticalAndTransToLower(associatedHero.Name);
            string strName = string.Empty;
            if (Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(normalized, out strName))
            {
                this.DisplayName = string.Format(Singleton<TextDatabase>.Instance.uielementData.heroBadge, strName);
                this.Description = this.DisplayName;
            }
            else
            {
                this.DisplayName = string.Format(Singleton<TextDatabase>.Instance.uielementData.heroBadge, associatedHero.Name);
                this.Description = this.DisplayName;
            }
        }
    }
}
