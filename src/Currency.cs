using System;
using ZombieRollerz;

/// <summary>
/// An item that is nothing more than its catalog entry, such as a currency.
/// </summary>
[Serializable]
public class Currency : Item
{
}
