using UnityEngine;

/// <summary>
/// A chest on the stage that opens when the player taps it.
/// </summary>
[RequireComponent(typeof(TreasureLogic))]
public class ClickablelChestLogic : Clickable
{
    protected override void OnClick()
    {
        canClick = false;
        GetComponent<TreasureLogic>().Open(0f);
    }
}
