using ZombieRollerz;

[System.Serializable]
public class Costume : Item
{
}
