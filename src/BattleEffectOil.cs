/*
 * Coats an enemy in oil. Start scales its movement speed by param.initDegree, lowers its fire
 * resistance by 40, and pushes a dark grey tint with a grey rim unless a burn effect is already
 * present. Die removes the tint by name and takes both modifiers back off. Prop-tagged targets end
 * the effect at once, and timer is set to Duration only on the normal path.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// 包淋油（油）
/// </summary>
public class BattleEffectOil : BattleEffect
{
    /// <summary>
    /// Applied with the Addition algorithm, so -40 is added to the target's fire resistance while
    /// oiled.
    /// </summary>
    private const int fireResistanceAdder = -40;

    private AttributeModifier fireReistanceModifier;

    private Character targetCharacter;

    private AttributeModifier speedMod;

    private EffectableObjectColorMod colorMod;

    private RimProperty colorMod_rim;

    public BattleEffectOil(Character _sender)
    {
        genes = BattleEffectGenre.speedMod;
        attribute.name = BattleEffectName.oil;
        attribute.element = ElementType.Nature;
        sender = _sender;
        // 0.5 is the value given to the LinearMultiplication speed modifier; Start re-applies
        // param.initDegree on each start.
        param.initDegree = 0.5f;
        param.duration = 999f;
        speedMod = new AttributeModifier(param.initDegree, AttributeModifierAlgorithmType.LinearMultiplication);
        colorMod = new EffectableObjectColorMod("OilColorMod", true, new Color(.2f, .2f, .2f, 1f), false, Color.black);
        colorMod_rim = new RimProperty(true, Color.grey, 2f);
        colorMod.rim = colorMod_rim;

        fireReistanceModifier = new AttributeModifier(fireResistanceAdder, AttributeModifierAlgorithmType.Addition);
    }

    public override void Start(GameObject _target)
    {
        base.Start(_target);

        // A prop target ends before any modifier or tint is applied, so Die has nothing of its own
        // to undo.
        if (_target.CompareTag(GlobalSettings.tag_prop) == true)// 如果在player端執行，直接disregard
        {
            this.Die();
            return;
        }

        speedMod.SetValue(param.initDegree);

        // Only enemy-layer targets exposing a Character get the speed and fire-resistance
        // modifiers; the tint is handled separately below.
        if (CustomMethods.HasLayer(target, GlobalSettings.enemyLayer)) // 這是 Enemy，就存下來被淋油的敵人物件的 Reference
        {
            var iAttributeContainer = target.GetComponent<IAttributeContainerReference<Character>>();

            if (iAttributeContainer != null)
            {
                targetCharacter = iAttributeContainer.GetClassInstance();
            }

            if (targetCharacter != null)
            {
                targetCharacter.GetAttribute(CharacterAttributeName.MovementSpeed).AddModifier(speedMod);
                targetCharacter.GetAttribute(CharacterAttributeName.ElementResistance_Fire).AddModifier(fireReistanceModifier);
            }
        }

        // When the target already carries burn, no oil tint is pushed. The target must have an
        // IEffectable component, because the result is used without a null check.
        if (target.GetComponent<IEffectable>().ContainsEffect(BattleEffectName.burn) == false)
        {
            ExecuteEvents.Execute<IChangeColorMod>(target, null, (x, y) =>
            {
                x.PushColorChange(colorMod);
            });
        }

        timer = Duration;
    }

    public override void Die()
    {
        if (isActive == false)
            return;

        if (target != null)
        {
            // Removal is by name, so it runs even when Start skipped the tint because of burn.
            ExecuteEvents.Execute<IChangeColorMod>(target, null, (x, y) =>
            {
                x.RemoveColorChange(colorMod.name);
            });
        }

        if (targetCharacter != null)
        {
            // Removes the exact modifier instances added in Start.
            targetCharacter.GetAttribute(CharacterAttributeName.MovementSpeed).RemoveModifier(speedMod);
            targetCharacter.GetAttribute(CharacterAttributeName.ElementResistance_Fire).RemoveModifier(fireReistanceModifier);
        }

        base.Die();
    }
}
