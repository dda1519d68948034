/// <summary>
/// The skull the devourer spits; its minions die with it when the devourer is beaten.
/// </summary>
public class ZombieDevourerAmmo : GenericAmmo
{
}
