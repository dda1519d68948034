using UnityEngine;

/// <summary>
/// The panel that hands out delivered tickets; other screens wait while its foreground is open.
/// </summary>
public class UI_TicketDeliveryPanel : UI_Panel
{
}
