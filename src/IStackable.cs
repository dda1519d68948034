/*
 * Settable stack level and max level, with AddStack and RemoveStack each defaulting to one level,
 * plus ClearStack.
 */
using UnityEngine;

public interface IStackable
{
    bool IsStackable { get; set; }

    int StackLevel {get;set;}

    int MaxStackLevel {get;set;}

    void AddStack(int level = 1);

    void RemoveStack(int level = 1);

    void ClearStack();
}
