/*
 * Ship item with no behavior beyond the shared renderer switching.
 */
using UnityEngine;

public class StaffLogic : ShipItemLogic
{
}
