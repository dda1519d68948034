using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's battle team in order: which hero stands on the ship, switching between them, and
/// the team-wide events battle scripts listen to.
/// </summary>
public class HeroSequence
{
    public const int MAX_HERO_NUM = 3;

    /// <summary>
    /// Seconds between the leaving hero exiting the ship and the chosen one entering it.
    /// </summary>
    public static float intervalBetweenEnterAndExitShip = 0.5f;

    public static event Action<Hero> OnSwitchedHero;
    public static event Action<Hero> OnHeroAddedInBattle;
    /// <summary>
    /// Called with the chosen hero after each switch, like OnSwitchedHero; BattleController clears
    /// it when a battle ends.
    /// </summary>
    public static List<Action<Hero>> OnSwitchedHeroCallbackList = new List<Action<Hero>>();

    public List<Hero> heros;
    public bool initilalized;

    private readonly int maxHeroNum;
    private int currentOrder;
    private bool inBattle;

    public HeroSequence(int _maxHeroNum)
    {
        maxHeroNum = _maxHeroNum;
        heros = new List<Hero>(_maxHeroNum);
    }

    public int CurrentOrder
    {
        get { return currentOrder; }
        set { currentOrder = value; }
    }

    public Hero CurrentHero => currentOrder >= 0 && currentOrder < heros.Count ? heros[currentOrder] : null;

    public HeroLogic CurrentHeroLogic
    {
        get
        {
            Hero hero = CurrentHero;
            return hero != null && hero.MyGameObject != null ? hero.MyGameObject.GetComponent<HeroLogic>() : null;
        }
    }

    public IHealth CurrentHeroHealth => CurrentHero != null ? CurrentHero.MyHealth : null;

    /// <summary>
    /// The team's battle rating: the sum of its heroes' ratings.
    /// </summary>
    public int Rating
    {
        get
        {
            int rating = 0;
            foreach (Hero hero in heros)
                rating += hero.Rating;
            return rating;
        }
    }

    public bool ContainsHero(Hero hero)
    {
        return hero != null && heros.Exists(h => h == hero || h.ID == hero.ID);
    }

    /// <summary>
    /// Adds a hero at the end of a team that is not full. During a battle the hero is also brought
    /// in at once and OnHeroAddedInBattle is raised.
    /// </summary>
    public void AddHero(Hero hero)
    {
        if (hero == null || ContainsHero(hero) || heros.Count >= maxHeroNum)
            return;
        heros.Add(hero);
        if (inBattle && SingleInstance<BattleController>.Instance != null)
        {
            Singleton<HeroPool>.Instance.InstantiateHero(hero);
            HeroLogic logic = hero.MyGameObject != null ? hero.MyGameObject.GetComponent<HeroLogic>() : null;
            if (logic != null)
                logic.EnterPreparePointAfterSummonedInBattle();
            OnHeroAddedInBattle?.Invoke(hero);
        }
    }

    /// <summary>
    /// Builds the team from the prebattle deck (null slots are skipped).
    /// </summary>
    public void FillFromTempSequence(Hero[] tempSequence, UseHeroMode useHeroMode)
    {
        heros.Clear();
        currentOrder = 0;
        foreach (Hero hero in tempSequence)
            AddHero(hero);
    }

    /// <summary>
    /// Fills the team: from the start-up override ids when they are in use, then with the player's
    /// other heroes until it is full.
    /// </summary>
    public void AutoFill()
    {
        Player player = Singleton<GlobalGameController>.Instance.CurrentPlayer;
        GlobalGameController controller = Singleton<GlobalGameController>.Instance;
        if (controller.useOverrideHeroSequence && controller.overrideHeroSequence != null)
        {
            heros.Clear();
            foreach (int id in controller.overrideHeroSequence)
                AddHero(player.heroInventory.GetHero(id));
        }
        while (heros.Count < maxHeroNum)
        {
            Hero unused = player.heroInventory.GetUnusedHero(heros, id => true);
            if (unused == null)
                break;
            AddHero(unused);
        }
    }

    /// <summary>
    /// The prologue is played with the starting hero alone.
    /// </summary>
    public void GeneratePrologueLevelHeroSequence()
    {
        Hero starter = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.GetHero(10001);
        heros.Clear();
        currentOrder = 0;
        AddHero(starter);
    }

    /// <summary>
    /// Spawns every hero of the team and puts it at the ship's prepare point.
    /// </summary>
    public void InstantiateAllHeros()
    {
        inBattle = false;
        foreach (Hero hero in heros)
        {
            Singleton<HeroPool>.Instance.InstantiateHero(hero);
            HeroLogic logic = hero.MyGameObject != null ? hero.MyGameObject.GetComponent<HeroLogic>() : null;
            if (logic != null)
                logic.EnterPreparePoint();
        }
    }

    /// <summary>
    /// The first hero goes onto the ship.
    /// </summary>
    public void OnBattleBegan()
    {
        inBattle = true;
        currentOrder = 0;
        HeroLogic logic = CurrentHeroLogic;
        if (logic != null)
            logic.EnterShip();
        RaiseSwitched();
    }

    /// <summary>
    /// True while a hero other than the current one is still alive.
    /// </summary>
    public bool HasAvailableHero()
    {
        for (int i = 0; i < heros.Count; i++)
            if (i != currentOrder && !IsDead(heros[i]))
                return true;
        return false;
    }

    public int GetDefeatedHeroAmount()
    {
        int amount = 0;
        foreach (Hero hero in heros)
            if (IsDead(hero))
                amount++;
        return amount;
    }

    /// <summary>
    /// Switches to the next hero in order after the current one (wrapping), skipping defeated
    /// heroes when skipDefeated is set.
    /// </summary>
    public void ChooseNextHero(bool skipDefeated)
    {
        for (int step = 1; step <= heros.Count; step++)
        {
            int order = (currentOrder + step) % heros.Count;
            if (order == currentOrder)
                break;
            if (!skipDefeated || !IsDead(heros[order]))
            {
                ChooseHero(order);
                return;
            }
        }
    }

    /// <summary>
    /// The current hero leaves the ship and, intervalBetweenEnterAndExitShip later, the hero at
    /// order enters it; then the switch is announced.
    /// </summary>
    public void ChooseHero(int order)
    {
        if (order < 0 || order >= heros.Count || order == currentOrder)
            return;
        HeroLogic leaving = CurrentHeroLogic;
        currentOrder = order;
        HeroLogic entering = CurrentHeroLogic;
        if (leaving != null)
            leaving.ExitShip();
        BattleController battle = SingleInstance<BattleController>.Instance;
        if (battle != null && intervalBetweenEnterAndExitShip > 0f)
            battle.StartCoroutine(EnterShipAfterInterval(entering));
        else if (entering != null)
            entering.EnterShip();
        RaiseSwitched();
    }

    private IEnumerator EnterShipAfterInterval(HeroLogic entering)
    {
        yield return new WaitForSeconds(intervalBetweenEnterAndExitShip);
        if (entering != null)
            entering.EnterShip();
    }

    private void RaiseSwitched()
    {
        Hero hero = CurrentHero;
        OnSwitchedHero?.Invoke(hero);
        foreach (Action<Hero> callback in OnSwitchedHeroCallbackList.ToArray())
            callback(hero);
    }

    private static bool IsDead(Hero hero)
    {
        return hero.MyHealth != null && hero.MyHealth.IsDead;
    }
}
