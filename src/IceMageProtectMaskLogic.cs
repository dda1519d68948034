/// <summary>
/// The ice mage's protective mask, a shield on a zombie. When its last stack breaks it leaves its
/// holder and goes back to the pool, or with destroyOnDeath off only hides, so the mage can show
/// it again.
/// </summary>
public class IceMageProtectMaskLogic : Shield
{
    public bool destroyOnDeath = true;

    protected override void OnBroken()
    {
        if (owner != null && owner.Shield == (IShield)this)
        {
            owner.Shield = null;
        }
        owner = null;
        if (destroyOnDeath)
        {
            SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(gameObject);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
}
