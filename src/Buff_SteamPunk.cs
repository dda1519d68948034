/*
 * This buff converts part of each hero's elemental attack into physical attack. It also drops a
 * giant gear near the ball whenever a hero starts an ultimate skill. Run adds the modifiers to
 * every hero in the sequence, subscribes to the hero-added and skill-cast events, loads the gear
 * prefab and records the owner's Hero. Stop unsubscribes and removes the modifiers using the
 * per-hero map. All heroes share one elemental modifier, but each hero gets its own physical
 * modifier because that value depends on the hero's elemental attack.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PlayFab.Json;
using System.Globalization;

[CreateAssetMenu(fileName = "Buff_SteamPunk", menuName = "Custom/Buff/Steam Punk")]
public class Buff_SteamPunk : Buff
{
    /// <summary>
    /// This is the fraction of elemental attack that is converted, so 0.4 means 40 percent.
    /// </summary>
    private float conversionMul = 0.4f;

    [HideInInspector]
    private AttributeModifier elementAtkModifier = new AttributeModifier(1 - 0.4f, AttributeModifierAlgorithmType.LinearMultiplication);

    /// <summary>
    /// This field serves only as a template for the algorithm type of the per-hero physical
    /// modifiers, and its own value is not used.
    /// </summary>
    [HideInInspector]
    private AttributeModifier physicalAtkModifier = new AttributeModifier(0, AttributeModifierAlgorithmType.Addition);

    /// <summary>
    /// Each modified hero's own physical modifier, so Stop can take both modifiers off again.
    /// </summary>
    private Dictionary<Hero, AttributeModifier> physicalAtkModifiers = new Dictionary<Hero, AttributeModifier>();

    private GameObject gear_prefab;
    private Hero buffOwnerHero;

    /// <summary>
    /// Only the conversion key is read; a value that fails to parse falls back to 0.4, and Init
    /// returns true. Malformed JSON is not caught here.
    /// </summary>
    public override bool Init(string data)
    {
        var dictionary = JsonWrapper.DeserializeObject<Dictionary<string, string>>(data);
        foreach(var kvp in dictionary)
        {
            if(kvp.Key == "conversion" && !float.TryParse(kvp.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out conversionMul))
            {
                conversionMul = 0.4f;
            }
        }

        // With a conversion of 0.4, the shared elemental modifier carries a value of 0.6.
        elementAtkModifier.value = 1 - conversionMul;
        elementAtkModifier.algorithmType = AttributeModifierAlgorithmType.LinearMultiplication;
        physicalAtkModifier.algorithmType = AttributeModifierAlgorithmType.Addition;
        return true;
    }

    public override string GetDescription()
    {
        string result = string.Empty;
        try
        {
            // The conversion is shown as a percentage, so 0.4 becomes 40.
            result = string.Format(base.GetDescription(), this.conversionMul * 100);
        }
        catch
        {
            result = base.GetDescription();
        }
        return result;
    }

    public override void Run(GameObject buffOwner)
    {
        foreach (Hero hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
        {
            AddModifier(hero);
        }
        HeroSequence.OnHeroAddedInBattle += HeroSequence_OnHeroAddedInBattle;
        HeroSpellCaster.OnHeroCastSkillBegin += HeroSpellCaster_OnHeroCastSkillBegin;
        gear_prefab = Resources.Load<GameObject>("Prefabs/Items/item_giantGear");

        try
        {
            this.buffOwnerHero = buffOwner.GetComponent<HeroLogic>().MyHero;
        }
        catch
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH))
            {
                Debug.LogErrorFormat("Failed to set the buff owner.");
            }
        }
    }

    public override void Stop()
    {
        HeroSequence.OnHeroAddedInBattle -= HeroSequence_OnHeroAddedInBattle;
        HeroSpellCaster.OnHeroCastSkillBegin -= HeroSpellCaster_OnHeroCastSkillBegin;
        // The loop walks the per-hero map, so only heroes that went through AddModifier lose the
        // modifiers.
        foreach (var pair in physicalAtkModifiers)
        {
            pair.Key.Attribute_ElementDamage.RemoveModifier(this.elementAtkModifier);
            pair.Key.Attribute_Damage.RemoveModifier(pair.Value);
        }
        physicalAtkModifiers.Clear();
    }

    private void AddModifier(Hero hero)
    {
        var elementalAttributeCounter = hero.Attribute_ElementDamage;
        // The elemental value is read before the elemental modifier is added, so the physical
        // bonus uses the unreduced value: 100 elemental at 0.4 gives +40 physical.
        var elementalAttackValue = elementalAttributeCounter.CurrentValue;

        var physicalAttributeCounter = hero.Attribute_Damage;
        var physicalAttackValue = Mathf.RoundToInt(elementalAttackValue * this.conversionMul);

        // Each hero gets its own physical modifier, as the value differs from hero to hero.
        var physicalAtkModifier = new AttributeModifier(physicalAttackValue, this.physicalAtkModifier.algorithmType);
        physicalAtkModifiers[hero] = physicalAtkModifier;

        elementalAttributeCounter.AddModifier(this.elementAtkModifier);
        physicalAttributeCounter.AddModifier(physicalAtkModifier);

        if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.LOW))
        {
            Debug.LogFormat("Hero {0} convert {1} elemental attack to physical attack", hero.Name, physicalAttackValue);
        }
    }

    private void HeroSequence_OnHeroAddedInBattle(Hero hero)
    {
        AddModifier(hero);
    }

    private void HeroSpellCaster_OnHeroCastSkillBegin(Hero hero, UltimateSkill skill)
    {
        try
        {
            // The gear is anchored at the main ball's position when the cast begins. Any failure,
            // for example with no main ball, is logged and no gear spawns.
            Vector3 spawnAnchor = SingleInstance<BattleController>.Instance.MainBall.transform.position;

            SingleInstance<BattleController>.Instance.StartCoroutine(SpawnGear(SingleInstance<BattleController>.Instance, spawnAnchor));
        }
        catch
        {
            Debug.LogErrorFormat("Failed to spawn a giant gear.");
        }
    }

    IEnumerator SpawnGear(BattleController battleController, Vector3 pos)
    {
        // The gear waits one second, then waits until the battle is back in the inStage state,
        // before it spawns.
        yield return new WaitForSeconds(1);
        yield return new WaitUntil(() => {
            return battleController.CurrentBattleState == BattleController.State.inStage;
        });

        // For example, an anchor at z 30 with the ship at z 20 gives z 15, which keeps the gear at
        // least 5 units in front of the ship; the height is fixed at 10.
        pos.y = 10f;

        float zMax = battleController.Ship.transform.position.z - 5;

        pos.z = Mathf.Min(pos.z, zMax);

        var gear = battleController.gameObjectPool.Spawn(gear_prefab, pos);

        var hasOwner = gear.GetComponentInChildren<IHasOwner<Character>>();
        // The gear's owner is the buff owner's Hero, which stays null if Run could not read it.
        hasOwner.SetOwner(this.buffOwnerHero);
    }
}
