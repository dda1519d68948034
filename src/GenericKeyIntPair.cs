using System;

/// <summary>
/// A key with a whole number, as in the gift lists of system messages.
/// </summary>
[Serializable]
public struct GenericKeyIntPair
{
    public string key;
    public int value;
}
