using UnityEngine;

/// <summary>
/// A buff asset: Init reads its settings from a string, Run starts it on its owner, Stop ends it.
/// </summary>
public abstract class Buff : ScriptableObject
{
    [TextArea]
    public string description;

    /// <summary>
    /// Returns false when the data cannot be read.
    /// </summary>
    public virtual bool Init(string data)
    {
        return true;
    }

    public virtual string GetDescription()
    {
        return description;
    }

    public abstract void Run(GameObject buffOwner);

    public abstract void Stop();
}
