/*
 * Base for collectable items that are dropped or picked up. A drop sets the amount and blocks
 * further pickup; a pickup draws an amount and raises onCollected. Subclasses animate the item and
 * call OnDestinationReached, which notifies delegataeOnDisappeared. OnDisable restores the scale
 * and clears that callback, so a pooled item starts fresh.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;

public class CollectiveItem : MonoBehaviour, IPickable, IDroppable {

    public delegate void OnCollected(Transform trans);
    /// <summary>
    /// Raised with the item's transform on every pickup.
    /// </summary>
    public static event OnCollected onCollected;
    
    public int minReward;
    public int maxReward = 10;
    public int amount;
    public bool fixAmount;
    public float flyDuration = 1;
    public bool disappearInstantly;
    public bool disappearAfterAnimation;
    protected Transform destinationAnchor;
    protected Animator anim;
    protected MoveToAnimation moveAnim;
    protected ScaleToAnimation scaleAnim;
    protected Pickupable pickupable;
    public Vector3 initScale;
    /// <summary>
    /// Set in Awake, so OnDisable cannot reset to an initScale that has not been captured yet.
    /// </summary>
    protected bool initialized = false; //为false时不重置缩放
    #region IPickable implementation

    public virtual void Awake()
    {
        pickupable = GetComponent<Pickupable>();
        anim = GetComponentInChildren<Animator>();
        initScale = transform.localScale;
        moveAnim = this.GetOrAddComponent<MoveToAnimation>();
        scaleAnim = this.GetOrAddComponent<ScaleToAnimation>();
        moveAnim.ignoreTimeScale = true;
        scaleAnim.ignoreTimeScale = true; //忽略时间尺度
        initialized = true;
    }

    protected virtual void OnEnable()
    {

    }

    protected virtual void OnDisable()
    {
        if (initialized) //初始化未完成时不重置缩放
            transform.localScale = initScale;
        delegataeOnDisappeared = null;
    }

    public virtual int GenerateAmount()
    {
        if (fixAmount)
            return currentAmount;
        // Random.Range with ints excludes its upper bound, so the +1 makes maxReward reachable: 0
        // and 10 give 0 to 10.
        return UnityEngine.Random.Range(minReward, maxReward + 1);
    }

    /// <summary>
    /// Virtual so a subclass can react whenever an amount is assigned.
    /// </summary>
    public virtual int currentAmount { get{ return amount; } set{ amount = value; } }

    public bool IsPickable { get; set; }

    public virtual void OnPickup()
    {
        currentAmount = GenerateAmount();
        if (onCollected != null)
        {
            onCollected(this.transform);
        }
    }

    public virtual void OnDrop(int _amount)
    {
        if (pickupable != null)
        {
            pickupable.isPickable = false;
        }


        currentAmount = _amount;
    }

    public virtual void OnDrop()
    {
        OnDrop(GenerateAmount());
    }

    public virtual void OnAnimationCompleted()
    {
    }

    public virtual void OnDestinationReached(GameObject go)
    {
        if (delegataeOnDisappeared != null)
            delegataeOnDisappeared(gameObject);
    }
    #endregion

    public Action<GameObject> delegataeOnDisappeared { get; set; }
}
