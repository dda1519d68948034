/// <summary>
/// A talent that changes one of its hero's skills.
/// </summary>
public class TalentSkill : Talent
{
}
