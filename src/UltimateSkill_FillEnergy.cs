/*
 * Runs an ultimate that spawns energy pickups around a point 15 units behind the stage and ends
 * after Duration. Its gains grow with level: a lower cooldown up to level 5, and a max-energy
 * modifier from level 3. From level 6, each cast cuts the cooldown further, up to four times. From
 * level 10, each cast raises a magic modifier given to every hero, up to 2.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UltimateSkill_FillEnergy : UltimateSkill
{
    [Header("Lvl 1-10 Fill Energy")]
    public GameObject collective_energy_prefab;

    public int energyItem_baseAmount = 8;

    public int energyItem_amountIncrement = 1;

    public int energyItem_value = 10;

    public int cooldownReductionPerLevel = -3;

    public int cooldownIncrementForEachUse = 10;

    [Header("Lvl 3-10 Add max energy")]
    public bool addMaxEnergy;

    public int maxEnergy_Base = 10;

    public int maxEnergy_Increment = 10;

    private AttributeModifier maxEnergymod;

    private AttributeModifier magicModifier;

    private const float magicBoost = 0.1f;

    private const float maxMagicBoost = 2f;

    private const int maxReduceCDTime = 4;

    private int currentReduceCDTime;

    public override int Level
    {
        get
        {
            return base.Level;
        }
        set
        {
            base.Level = value;
            // Recomputed from scratch on every Level set, which also drops any cuts made by casts.
            // E.g. -3 per level gives 0 at level 1, -9 at level 4 and -12 from level 5 on.
            cooldownMod = (Mathf.Min(5, level) - 1) * cooldownReductionPerLevel;
            if (level >= 3)
            {
                addMaxEnergy = true;
                // A new modifier is built on each Level set, sized by maxEnergyAmount at that
                // level.
                maxEnergymod = new AttributeModifier(maxEnergyAmount, AttributeModifierAlgorithmType.Addition);
            }
        }
    }

    /// <summary>
    /// E.g. 8 + (10 - 1) * 1 = 17 pickups at level 10.
    /// </summary>
    private int energyItemAmount => energyItem_baseAmount + (level - 1) * energyItem_amountIncrement;

    private int maxEnergyAmount
    {
        get
        {
            if (level < 3)
            {
                return 0;
            }
            // With the defaults, level 3 gives 10, level 4 gives 20, and level 5 and above give
            // 30.
            return (Mathf.Min(5, level) - 3) * maxEnergy_Increment + maxEnergy_Base;
        }
    }

    private bool activeReduceCD => level >= 6;

    private bool activeMagicBoost => level >= 10;

    private int reduceCD
    {
        get
        {
            switch (level)
            {
                case 6:
                    return 4;
                case 7:
                    return 5;
                case 8:
                    return 6;
                case 9:
                    return 7;
                case 10:
                    return 8;
                default:
                    return 0;
            }
        }
    }

    private void Awake()
    {
        // Sets the last use 40% of coolDown in the past. E.g. coolDown 50 puts it 20 seconds back.
        lastUseSpellTime = Time.time - coolDown * 0.4f;
        magicModifier = new AttributeModifier(1.1f, AttributeModifierAlgorithmType.LinearMultiplication);
    }

    public override void CastSkillBegan(GameObject target, Vector3 position)
    {
        base.CastSkillBegan(target, position);
        // From level 6, each cast takes reduceCD off cooldownMod, for at most 4 casts in all. E.g.
        // at level 10, four casts add -32 to the -12 from the Level setter.
        if (activeReduceCD && currentReduceCDTime < 4)
        {
            cooldownMod -= reduceCD;
            currentReduceCDTime++;
        }
        if (addMaxEnergy)
        {
            Singleton<GlobalGameController>.Instance.CurrentPlayer.AddMaxEnergyModifier(maxEnergymod);
        }
        if (activeMagicBoost)
        {
            // Adds 0.1 per cast, starting from 1.1, so the first cast gives 1.2 and the cap of 2
            // is reached on the ninth cast.
            magicModifier.SetValue(Mathf.Min(2f, magicModifier.value + 0.1f));
            List<Hero> heros = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros;
            foreach (Hero hero in heros)
            {
                hero.Attribute_HighLevelMagic.AddModifier(magicModifier);
            }
        }
    }

    protected override IEnumerator SkillCoroutine()
    {
        // Center of the spawn area, 15 units from the stage's position along -Z.
        Vector3 center = SingleInstance<BattleController>.Instance.CurrentStage.transform.position - Vector3.forward * 15f;
        for (int i = 0; i < energyItemAmount; i++)
        {
            Vector3 position = CustomMethods.RandomHorizontalPointInsideUnit(center);
            GameObject energyPickup = Object.Instantiate(collective_energy_prefab, position, collective_energy_prefab.transform.rotation);
            CollectiveItem collectiveItem = energyPickup.GetComponent<CollectiveItem>();
            // Each pickup gets a fixed value of energyItem_value before OnDrop is called.
            collectiveItem.fixAmount = true;
            collectiveItem.amount = energyItem_value;
            collectiveItem.OnDrop();
        }
        yield return new WaitForSeconds(Duration);
        CastSkillOver();
    }
}
