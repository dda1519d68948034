/// <summary>
/// A talent that works on its own while its hero is in battle: Start hooks it up, End takes it
/// down.
/// </summary>
public class TalentPassive : Talent
{
    public virtual void Start(Hero hero)
    {
        isActivated = true;
    }

    public virtual void End(Hero hero)
    {
        isActivated = false;
    }
}
