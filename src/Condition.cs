using System;

/// <summary>
/// What must hold for a costume to be earned.
/// </summary>
[Serializable]
public abstract class Condition
{
    public abstract bool MeetCondition();
}
