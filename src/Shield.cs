using UnityEngine;

/// <summary>
/// A shield made of stacks: while a stack is left, each hit takes one stack and does no damage.
/// Each AddStack puts it on the IShieldOwner above it; OnBroken runs when the last
/// stack is gone.
/// </summary>
public class Shield : MonoBehaviour, IShield
{
    [SerializeField]
    private int stackLevel;
    [SerializeField]
    private int maxStackLevel = 99;
    private bool isStackable = true;
    protected IShieldOwner owner;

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
        if (!isStackable)
        {
            return;
        }
        StackLevel += level;
        owner = GetComponentInParent<IShieldOwner>();
        if (owner != null)
        {
            owner.Shield = this;
        }
    }

    public void RemoveStack(int level = 1)
    {
        StackLevel -= level;
        if (stackLevel <= 0)
        {
            OnBroken();
        }
    }

    public void ClearStack()
    {
        stackLevel = 0;
        OnBroken();
    }

    public void BeforeDamaged(ref CalculatedDamageData damageData, GameObject owner)
    {
        if (stackLevel > 0)
        {
            RemoveStack();
            damageData.damage = 0;
        }
    }

    protected virtual void OnBroken()
    {
    }
}
