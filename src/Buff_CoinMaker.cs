/*
 * When enemies die in battle, this buff may spawn gold or gem pickups at the body, keeping running
 * totals against caps. Init reads the chance, amount and cap settings plus an optional required
 * battle effect, then loads three particle prefabs. Run zeroes the counters, scales the gold cap
 * and gem-chance cap by a difficulty factor, and subscribes to
 * DamagableLogic.OnDamagableObjectDie; Stop unsubscribes and logs the totals. Each death goes
 * through DropLoot, which weights the enemy by tier, rolls for gold first and rolls for a gem only
 * when no gold dropped. Every drop also draws down the BattleController's shared droppable
 * budgets.
 */
using System.Collections.Generic;
using UnityEngine;
using PlayFab.Json;
using System.Globalization;

[CreateAssetMenu(fileName = "Buff_CoinMaker", menuName = "Custom/Buff/Coin Maker")]
public class Buff_CoinMaker : Buff
{
    /// <summary>
    /// These running totals cover the current Run: Run resets them and DropLoot compares them to
    /// the caps.
    /// </summary>
    private int gold_collected;
    private int gem_collected;
    /// <summary>
    /// This is a weighted kill count, where higher tiers add up to 3 per kill, and the total feeds
    /// the growth of the gem chance.
    /// </summary>
    private int enemy_killedAmount;

    /// <summary>
    /// When this is not none, only enemies carrying this battle effect can drop loot.
    /// </summary>
    private BattleEffectName requiredEffectName;

    private const string gold_fx_prefabPath = "Prefabs/Particles/Particle_BigCoin";
    private const string gem_fx_prefabPath = "Prefabs/Particles/Particle_BigDiamond";
    private const string firework_fx_prefabPath = "Prefabs/Particles/Particle_circusBarrel_Firework";
    private GameObject gold_fx_prefab, gem_fx_prefab, firework_fx_prefab;


    // Gold
    private int gold_amount_perDrop = 20;
    /// <summary>
    /// This is a percent chance, compared against an integer roll from 0 to 100 inclusive.
    /// </summary>
    private float gold_chance = 10;
    private int gold_dropAmount_max = 50;

    // Gem
    private int gem_dropAmount_max = 1;
    /// <summary>
    /// The gem chance, in percent, is this base times the kill weight, plus the growth per weighted
    /// kill, capped at gem_chance_max.
    /// </summary>
    private float gem_chance_base = 0.1f;
    private float gem_chance_max = 10;
    private float gem_chance_growthPerKill = 0.02f;

