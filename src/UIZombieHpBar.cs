/*
 * A zombie health bar with an optional special bar and elite and master tier icons. Every time it
 * is enabled, the special bar and both icons are hidden.
 */
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.EventSystems;


public class UIZombieHpBar : MonoBehaviour, IEvolvable
{
    public Image icon_elite;
    public Image icon_master;

    public DamagableObjectHPBar bar_hp;
    public UIBar bar_special;

    protected int curTier;
    protected int maxTier = 3;

    private void Awake()
    {
        // The health bar is looked up among the children only when no bar was assigned.
        if(bar_hp==null)
        bar_hp = GetComponentInChildren<DamagableObjectHPBar>();
    }

    private void OnEnable()
    {
        ShowSpecialBar(false);
        if(icon_elite != null)
        icon_elite.enabled = false;
        if (icon_master != null)
            icon_master.enabled = false;
    }

    public void ShowSpecialBar(bool show)
    {
        // SetActive is called only when the state actually changes.
        if (bar_special != null && bar_special.gameObject.activeSelf != show)
            bar_special.gameObject.SetActive(show);
    }

    /// <summary>
    /// Tier 1 hides both icons, 2 shows elite, and 3 shows master. Other values are stored but
    /// leave the icons as they were. Both icons must be assigned.
    /// </summary>
    public virtual void SetTier(int _tier)
    {
        curTier = _tier;
        if(_tier == 1)
        {
            icon_master.enabled = icon_elite.enabled = false;
        }
        else if(_tier == 2)
        {
            icon_elite.enabled = true;
            icon_master.enabled = false;
        }
        else if(_tier == 3)
        {
            icon_elite.enabled = false;
            icon_master.enabled = true;
        }

    }

    public int Tier { get { return curTier; } }

    /// <summary>
    /// Defaults to 3, but SetTier does not check values against it.
    /// </summary>
    public int MaxTier {
        get { return maxTier; }
        set
        {
            maxTier = value;
        }
    }
}
