/*
 * Turns a ball into a fire ball: while enabled it pushes an orange tint onto the ball through
 * IChangeColorMod, and it removes that tint by name when disabled. It also keeps a burn effect
 * parameter of degree 1 whose duration follows the level.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BallModifier_Burn : BallModifier
{
	[Header("Ignite")]
	public Color fireBallTintColor = new Color(1, 0.39215687f, 0);
	public float burnEffect_baseDuration = 5;
	public float burnEffect_durationIncrement = 1.5f;
	public float burnEffect_baseDamageMod;
	public float burnEffect_damageModIncrement = 0.05f;
	public SkillGrowableValue_Float burnEffect_damageModIncrement_tier2;
	protected float BurnEffectDamageMod => burnEffect_baseDamageMod + (level - 1) * burnEffect_damageModIncrement + burnEffect_damageModIncrement_tier2.finalValue(level);
	public SkillGrowableValue_Float burnEffect_damageIntervalMod;
	public bool doOverrideBurnEffectFx;
	public GameObject override_fx_burn_prefab;
	protected float BurnEffectDuration => burnEffect_baseDuration + (level - 1) * burnEffect_durationIncrement;
	protected BattleEffect.BasicParam burnEffect_param;
	protected EffectableObjectColorMod colorMod;
	/// <summary>
	/// Recomputes the burn duration whenever the level changes.
	/// </summary>
	public override int Level
	{
		get { return base.Level; }
		set
		{
			base.Level = value;
			burnEffect_param.duration = BurnEffectDuration;
		}
	}
	protected override void Awake()
	{
		base.Awake();

		// The name ballModIgnite is the key OnDisable uses to remove this tint.
		colorMod = new EffectableObjectColorMod("ballModIgnite", true, Color.white, true, fireBallTintColor);
		Singleton<BattleEffectPool>.Instance.AddPooledList(BattleEffectName.burn, 30);
		// The duration is set here and again by the Level setter, so a level change after Awake
		// updates it; level 3 gives 5 + 2 * 1.5 = 8 seconds.
		burnEffect_param.duration = BurnEffectDuration;
		burnEffect_param.initDegree = 1;
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		ExecuteEvents.Execute<IChangeColorMod>(
								pinballGameLogic.gameObject,
								null,
								(x, y) => x.PushColorChange(colorMod));
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		// Only OnDisable checks pinballGameLogic for null before sending; OnEnable uses it
		// directly.
		if (pinballGameLogic != null)
		{
			ExecuteEvents.Execute<IChangeColorMod>(
									pinballGameLogic.gameObject,
									null,
									(x, y) => x.RemoveColorChange(colorMod.name));
		}
	}
}
