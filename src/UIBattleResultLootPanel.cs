/*
 * setSlots builds the slots, clearing the old ones first. Each CollectLoot call puts one loot
 * template into the first slot that has no child, and adds a slot when all are full. The Reward
 * overloads also add the amount to the gold, gem or potion total by its type. Item loot only shows
 * an icon and a name, and counts toward no total.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ZombieRollerz;

/// <summary>
/// The loot row of the battle result page: a slot for each expected loot; each collected loot
/// fills the next empty slot (flying in from where it dropped when animated), and the gold, gems
/// and XP potions collected are summed.
/// </summary>
public class UIBattleResultLootPanel : MonoBehaviour
{
    public GameObject slotPrefab;
    public GameObject lootTemplatePrefab;
    public float flyTime = 0.5f;

    public int TotalGold { get; private set; }
    public int TotalGems { get; private set; }
    public int TotalPots { get; private set; }

    private List<Transform> slots = new List<Transform>();

    public int slotsCount
    {
        get { return slots.Count; }
    }

    public void setSlots(int count)
    {
        Clear();
        for (int i = 0; i < count; i++)
        {
            addSlot();
        }
    }

    public void Clear()
    {
        foreach (Transform slot in slots)
        {
            Destroy(slot.gameObject);
        }
        slots.Clear();
        TotalGold = 0;
        TotalGems = 0;
        TotalPots = 0;
    }

    public void CollectLoot(Reward reward, Vector3 fromPosition, bool animate)
    {
        UI_LootTemplate loot = createLoot(fromPosition, animate);
        loot.setItem(reward);
        switch (reward.myRewardType)
        {
            case ItemType.gold:
                TotalGold += reward.amount;
                break;
            case ItemType.gems:
                TotalGems += reward.amount;
                break;
            case ItemType.xpPotion:
                TotalPots += reward.amount;
                break;
        }
    }

    public void CollectLoot(Reward reward)
    {
        CollectLoot(reward, Vector3.zero, false);
    }

    public void CollectLoot(Item item, Vector3 fromPosition)
    {
        createLoot(fromPosition, true).setIconAndTooltipOnly(item.GetIconSprite(), item.GetDisplayName());
    }

    private UI_LootTemplate createLoot(Vector3 fromPosition, bool animate)
    {
        // A slot counts as empty only while it has no child, so a filled slot stays taken until
        // Clear destroys it.
        Transform slot = slots.Find(s => s.childCount == 0);
        if (slot == null)
        {
            slot = addSlot();
        }
        GameObject loot = Instantiate(lootTemplatePrefab, slot);
        loot.transform.localScale = Vector3.one;
        if (animate)
        {
            StartCoroutine(flyToSlot(loot.transform, fromPosition));
        }
        return loot.GetComponent<UI_LootTemplate>();
    }

    private Transform addSlot()
    {
        Transform slot = Instantiate(slotPrefab, transform).transform;
        slots.Add(slot);
        return slot;
    }

    private IEnumerator flyToSlot(Transform loot, Vector3 fromPosition)
    {
        // The loop stops early if the loot is destroyed mid-flight, for example by Clear. Each
        // frame it lerps toward the slot's current world position, so the loot follows a moving
        // slot. Unscaled time keeps it flying while the game is paused.
        for (float timer = 0f; timer < flyTime && loot != null; timer += Time.unscaledDeltaTime)
        {
            loot.position = Vector3.Lerp(fromPosition, loot.parent.position, timer / flyTime);
            yield return null;
        }
        if (loot != null)
        {
            // The loop ends before timer reaches flyTime, so the loot is snapped to the exact slot
            // centre.
            loot.localPosition = Vector3.zero;
        }
    }
}
