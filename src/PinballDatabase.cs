using System;

/// <summary>
/// The pinball table that PinballPool holds a reference to; the pool loads its balls by name from
/// the prefabs instead.
/// </summary>
[Serializable]
public class PinballDatabase
{
}
