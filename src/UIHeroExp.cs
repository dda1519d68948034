/*
 * Shows one hero's experience on a bar and, after a won battle, grants a fixed XP reward. SetOwner
 * stores the hero, sizes the bar from Hero.NextLevelXP for the next level and fills it at once,
 * then starts the reward coroutine when the battle result is a win. The static Hero XP and
 * level-up events are subscribed only while enabled and are ignored unless they concern the owner.
 */
#pragma warning disable CS0649
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Handles the EXP display and other related stuff for a hero.
/// </summary>
public class UIHeroExp : MonoBehaviour, IHasOwner<Hero>
{
    private Hero owner;
    public UIBar expBar;
    public Text text;

    private void OnEnable ()
    {
        Hero.OnHeroAddXp += Hero_OnHeroAddXp;
        Hero.OnHeroLevelup += Hero_OnHeroLevelup;
    }

    private void OnDisable()
    {
        Hero.OnHeroAddXp -= Hero_OnHeroAddXp;
        Hero.OnHeroLevelup -= Hero_OnHeroLevelup;
    }
    
    private void Awake()
    {
        if (text != null)
        {
            text.text = string.Empty;
        }
    }

    private void Hero_OnHeroAddXp(Hero hero, int xpDiff)
    {
        if (hero == owner)
        {
            UpdateXp(hero.CurXP);
        }
    }

    private void Hero_OnHeroLevelup(Hero hero, int level)
    {
        if (hero == owner)
        {
            // The maximum is reset before the value, so the current XP is measured against the new
            // level's threshold.
            expBar.MaxValue = Hero.NextLevelXP(hero.Level + 1);
            UpdateXp(hero.CurXP);
        }
    }

    public void SetOwner(Hero _owner)
    {
        if (_owner != null)
        {
            owner = _owner;

            if (expBar != null)
            {
                expBar.MaxValue = Hero.NextLevelXP(owner.Level + 1);
                expBar.CurrentValue = owner.CurXP;
                expBar.UpdateInstantly();
            }

            if (SingleInstance<BattleController>.Instance.CurrentBattleResult == BattleController.Result.win)
            {
                StartCoroutine(AddXPCoroutine(owner));
            }
        }
    }

    public Hero GetOwner()
    {
        return owner;
    }

    private IEnumerator AddXPCoroutine(Hero _character)
    {
        // After a 0.5 s wait the reward of 2 is added straight onto the hero's CurXP, and the
        // label then reads "+2XP".
        yield return new WaitForSeconds(0.5f);

        const int xpReward = 2;
        _character.CurXP += xpReward;
        if (text != null)
        {
            text.text = string.Format("+{0}XP", xpReward);
        }
    }

    public void UpdateXp(int amount)
    {
        // Unlike SetOwner, this does not check expBar for null, so it relies on the bar being
        // assigned.
        expBar.SetValue(amount);
    }

    /// <summary>
    /// Hides the exp bar and its text.
    /// </summary>
    public void Hide()
    {
        if (expBar != null)
        {
            expBar.gameObject.SetActive(false);
        }

        if(text != null)
        {
            text.enabled = false;
        }
    }
}
