using System;
using System.Collections.Generic;

/// <summary>
/// Keeps every hero talent. DuplicateTalent gives a fresh copy of a talent, of the same class and
/// with the same data, so one hero's choice does not change the pool's own instance.
/// </summary>
public class TalentPool : Singleton<TalentPool>
{
    public List<Talent> talents = new List<Talent>();

    protected TalentPool()
    {
    }

    public static Talent DuplicateTalent(Talent talent)
    {
        if (talent == null)
        {
            return null;
        }
        Type type = talent.GetType();
        Talent copy;
        if (type.GetConstructor(new Type[] { typeof(Talent.SerializedData) }) != null)
        {
            copy = (Talent)Activator.CreateInstance(type, talent.data);
        }
        else
        {
            copy = (Talent)Activator.CreateInstance(type);
            copy.data = talent.data;
        }
        return copy;
    }
}
