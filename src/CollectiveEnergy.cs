/*
 * Energy pickup: a drop adds to the player's potential energy and plays a drop animation. A
 * pickup, or the end of that animation, makes it fly and shrink toward the energy bar. On arrival
 * it adds the energy and returns itself to the battle object pool. With disappearInstantly it
 * skips straight to arrival.
 */
using UnityEngine;

public class CollectiveEnergy : CollectiveItem {

    public float finalScale = .5f;

    #region IDroppable implementation

    public override void OnDrop(int _amount)
    {
        base.OnDrop(_amount);

        if (disappearInstantly)
        {
            // Skips the potential-energy update and goes straight to adding energy and pooling.
            OnDestinationReached(gameObject);
            return;
        }

        Singleton<GlobalGameController>.Instance.CurrentPlayer.PotentialEnergy += amount; //玩家总积分，-得到的分数

        if (anim != null)
        {
            anim.Play("OnDrop");
        }
    }

    #endregion

    #region IPickable implementation

    public override void OnPickup()
    {
        base.OnPickup();

        if (disappearInstantly)
        {
            OnDestinationReached(gameObject);
            return;
        }

        OnAnimationCompleted();
    } 
    #endregion

    #region ICollectiveItem implementation

    public override void OnAnimationCompleted ()
	{
		base.OnAnimationCompleted ();

        if (disappearAfterAnimation)
        {
            OnDestinationReached(gameObject);
            return;
        }

		// Maps the energy bar's UI position into the world so the item can fly to it over
		// flyDuration.
		Vector3 destination = SingleInstance<BattleUILogic>.Instance.GetUIPanelPositoinInWorld (SingleInstance<BattleUILogic>.Instance.energyBarTransform.position, UIMappingMode.Engergy);
		
		moveAnim.MoveTo (destination, flyDuration, EaseType.none, null, OnDestinationReached);

		scaleAnim.ScaleTo (Vector3.one * finalScale, flyDuration, EaseType.none);
	}

	public override void OnDestinationReached(GameObject go)
	{
		base.OnDestinationReached(go);

        Singleton<GlobalGameController>.Instance.CurrentPlayer.AddEnergy(amount); //玩家拿到加的，在battle场景里加了

        //pool object to battle controller
        SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(gameObject); //把物体加回对象池！

    }

	#endregion
}
