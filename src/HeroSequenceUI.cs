/*
 * Creates and tracks one battle icon per hero in the current player's hero sequence. Awake
 * collects the children of waitingHeroPanel as anchor slots and empties them. When a battle
 * begins, each hero gets an icon in the anchor that matches its index, and the first icon is
 * selected. Hero switches then move the selection by matching the hero reference, and a hero added
 * mid-battle gets an icon at the last index. heroIconPairList is the shared state: InstantiateIcon
 * adds to it and skips heroes already present, and Clear destroys the icons and empties it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class HeroIconPair
{
    public Hero hero;
    public UIHeroIconInBattle icon;
    public MoveToAnimation moveToAnim;
    public ScaleToAnimation scaleToAnim;

    /// <summary>
    /// GetComponent returns null when the icon lacks that animation component, so both animation
    /// fields can be null.
    /// </summary>
    public HeroIconPair(Hero _hero, UIHeroIconInBattle _icon)
    {
        this.hero = _hero;
        this.icon = _icon;
        this.moveToAnim = icon.GetComponent<MoveToAnimation>();
        this.scaleToAnim = icon.GetComponent<ScaleToAnimation>();
    }
}

public class HeroSequenceUI : MonoBehaviour
{
    [HideInInspector]
    List<HeroIconPair> heroIconPairList = new List<HeroIconPair>();

    /// <summary>
    /// Linear search by hero ID that returns the first match, or null if none matches.
    /// </summary>
    public HeroIconPair GetHeroIconPair(int heroId)
    {
        for (int i = 0; i < heroIconPairList.Count; i++)
        {
            if (heroIconPairList[i].hero.ID == heroId)
            {
                return heroIconPairList[i];
            }
        }
        return null;
    }


    /// <summary>
    /// On an empty list the index throws ArgumentOutOfRangeException, which reaches the caller.
    /// </summary>
    public HeroIconPair FirstHeroIconPair
    {
        get
        {
            try
            {
                return heroIconPairList[0];
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }
    }

    public HeroIconPair SecondHeroIconPair
    {
        get
        {
            try
            {
                return heroIconPairList[1];
            }
            catch (System.Exception e)
            {
                throw e;
            }

        }
    }

    public HeroIconPair LastHeroIconPair
    {
        get
        {
            // On an empty list this indexes -1 and throws.
            return heroIconPairList[heroIconPairList.Count - 1];
        }
    }

    /// <summary>
    /// Returns the live list rather than a copy, so a caller's edits change this component's state.
    /// </summary>
    public List<HeroIconPair> getHeroIconPairList()
    {
        return heroIconPairList;
    }

    public UIHeroIconInBattle heroIconPrefab;

    public Transform waitingHeroPanel;
    RectTransform[] heroIconAnchors;
    public List<RectTransform> heroDialogAnchors;

    public float heroIconScaleMultiplier = 0.8f;

    void OnEnable()
    {
        BattleController.OnBattleBegan += HandleOnBattleBegan;
        HeroSequence.OnSwitchedHero += HandleOnSwitchedHero;
        HeroSequence.OnHeroAddedInBattle += HeroSequence_OnHeroAddedInBattle;
    }

    void OnDisable()
    {
        BattleController.OnBattleBegan -= HandleOnBattleBegan;
        HeroSequence.OnSwitchedHero -= HandleOnSwitchedHero;
        HeroSequence.OnHeroAddedInBattle -= HeroSequence_OnHeroAddedInBattle;
    }

    HeroSequence heroSequence;

    void Awake()
    {
        // InstantiateIcon uses the hero index as a slot here, so a hero index at or beyond the
        // panel's child count throws.
        heroIconAnchors = new RectTransform[waitingHeroPanel.childCount];
        for (int i = 0; i < heroIconAnchors.Length; i++)
        {
            heroIconAnchors[i] = waitingHeroPanel.GetChild(i).GetComponent<RectTransform>();

            // Placeholder children are removed. Destroy takes effect at the end of the frame, so
            // the loop over children is not disturbed.
            foreach (RectTransform child in heroIconAnchors[i])
            {
                Destroy(child.gameObject);
            }
        }
    }

    public void Clear()
    {
        for (int i = heroIconPairList.Count - 1; i >= 0; i--)
        {
            Destroy(heroIconPairList[i].icon.gameObject);
        }
        heroIconPairList.Clear();
    }

    void InitHeroIcon(HeroSequence _heroSequence)
    {
        // The hero's position in the sequence serves as both its owner id and its anchor slot.
        for (int i = 0; i < _heroSequence.heros.Count; i++)
        {
            HeroIconPair p = InstantiateIcon(_heroSequence.heros[i], i);
        }
    }

    void InitHeroIconByIndex(HeroSequence _heroSequence, int index)
    {
        if (index < _heroSequence.heros.Count)
        {
            HeroIconPair p = InstantiateIcon(_heroSequence.heros[index], index);
            if (p != null)
            {
            }
        }

    }

    HeroIconPair InstantiateIcon(Hero hero, int id)
    {

        // Heroes are matched by reference and existing ones return null, so repeated calls only
        // add icons for new heroes.
        if (heroIconPairList.FindIndex(iconPair => iconPair.hero == hero) >= 0)
        {
            return null;
        }

        UIHeroIconInBattle instantiatedHeroIcon = Instantiate(heroIconPrefab);
        instantiatedHeroIcon.SetOwner(hero, id);

        RectTransform rectTransform = instantiatedHeroIcon.GetComponent<RectTransform>();
        // Passing false makes the prefab's local layout apply relative to the anchor.
        rectTransform.SetParent(heroIconAnchors[id], false);
        rectTransform.localRotation = Quaternion.identity;
        // Placing the icon first among the anchor's children draws it behind any later siblings.
        rectTransform.SetSiblingIndex(0);

        HeroIconPair pair = new HeroIconPair(hero, instantiatedHeroIcon);
        heroIconPairList.Add(pair);
        return pair;
    }

    /// <summary>
    /// Rotates the list left by one, so [A,B,C] becomes [B,C,A]. An empty list throws on the first
    /// read.
    /// </summary>
    void SwapIndex()
    {
        int listCount = heroIconPairList.Count;
        HeroIconPair tempPair = heroIconPairList[0];

        for (int i = 0; i < listCount - 1; i++)
        {
            heroIconPairList[i] = heroIconPairList[i + 1];
        }
        heroIconPairList[listCount - 1] = tempPair;
    }

    /// <summary>
    /// Rotates left id times, so id 2 turns [A,B,C] into [C,A,B]. An id of zero or below leaves the
    /// order unchanged.
    /// </summary>
    void ResetIndex(int id)
    {
        if (id == 0)
        {
            return;
        }

        for (int i = id; i > 0; i--)
        {
            SwapIndex();
        }
    }

    /// <summary>
    /// Only the icon component is toggled; each GameObject stays active.
    /// </summary>
    void Show()
    {
        for (int i = 0; i < heroIconPairList.Count; i++)
        {
            heroIconPairList[i].icon.enabled = true;
        }
    }

    void Hide()
    {
        for (int i = 0; i < heroIconPairList.Count; i++)
        {
            heroIconPairList[i].icon.enabled = false;
        }
    }

    public void HandleOnBattleBegan()
    {
        heroSequence = GlobalGameController.Instance.CurrentPlayer.heroSequence;
        InitHeroIcon(heroSequence);
        for (int i = 0; i < heroIconPairList.Count; i++)
        {
            // The list is in addition order here, so the first hero in the sequence starts
            // selected.
            if (i == 0)
            {
                heroIconPairList[i].icon.OnSelect();
            }
            else
            {
                heroIconPairList[i].icon.OnDeselect();
            }
        }
    }

    void HandleOnSwitchedHero(Hero hero)
    {
        foreach (HeroIconPair pair in heroIconPairList)
        {
            if (pair.hero == hero)
            {
                pair.icon.OnSelect();
            }
            else
            {
                pair.icon.OnDeselect();
            }
        }
    }

    void HeroSequence_OnBackupHeroSummoned(Hero hero)
    {
        heroSequence = GlobalGameController.Instance.CurrentPlayer.heroSequence;
        InitHeroIcon(heroSequence);
    }

    void HeroSequence_OnHeroAddedInBattle(Hero hero)
    {
        heroSequence = GlobalGameController.Instance.CurrentPlayer.heroSequence;
        // Only the newest hero is considered; if it already has an icon, nothing changes.
        InitHeroIconByIndex(heroSequence, heroSequence.heros.Count - 1);
    }
}
