using ZombieRollerz;

[System.Serializable]
public abstract class ConsumableItem : Item
{
}
