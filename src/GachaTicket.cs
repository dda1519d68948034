/*
 * Ticket item whose kind is worked out in Init from text inside its item id, after the base setup
 * has run.
 */
using UnityEngine;
using ZombieRollerz;

[System.Serializable]
public class GachaTicket : Item
{
    public GachaTicketType ticketType;
    public GachaTicket()
    {
        this.type = ItemType.GachaTicket;
        this.ticketType = GachaTicketType.none;
    }

    public enum GachaTicketType
    {
        none, TierUp, RareLeg
    }

    public override void Init()
    {
        base.Init();
        // RareLeg is tested first, so an id containing both words counts as RareLeg; an id with
        // neither keeps none.
        if (this.ItemId.Contains("RareLeg"))
        {
            this.ticketType = GachaTicketType.RareLeg;
        } else if (this.ItemId.Contains("TierUp"))
        {
            this.ticketType = GachaTicketType.TierUp;
        }
        else
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.MAP, DebugLogUtility.Degree.HIGH))
            {
                Debug.LogError("This ticket is not RareLeg ticket nor TierUp ticket. Unknown Type!");
            }
        }
    }
}
