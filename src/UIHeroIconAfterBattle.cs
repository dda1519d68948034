/*
 * After-battle hero card that animates XP gain level by level and lists the stat growth each level
 * brings. SetOwner loads the starting level and XP into private counters and sizes the bar for the
 * current level. AddXP adds to those counters. When the bar fills, its OnUIBarReachMax event
 * chains into ContinueAddXPCoroutine, which plays the level-up effect, empties the bar and refills
 * it, re-subscribing while XP still overflows. Two static flags are shared by every card, so each
 * sound starts once rather than once per card.
 */
#pragma warning disable CS0649
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIHeroIconAfterBattle : UIHeroIcon
{
    public UIBar xpBar;
    public GameObject levelUpIndicator;
    public UIAnimationLogic levelGroupAnim;
    public TextMeshProUGUI levelNum;
    private IHealth ownerHealth;

    [Header("Level Details")]
    public RectTransform levelupDetailesGroup;
    public GameObject levelupStatPrefab;

    private int curLevel = 0;
    private int curXP = 0;

    private Dictionary<CharacterAttributeName, float> upgradedAttributes = new Dictionary<CharacterAttributeName, float>(3);
    private int updatedLevels = 0;

    public static bool isPlayingCounterSound = false;
    public static bool isPlayingContinueSound = false;

    private void Awake()
    {
        // Removes any rows already under the details group, so only the rows built by
        // ShowUpgradeEffect appear.
        for (int i = levelupDetailesGroup.childCount - 1; i >= 0; i--)
        {
            Destroy(levelupDetailesGroup.GetChild(i).gameObject);
        }
    }

    private void OnEnable()
    {
        DamagableHeroLogic.OnHeroRevive += HandleOnHeroRevive;
    }

    private void OnDisable()
    {
        levelUpIndicator.SetActive(false);
        DamagableHeroLogic.OnHeroRevive -= HandleOnHeroRevive;
    }

    public override void SetOwner(Hero _character)
    {
        base.SetOwner(_character);

        curLevel = owner.Level;
        // curXP is relative to the current level. For example, a CurXP of 130 with
        // NextLevelXP(level) of 100 gives 30 into the level.
        curXP = owner.CurXP - Hero.NextLevelXP(curLevel);

        levelNum.text = _character.Level.ToString();

        ownerHealth = owner.MyGameObject.GetComponent<IHealth>();
        if (ownerHealth.IsDead)
        {
            icon.GetComponent<UIToggleImageGreyScale>().SetGreyScale(1f);
        }

        xpBar.updateSmoothly = false;

        // The bar's range is the XP between this level and the next, as given by
        // CurrentToNextLevelXP.
        xpBar.MaxValue = Hero.CurrentToNextLevelXP(curLevel + 1);
        xpBar.SetValue(curXP);

        // At max level the bar is shown full and its number child is destroyed.
        if(curLevel == owner.MaxLevel)
        {
            xpBar.SetValue(xpBar.MaxValue);
            Destroy(xpBar.GetComponentInChildren<UIDynamicNumber>(true).gameObject);
        }

        gameObject.SetActive(true);
    }

    public void AddXP(int xp)
    {
        // Zero or negative XP, a borrowed hero, or a hero already at max level hides the bar and
        // gains nothing.
        if (xp <= 0 || owner.IsBorrowed || owner.Level >= owner.MaxLevel)
        {
            xpBar.gameObject.SetActive(false);
            return;
        }

        if (!isPlayingCounterSound)
        {
            AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, SingleInstance<AudioDictionary>.Instance.getAudioClip(AudioDictionary.audioKey.ui_heroGainXP), false);
            isPlayingCounterSound = true;
        }

        xpBar.gameObject.SetActive(true);

        if (curLevel != owner.MaxLevel)
        {
            curXP += xp;
            xpBar.updateSmoothly = true;
            xpBar.GetComponentInChildren<UIDynamicNumber>().TargetValue = xp;

            // Overflow example: with a bar max of 50, curXP of 40 and xp of 25, curXP becomes 65.
            // The bar fills, curXP drops to 15 and curLevel rises. Reaching max then continues the
            // chain.
            if (curXP >= Hero.CurrentToNextLevelXP(curLevel + 1))
            {
                xpBar.SetValue(xpBar.MaxValue);
                curXP -= Hero.CurrentToNextLevelXP(curLevel + 1);
                curLevel++;
                // Subscribing to the bar-full event delays the level-up effect until the smooth
                // fill actually reaches the end.
                xpBar.OnUIBarReachMax += ContinueAddXP;
            }
            else
            {
                xpBar.SetValue(curXP);
                
            }
        }
    }

    private void HandleOnHeroRevive(Hero _hero)
    {
        if (_hero != owner)
        {
            return;
        }

        icon.GetComponent<UIToggleImageGreyScale>().SetGreyScale(0f);
    }
    
    private void ContinueAddXP()
    {
        StartCoroutine(ContinueAddXPCoroutine());
    }

    private IEnumerator ContinueAddXPCoroutine()
    {
        // Unsubscribes first, so one reach-max event runs one continuation. It re-subscribes below
        // only if another level is still covered.
        xpBar.OnUIBarReachMax -= ContinueAddXP;

        yield return StartCoroutine(ShowUpgradeEffect());

        if (!isPlayingContinueSound)
        {
            AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, SingleInstance<AudioDictionary>.Instance.getAudioClip(AudioDictionary.audioKey.ui_heroGainXP), false);
            isPlayingContinueSound = true;
        }

        // This check uses the curXP and curLevel already advanced by AddXP or the previous pass,
        // so a gain spanning several levels loops once per level.
        if (curXP >= Hero.CurrentToNextLevelXP(curLevel + 1))
        {
            xpBar.OnUIBarReachMax += ContinueAddXP;
        }

        xpBar.updateSmoothly = false;
        // The bar is drained instantly, and the coroutine waits until it reads at most 1% of its
        // maximum, so the bar settles at empty before its range changes.
        xpBar.SetValue(0);

        yield return new WaitUntil(() => xpBar.CurrentValue <= xpBar.MaxValue * 0.01f);
        isPlayingContinueSound = false;
        xpBar.MaxValue = Hero.CurrentToNextLevelXP(curLevel + 1);
        xpBar.updateSmoothly = true;

        if (curXP >= Hero.CurrentToNextLevelXP(curLevel + 1))
        {
            xpBar.SetValue(xpBar.MaxValue);
            curXP -= Hero.CurrentToNextLevelXP(curLevel + 1);
            curLevel++;
        }
        else
        {
            xpBar.SetValue(curXP);
        }
    }

    private IEnumerator ShowUpgradeEffect()
    {
        // updatedLevels counts the level-ups shown on this card. The first one builds the stat
        // rows; later ones refresh the same rows.
        ++updatedLevels;


        // Kick in animation
        levelGroupAnim.Popup(UIAnimationLogic.PopupType.normal);

        int temp;
        // The level number is incremented from the label text. A failed parse yields 0, so the
        // label would then read 1.
        int.TryParse(levelNum.text, out temp);
        levelNum.text = (temp + 1).ToString();
        levelUpIndicator.SetActive(true);
        levelUpIndicator.GetComponent<Animator>().Play("UI_Image_PopUp_Move");

        AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, SingleInstance<AudioDictionary>.Instance.getAudioClip(AudioDictionary.audioKey.ui_heroLevelUp), false);

        if (updatedLevels == 1)
        {
            yield return new WaitForSecondsRealtime(0.3f);

            // Instantiate stat lines
            for (int i = 0; i < 3; i++)
            {
                // Three rows in a fixed order (health, attack, magic), matching the index mapping
                // in ShowStatGrowth.
                GameObject go = Instantiate(levelupStatPrefab, levelupDetailesGroup);
                UI_HeroLevelupStat ui_levelupStat = go.GetComponent<UI_HeroLevelupStat>();
                ShowStatGrowth(ui_levelupStat, i);
                yield return new WaitForSecondsRealtime(0.3f);
            }
        }
        else
        {
            for (int i = 0; i < levelupDetailesGroup.childCount; i++)
            {
                UI_HeroLevelupStat ui_levelupStat =
                    (levelupDetailesGroup.GetChild(i)).GetComponent<UI_HeroLevelupStat>();

                ShowStatGrowth(ui_levelupStat, i);
            }
        }

        yield return new WaitForSeconds(0.4f);
    }

    private void ShowStatGrowth(UI_HeroLevelupStat ui_heroLevelupStat, int i)
    {
        CharacterAttributeName attrName = CharacterAttributeName.HighLevelHealth;
        float unit = 0f;

        if (i == 0)
        {
            attrName = CharacterAttributeName.HighLevelHealth;
        }
        else if (i == 1)
        {
            attrName = CharacterAttributeName.HighLevelAttack;
        }
        else if (i == 2)
        {
            attrName = CharacterAttributeName.HighLevelMagic;
        }

        // The upgrade unit is taken for curLevel, which AddXP or the previous pass has already
        // raised to the new level.
        unit = owner.GetAttribute((int) attrName).GetUpgradeUnit(curLevel);

        float temp;
        

        // upgradedAttributes accumulates growth across levels, so a row shows the running total.
        // For example, units of 5 and then 6 show 5, then 11.
        if (upgradedAttributes.TryGetValue(attrName, out temp))
        {
            temp += unit;
            // Update upgraded attribute dictionary - add unit
            upgradedAttributes[attrName] += unit;
            
        }
        else
        {
            temp = unit;
            upgradedAttributes.Add(attrName, unit);
        }
        
        ui_heroLevelupStat.Init(attrName.ToString(),temp);
    }
}