    /// <summary>
    /// A bad value does not abort parsing here: it is logged, the field falls back to a fixed
    /// value, and parsing continues. Only an exception, such as malformed JSON, returns false, and
    /// in that case the prefabs are never loaded. The recognised keys are gold_amount, gold_chance,
    /// gold_max, gem_chance, gem_chance_max, gem_chance_growth, gem_max and effect.
    /// </summary>
    public override bool Init(string data)
    {
        try
        {
            var dictionary = JsonWrapper.DeserializeObject<Dictionary<string, string>>(data);
            foreach (var kvp in dictionary)
            {
                if (kvp.Key == "gold_amount" && !int.TryParse(kvp.Value, out gold_amount_perDrop))
                {
                    gold_amount_perDrop = 20;
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH))
                        Debug.LogError("There is some error while initializaing the buff coin maker.");
                }

                // Parsing with the invariant culture keeps "0.5" meaning one half whatever the
                // device's locale.
                if (kvp.Key == "gold_chance" && !float.TryParse(kvp.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out gold_chance))
                {
                    gold_chance = 10;
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH))
                        Debug.LogError("There is some error while initializaing the buff coin maker.");
                }

                if (kvp.Key == "gold_max" && !int.TryParse(kvp.Value, out gold_dropAmount_max))
                {
                    gold_dropAmount_max = 30;
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH))
                        Debug.LogError("There is some error while initializaing the buff coin maker.");
                }

                if (kvp.Key == "gem_chance" && !float.TryParse(kvp.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out gem_chance_base))
                {
                    gem_chance_base = 0.1f;
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH))
                        Debug.LogError("There is some error while initializaing the buff coin maker.");
                }

                if (kvp.Key == "gem_chance_max" && !float.TryParse(kvp.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out gem_chance_max))
                {
                    gem_chance_max = 10;
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH))
                        Debug.LogError("There is some error while initializaing the buff coin maker.");
                }

                if (kvp.Key == "gem_chance_growth" && !float.TryParse(kvp.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out gem_chance_growthPerKill))
                {
                    gem_chance_growthPerKill = 0.02f;
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH))
                        Debug.LogError("There is some error while initializaing the buff coin maker.");
                }

                if (kvp.Key == "gem_max" && !int.TryParse(kvp.Value, out gem_dropAmount_max))
                {
                    gem_dropAmount_max = 1;
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH))
                        Debug.LogError("There is some error while initializaing the buff coin maker.");
                }

                // A failed parse sets the requirement to none, so every enemy qualifies.
                if (kvp.Key == "effect" && !EnumExtensions.TryParseEnum(requiredEffectName, kvp.Value, out requiredEffectName))
                {
                    requiredEffectName = BattleEffectName.none;
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH))
                        Debug.LogError("There is some error while initializaing the buff coin maker.");
                }

            }
        }
        catch(System.Exception e)
        {
            Debug.LogError(e);
            return false;
        }

        // The prefabs are loaded after parsing, and DropLoot uses them to spawn pickups and
        // fireworks.
        gold_fx_prefab = Resources.Load<GameObject>(gold_fx_prefabPath);
        gem_fx_prefab = Resources.Load<GameObject>(gem_fx_prefabPath);
        firework_fx_prefab = Resources.Load<GameObject>(firework_fx_prefabPath);

        return true;
    }

    public override void Run(GameObject buffOwner)
    {
        gold_collected = 0;
        gem_collected = 0;
        enemy_killedAmount = 0;

        // Difficulty factor adjusts the maximum possible amount of loot
        DynamicLevelGenerationData data = SingleInstance<BattleController>.Instance.CurrentDynamicLevelGenerationData;
        // Without level generation data, both caps stay as Init left them.
        if(data != null)
        {
            int difficultyFactor = 1;

            if (SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.adventure)
            {
                // In adventure mode the factor is the level's vitality cost, with a minimum of 1.
                difficultyFactor = data.vitalityCost;
                difficultyFactor = Mathf.Max(1, difficultyFactor);
            }
            else if (SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.survival)
            {
                // In survival mode integer division raises the factor every 10 tiers: tier 7 gives
                // 1, tier 25 gives 2 and tier 40 gives 4.
                difficultyFactor = Singleton<GlobalGameController>.Instance.currentSurvivalModeTier;

                // 以 10 層為單位進行遞增
                difficultyFactor = Mathf.Max(1, difficultyFactor / 10);
            }

            // For example, in survival tier 25 a gold cap of 50 becomes 100 and a gem-chance cap
            // of 10 becomes 20; each call multiplies the field's current value.
            gold_dropAmount_max *= difficultyFactor;
            // 調整金幣的最大數量

            gem_chance_max *= difficultyFactor;
            // 調整寶石機率的最大值，數量永遠是 1
        }

        DamagableLogic.OnDamagableObjectDie += DamagableLogic_OnDamagableObjectDie;
    }

    public override void Stop()
    {
        DamagableLogic.OnDamagableObjectDie -= DamagableLogic_OnDamagableObjectDie;
        if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.LOW))
            Debug.LogFormat("Buff Coinmaker stops. Dropped {0} gold and {1} gem.", gold_collected, gem_collected);
    }

    private void DropLoot(DamagableLogic damagable)
    {
        // Guard condition
        if (damagable == null || damagable.gameObject == null)
        {
            return;
        }

        // Guard condition
        if (gold_collected >= gold_dropAmount_max && gem_collected >= 1)
        {
            // The method stops early once gold has reached its cap and at least one gem has
            // dropped.
            return;
        }

        // Only objects on the enemy layer can drop loot, so other damageable objects are ignored.
        if (damagable.gameObject.HasLayer(GlobalSettings.enemyLayer))
        {
            // Check particular condition
            if(this.requiredEffectName != BattleEffectName.none)
            {
                IEffectable effectable = damagable.GetComponent<IEffectable>();
                if(effectable == null || effectable.ContainsEffect(this.requiredEffectName) == false)
                {
                    return;
                }
            }

            // Elite 會有 3 副身體 算三次
            int weight = 1;

            IEvolvable evolvable = damagable.GetComponent<IEvolvable>();
            if (evolvable != null)
            {
                // The tier is clamped to 1..3 to form the drop weight, so a tier 5 enemy counts as
                // 3 and a tier 0 enemy as 1.
                weight = evolvable.Tier;
                weight = Mathf.Clamp(weight, 1, 3);
            }

            // The kill is counted before any roll, so kills that drop nothing still raise the gem
            // chance.
            enemy_killedAmount += weight;

            bool hasDropItem = false;

            // Gold Drop
            if (gold_collected < gold_dropAmount_max
                && SingleInstance<BattleController>.Instance.MaxDroppableAmount_gold > 0 
                && Random.Range(0, 101) <= gold_chance)
            {
                // Gold needs room under this buff's cap, a positive battle-wide gold budget, and a
                // roll from 0 to 100 no greater than gold_chance. With a gold_chance of 10 that is
                // 11 of 101 values.
                hasDropItem = true;
                // The amount is not trimmed to the cap: with 40 collected, a cap of 50 and weight
                // 3, the drop is 60 and the total reaches 100.
                int amountToDrop = gold_amount_perDrop * weight;

                Vector3 damagablePhysicTop = damagable.gameObject.GetGameObjectPhysicTop();
                GameObject collectiveItem = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(gold_fx_prefab, damagablePhysicTop);
                collectiveItem.GetComponent<CollectiveItem>().OnDrop(amountToDrop);
                gold_collected += amountToDrop;
                // The battle-wide budget can go negative in the same way, and any value of 0 or
                // below blocks further gold.
                SingleInstance<BattleController>.Instance.MaxDroppableAmount_gold -= amountToDrop;
                SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(firework_fx_prefab, damagablePhysicTop);
            }

            // Gem Drop
            float growingChance = gem_chance_base;

            // For example, base 0.1, weight 2 and 50 weighted kills give 0.2 + 50 × 0.02 = 1.2
            // percent, before the cap at gem_chance_max.
            growingChance *= weight;
            growingChance += enemy_killedAmount * gem_chance_growthPerKill;
            growingChance = Mathf.Min(gem_chance_max, growingChance);

            // A gem is rolled only when no gold dropped on this kill, so one death yields at most
            // one pickup. The float roll includes both 0 and 100, and each gem adds 1 to
            // gem_collected and takes 1 from the battle's gem budget.
            if (!hasDropItem && gem_collected < gem_dropAmount_max 
                && SingleInstance<BattleController>.Instance.MaxDroppableAmount_gem > 0
                && Random.Range(0f, 100f) <= growingChance)
            {
                hasDropItem = true;
                Vector3 damagablePhysicTop = damagable.gameObject.GetGameObjectPhysicTop();
                GameObject collectiveItem = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(gem_fx_prefab, damagablePhysicTop);
                collectiveItem.GetComponent<CollectiveItem>().OnDrop(1);
                gem_collected += 1;
                SingleInstance<BattleController>.Instance.MaxDroppableAmount_gem -= 1;
                SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(firework_fx_prefab, damagablePhysicTop);
            }
        }
    }

    private void DamagableLogic_OnDamagableObjectDie(DamagableLogic sender)
    {
        DropLoot(sender);
    }
}
