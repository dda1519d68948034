/*
 * Slot that holds a hero icon object and empties itself when that same icon is clicked, provided
 * it is unlocked and marked as in the sequence.
 */
#pragma warning disable CS0649
using UnityEngine;

public class UIHeroSlot : UISlot
{
    private void OnEnable()
    {
        UIHeroIconInPreparePage.OnIconClicked += OnIconClicked;
    }

    private void OnDisable()
    {
        UIHeroIconInPreparePage.OnIconClicked -= OnIconClicked;
    }

    public override void LoseItem()
    {
        if (occupiedObject != null)
        {
            // The occupying object itself is destroyed, not just the slot's reference to it.
            Destroy(occupiedObject);
        }

        isOccupied = false;
        occupiedObject = null;
    }

    private void OnIconClicked(UIHeroIconInPreparePage icon)
    {
        if (icon.isLocked)
        {
            return;
        }
        // The click must come from the very object this slot holds; clicks on other icons leave
        // the slot alone.
        if (isOccupied && occupiedObject != null && icon.inSequence && icon.gameObject == occupiedObject)
        {
            LoseItem();
        }
    }
}
