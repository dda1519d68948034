using System;

/// <summary>
/// The condition of costumes every hero has from the start.
/// </summary>
[Serializable]
public class Condition_AlwaysSuccess : Condition
{
    public override bool MeetCondition()
    {
        return true;
    }
}
