/*
 * Drops an explosive crate from above each time the combo count reaches a multiple of a
 * level-dependent threshold. The crate lands next to a random living zombie, or at a random spot
 * in the stage's main zone when none are alive. The base class's modifier value is overridden: it
 * is 1 below level 3, then 1 plus the grown magic buff. From crateDamage_level the crate's damage
 * adds the owner's element attack. From curse_level, the first damage the crate takes gives its
 * explosion a cursed-fire effect.
 */
using UnityEngine;

public class PassiveSkill_ComboExplosiveCrate : PassiveSkill_BoostAttribute
{
    [Header("Combo Explosive Crate")]
    public int baseRequiredComboNum = 40;
    public int requiredComboNumReducePerLevel = -3;
    public int minRequiredComboNum = 12;
    public GameObject item_bomb_prefab;

    [Header("Lvl 3+ Magic Boost")]
    public SkillGrowableValue_Float magicBuff;
    protected override float ModifierValue
    {
        get
        {
            if (level < 3) return 1f;
            return 1f + magicBuff.finalValue(level);
        }
    }

    [Header("Crate Damage")]
    public int crateDamage_level = 6;
    public int crateDamage_base = 400;
    public SkillGrowableValue_Int crateDamage_elemMul;

    [Header("Cursed Crate")]
    public int curse_level = 10;
    public BattleEffect.BasicParam curse_param;

    protected override void OnEnable()
    {
        base.OnEnable();
        ComboManager.OnComboAdded += ComboManager_OnComboAdded;
    }
        
    protected override void OnDisable()
    {
        base.OnDisable();
        ComboManager.OnComboAdded -= ComboManager_OnComboAdded;
    }

    int RequiredComboNum(int combo)
    {
        // With the defaults, level 1 needs 40 combos and each level removes 3, so level 5 needs 28
        // and level 10 needs 13. The floor of 12 takes over from level 11, if MaxLevel allows it.
        int requiredCombo = baseRequiredComboNum + requiredComboNumReducePerLevel * (Mathf.Min(MaxLevel, level) - 1);
        requiredCombo = Mathf.Max(minRequiredComboNum, requiredCombo);
        return requiredCombo;
    }

    private void ComboManager_OnComboAdded(int curCombo)
    {
        if (curCombo % RequiredComboNum(curCombo) == 0 && item_bomb_prefab != null)
        {
            SpawnExplosiveCrate();
        }
    }

    void SpawnExplosiveCrate()
    {
        Vector3 position = Vector3.zero;
        LevelLogic current = BattleController.Instance.CurrentStage;

        if (current.alivedZombies.Count > 0)
        {
            // Random.onUnitSphere shifts the spot by one unit in a random direction; the crate is
            // then spawned 20 units above that spot.
            position = current.alivedZombies[Random.Range(0, current.alivedZombies.Count)].transform.position + Random.onUnitSphere;
        }
        else position = Rect2D.GetRandomLocation(current.MainZone, 4);

        GameObject spawned = BattleController.Instance.gameObjectPool.Spawn(item_bomb_prefab,
            position + Vector3.up * 20,
            item_bomb_prefab.transform.rotation,
            BattleController.Instance.CurrentStage.transform);

        ExplosivePropLogic crate = spawned.GetComponent<ExplosivePropLogic>();

        if (level >= crateDamage_level)
        {
            int damage = crateDamage_base + Mathf.RoundToInt(owner.GetAttribute(CharacterAttributeName.ElementAttack).CurrentValue * crateDamage_elemMul.finalValue(level));
            crate.SetDamage(damage);
        }

        if (level >= curse_level)
        {
            crate.GetComponent<DamagableLogic>().delegateOnDamaged += OnPropDamaged;
        }
    }

    void OnPropDamaged(DamagableLogic prop, CalculatedDamageData damageData)
    {
        try
        {
            // Unsubscribing first means the curse is set on the first hit only; any exception in
            // this block is swallowed.
            prop.delegateOnDamaged -= OnPropDamaged;
            ExplosivePropLogic explosive = prop.GetComponent<ExplosivePropLogic>();
            explosive.additionalEffect = BattleEffectName.cursedFire;
            explosive.effectParam = curse_param;
        }
        catch { }
    }
}
