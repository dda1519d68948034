/*
 * Health bar for a character that mirrors an IHealth source every frame and greys out its child
 * images when HP reaches 0. SetOwner looks up the health component and calls Init, which sizes the
 * bar to MaxHP and marks it ready. Until then, Update does nothing.
 */
using UnityEngine.EventSystems;
using UnityEngine;

/// <summary>
/// Handles the HP display, including the actual HP bar and its animation and other functions.
/// </summary>
public class UIHitpointBar : MonoBehaviour, IHasOwner<Character>
{
    public UIBar uiBar;
	private UIToggleImageGreyScale[] toggleGreyScales;
	private IHealth target;
	private bool initialized;
	/// <summary>
	/// lastHP starts at 0, so the first Update for a living target sets greyscale 0 once.
	/// </summary>
	private int lastHP;

    private Character owner;
	// Use this for initialization
	void Awake ()
	{
		if(uiBar == null)
		{
			uiBar = GetComponentInChildren<UIBar>();
		}

		toggleGreyScales = GetComponentsInChildren<UIToggleImageGreyScale>();
	}
	
	public void Init(IHealth _target)
	{
		target = _target;
		
		if (target != null)
		{
            uiBar.MaxValue = target.MaxHP;
            uiBar.SetValue(target.MaxHP);
            
			initialized = true;
		}

        // The bar snaps to full without animating, even when no target was given.
        uiBar.UpdateInstantly();

		for (int i = 0; i < toggleGreyScales.Length; ++i)
		{
			// A hero already at 0 HP starts greyed out.
			if (target != null && target.CurrentHP == 0)
			{
				toggleGreyScales[i].SetGreyScale(1f);
			}
        }

    }
	
	private void Update()
	{
		if (!initialized)
			return;
		
        if (uiBar != null)
        {
            uiBar.SetValue(target.CurrentHP);

            for (int i = 0; i < toggleGreyScales.Length; ++i)
            {
                // Grey state changes only on crossings: a target going from 0 to positive HP is
                // restored, and one dropping to 0 is greyed.
                if (target.CurrentHP > 0 && lastHP == 0)
                    toggleGreyScales[i].SetGreyScale(0f);
                else if (target.CurrentHP == 0 && lastHP > 0)
                    toggleGreyScales[i].SetGreyScale(1f);
            }
        }


        lastHP = target.CurrentHP;
    }

    public void SetOwner(Character _owner)
    {
        owner = _owner;
        // A character with no game object leaves the bar uninitialised.
        if (_owner.MyGameObject != null)
        {
            var health = owner.MyGameObject.GetComponent<IHealth>();
            Init(health);
        }

    }

    public Character GetOwner()
    {
        return owner;
    }

    public void Hide()
    {
        if (uiBar != null)
            uiBar.gameObject.SetActive(false);
    }
}
