/*
 * Base component for a skill instance that holds its owning character, its SkillMetaData and a
 * level clamped between 1 and the metadata's max level, or 5 when no metadata is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SkillLogic : MonoBehaviour, ILevelable, IHasOwner<Character>
{
    protected Character owner;
    SkillMetaData skillMeta;
    protected int level = 1;
    protected int minLevel = 1;

    public SkillMetaData SkillMeta
    {
        get { return skillMeta; }
        set { skillMeta = value; }
    }

    public virtual void SetOwner(Character _owner)
    {
        owner = _owner;
    }
    public Character GetOwner()
    {
        return owner;
    }
    #region ILevelable
    public virtual int Level
    {
        get { return level; }
        // Set SkillMeta before Level, since the clamp reads MaxLevel at the moment of assignment.
        set { level = Mathf.Clamp(value, minLevel, MaxLevel); }
    }


    public int MaxLevel
    {
        get
        {
            if (skillMeta != null)
            {
                return skillMeta.MaxLevel;
            }
            return 5;
        }
    }
    #endregion
}
