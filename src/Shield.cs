using UnityEngine;

/// <summary>
/// A shield made of stacks: while a stack is left, each hit takes one stack and does no damage.
/// </summary>
public class Shield : MonoBehaviour, IShield
{
    [SerializeField]
    private int stackLevel = 1;
    [SerializeField]
    private int maxStackLevel = 1;
    private bool isStackable = true;

    public bool IsStackable
    {
        get { return isStackable; }
        set { isStackable = value; }
    }

    public int StackLevel
    {
        get { return stackLevel; }
        set { stackLevel = Mathf.Clamp(value, 0, maxStackLevel); }
    }

    public int MaxStackLevel
    {
        get { return maxStackLevel; }
        set { maxStackLevel = value; }
    }

    public void AddStack(int level = 1)
    {
        if (isStackable)
        {
            StackLevel += level;
        }
    }

    public void RemoveStack(int level = 1)
    {
        StackLevel -= level;
    }

    public void ClearStack()
    {
        stackLevel = 0;
    }

    public void BeforeDamaged(ref CalculatedDamageData damageData, GameObject owner)
    {
        if (stackLevel > 0)
        {
            RemoveStack();
            damageData.damage = 0;
        }
    }
}
