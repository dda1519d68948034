using System;

/// <summary>
/// The script execution order of a behaviour: scripts with a lower number run their events first.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public class ExecutionOrderAttribute : Attribute
{
    public int order;

    public ExecutionOrderAttribute(int _order)
    {
        order = _order;
    }
}
