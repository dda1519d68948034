/*
 * Builds one tier row of a hero's talent list. It sets the tier number and label, greys the row
 * when the hero is below that tier, and spawns one UI_HeroTalentItem for each pooled talent whose
 * hero_id and prerequisiteTier match. ClearItems removes the spawned entries.
 * OnHeroTalentItemSelected calls DeselectItem on every other entry.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UI_HeroTalentTierGroup : MonoBehaviour{

    public Text ui_text_tier;
    public Text ui_text_tiername;
    [Header("ui talent item")]
    public UI_HeroTalentItem ui_talentItem_prefab;
    public Transform ui_talentItems_group;

    private Hero hero;

    public void Init(Hero _hero, int tier)
    {
        hero = _hero;

        ui_text_tier.text = tier.ToString();
        // Only tiers 1 to 3 get a fixed English label. Any other tier keeps whatever label text
        // was there before.
        if(tier == 1){
            ui_text_tiername.text = "BALL";
        }
        if(tier == 2){
            ui_text_tiername.text = "SKILL";
        }
        if(tier == 3){
            ui_text_tiername.text = "PASSIVE";
        }

        // For example, hero.Tier 1 with tier 2 greys the row. The row's root must carry an Image.
        if (_hero.Tier < tier)
        {
            GetComponent<Image>().color = Color.gray;
            ui_text_tiername.color = Color.gray;
            ui_text_tier.color = Color.gray;
        }

        // FindAll keeps the pool's order. If nothing matches, the list is empty and no items are
        // spawned.
        List<Talent> filteredTalents = Singleton<TalentPool>.Instance.talents.FindAll(t => t.data.hero_id == hero.ID && t.data.prerequisiteTier == tier);
        for (int i = 0; i < filteredTalents.Count; i++)
        {
            SpawnHeroTalentItem(hero, filteredTalents[i]);
        }
    }

    private void SpawnHeroTalentItem(Hero _hero, Talent _talent)
    {
        UI_HeroTalentItem go = Instantiate(ui_talentItem_prefab);
        // Passing false keeps the prefab's local layout under the group instead of its world
        // position.
        go.transform.SetParent(ui_talentItems_group, false);
        go.Init(_hero, _talent);
    }

    public void ClearItems()
    {
        // Destroy is deferred to the end of the frame, so the old children still exist if Init
        // runs again in the same frame.
        for (int i = ui_talentItems_group.childCount - 1; i >= 0; i--)
        {
            Destroy(ui_talentItems_group.GetChild(i).gameObject);
        }
    }

    public void OnHeroTalentItemSelected(UI_HeroTalentItem talentItem)
    {
        for (int i = 0; i < ui_talentItems_group.childCount; i++)
        {
            // Every child must carry UI_HeroTalentItem. A child without it gives null, which
            // differs from talentItem, and the DeselectItem call then throws.
            UI_HeroTalentItem item = ui_talentItems_group.GetChild(i).GetComponent<UI_HeroTalentItem>();
            if (item != talentItem)
            {
                item.DeselectItem();
            }
        }
    }
}
