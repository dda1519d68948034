using UnityEngine;

/*
 * The invisible armor of the tomb
 * Uses to block ball hit imediately when ball hit the back
 * If the armor is destroyed tomb still be able to take damage by other means such as hero attack
 */
public class TombArmorLogic : DamagablePropLogic
{
    #region Properties

    public TombLogic myTombLogic;

    Collider myTombLogicCollider;
    Collider myCollider;
    #endregion
    public Collider[] ParticleList;

    #region Update
    /// <summary>
    /// The armor follows the tomb and has collision only while the tomb object is active. If the
    /// tomb reference is gone, the armor destroys itself with maximum damage.
    /// </summary>
    protected void Update()
    {
        base.Update();
        //the logic always the same time with the tomb
        if (myTombLogic != null)
        {
            transform.position = myTombLogic.transform.position;
            if (myTombLogic.gameObject.activeSelf)
            {
                myCollider.enabled = true;
            }
            else
            {
                myCollider.enabled = false;
            }
        }
        else
        {
            OnApplyDamage(CalculatedDamageData.Max, false);
        }
        
    }
    #endregion

    #region Overide methods
    /// <summary>
    /// While the armor stands, the tomb's own collider is off, so ball hits reach only the armor.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();
        myCollider = GetComponent<Collider>();
        if (myTombLogic != null)
        {
            myTombLogicCollider = myTombLogic.GetComponent<Collider>();
            //disable ball hit on tomb. tomb must rely on armor to be destroyed
            myTombLogicCollider.enabled = false;
        }
        else
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM))
            {
                Debug.LogError("Tomb Armor couldn't find tombLogic");
            }
        }
    }
    /// <summary>
    /// Debris pieces are detached before the force is applied, so they fly free of the armor's
    /// hierarchy. Each gets a force of 13000 to 17000, radius 4, upward modifier 2.
    /// </summary>
    public override void OnDeath(int _deadWay = 0, bool random = true)
    {
        foreach(Collider p in ParticleList)
        {
            p.transform.SetParent(null);
            p.gameObject.SetActive(true);
            p.attachedRigidbody.AddExplosionForce(13000 + Random.Range(0, 4000), transform.position, 4, 2);
        }

        // The tomb collider comes back only after the armor's own death handling, which makes the
        // tomb hittable.
        base.OnDeath(_deadWay, random);
        //enable ball hit on tomb logic. Now the tomb is vulnerable
        if (myTombLogicCollider != null)
        {
            myTombLogicCollider.enabled = true;
        }
    }
    #endregion
}
