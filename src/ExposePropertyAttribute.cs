using System;

/// <summary>
/// Marks a member to show in the item inspector, under customName when it is set.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class ExposePropertyAttribute : Attribute
{
    public bool inspectorOnly;
    public string customName;
}
