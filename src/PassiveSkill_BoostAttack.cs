/*
 * Raises the attack attribute of every hero by an amount that grows with level, and gives the
 * current hero an extra bonus from level 5. From fireSword_level, it fires a fan of burning swords
 * each time both flippers are pressed. The base class handles setting up and removing the buff;
 * this class overrides the amount and the per-hero add, and extends the cleanup to the equipped
 * hero's separate modifier.
 */
using UnityEngine;

public class PassiveSkill_BoostAttack : PassiveSkill_BoostAttribute
{
    /// <summary>
    /// Level 3 gives 5 + 2 × 5 = 15, plus the growth value.
    /// </summary>
    protected override float ModifierValue { get { return baseModValue + (level - 1) * this.modValueIncrement + attackBoost_v2.finalValue(level); } }

    [Header("Boost Attack")]
    public float baseModValue = 5f;
    public float modValueIncrement = 5f;
    public SkillGrowableValue_Float attackBoost_v2;

    [Header("Lvl5+ More effect for equipped hero")]
    public bool moreEffectOnEquippedHero;
    public SkillGrowableValue_Float extraEffectOnEquippedHero;
    /// <summary>
    /// Holds the equipped hero's modifier, filled by OwnCopy and removed from every hero on
    /// disable.
    /// </summary>
    AttributeModifier equippedHeroModifier;

    public GameObject fireSword_prefab;
    [Header("Burning Sword")]
    public int fireSword_level = 10;
    public int fireSword_amount_base = 4;
    public int fireSword_comboToSword = 10;
    public int fireSword_amount_max = 12;
    public int fireSword_totalAngle = 90;
    public int fireSword_speed = 25;

    public override int Level {
        get => base.Level;
        set {
            base.Level = value;
            // Only switches the flag on; lowering the level leaves it set.
            if (level >= 5) {
            moreEffectOnEquippedHero = true;
            }
        }
    }

    protected override void OnEnable() {
        base.OnEnable();
        FlipperPhysicalLogic.OnBothFlippersPressed += FlipperPhysicalLogic_OnBothFlippersPressed;
    }

    protected override void OnDisable() {
        base.OnDisable();
        FlipperPhysicalLogic.OnBothFlippersPressed -= FlipperPhysicalLogic_OnBothFlippersPressed;
        foreach (Hero hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
            hero.GetAttribute((int)attributeModifierData.attributeName).RemoveModifier(equippedHeroModifier);
    }

    protected override void AddBuffToHero(Hero hero)
    {
        // The modifier is shared by all heroes, so the equipped hero gets its own copy for the
        // bonus added below.
        attributeModifier.value = this.ModifierValue;
        AttributeModifier modifier = attributeModifier;

        if (this.moreEffectOnEquippedHero && hero == Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero) {
            modifier = AttributeModifier.OwnCopy(ref equippedHeroModifier, attributeModifier);
            // The equipped hero's value is the shared amount plus the extra growth value.
            modifier.value += this.extraEffectOnEquippedHero.finalValue(level);
        }

        CustomAttribute attack = hero.GetAttribute((int)attributeModifierData.attributeName);
        int valueBefore = attack.CurrentIntValue;
        attack.AddModifier(modifier);
        int valueAfter = attack.CurrentIntValue;

        if (fx_buff != null)
        {
            GameObject fx = Instantiate<GameObject>(this.fx_buff);
            hero.MyGameObject.GetComponent<HeroLogic>().AddBuffFx(fx);
        }

        if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.LOW))
        {
            // Logs the modifier value multiplied by 100 as a percentage.
            Debug.LogFormat("Hero {0}'s attack is increased from {1} to {2} with {3}% multiplier boost from skill {4}",
                hero.Name,
                valueBefore,
                valueAfter,
                modifier.value * 100,
                this.SkillMeta.DisplayName);
        }
    }

    void ShootBurningSword()
    {
        Vector3 ageFrom2D = SingleInstance<BattleController>.Instance.Ship.transform.position;
        ageFrom2D.y = 0.5f;

        // A higher combo gives more swords, up to the maximum: a combo of 25 gives 4 + 2 = 6
        // swords.
        int amount = fireSword_amount_base + Mathf.FloorToInt(SingleInstance<BattleController>.Instance.comboManager.CurrentCombo / fireSword_comboToSword);
        amount = Mathf.Min(amount, fireSword_amount_max);
        // With the defaults, 6 swords are spaced 90 / 5 = 18 degrees apart.
        int ageBetweenSwords = fireSword_totalAngle / (amount - 1);
        for (int i = 0; i < amount; i++)
        {
            // Centres the fan on straight back: for 6 swords at 18 degrees, the angles are -45,
            // -27, -9, 9, 27 and 45.
            float ageToForward = (i + 0.5f - amount / 2f) * ageBetweenSwords;
            Vector3 direction = Quaternion.Euler(0, ageToForward, 0) * Vector3.back;
            // A failure on one sword is swallowed, and the loop goes on with the next.
            try
            {
                GameObject fireSword = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fireSword_prefab, ageFrom2D, Quaternion.Euler(0, ageToForward, 0));
                GenericAmmo fireSwordAmmo = fireSword.GetComponent<GenericAmmo>();
                fireSwordAmmo.SetOwner(this.owner);
                fireSwordAmmo.SetActive(true);
                // Each sword travels 40 units along its direction from the ship.
                fireSwordAmmo.MoveTo(
                    ageFrom2D + direction * 40,
                    fireSword_speed,
                    10);
            }
            catch
            {

            }
        }
    }

    private void FlipperPhysicalLogic_OnBothFlippersPressed()
    {
        if (level >= fireSword_level)
        {
            ShootBurningSword();
        }
    }

}
