/*
 * Exorcises a target: lowers its defense and movement speed through attribute modifiers, hangs one
 * pooled amulet per stack on the body's seal pivots and, when a sender exists, damages the target
 * by the sender's attack each time an amulet is added. Start reads the attributes and applies the
 * first stack. AddStack and RemoveStack rescale the defense modifier and add or remove amulets,
 * and reaching zero stacks or running out of time calls Die, which undoes the modifiers, amulets,
 * animation and damage link. LinkToOtherExorcisedObject subscribes to a static damage event so
 * that hits on other exorcised targets echo onto this one.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BattleEffectExorcised : BattleEffect
{
	#region Variables
	/// <summary>
	/// Speed is multiplied by 0.6, and defense gets -3 per unit of |initDegree| per stack.
	/// </summary>
	private float speedModVal = 0.6f;
	private int defModVal = -3;
    private float defaultDuration = 10f;

	private CustomAttribute attr_def;
	private CustomAttribute attr_moveSpeed;

	private AttributeModifier attrMod_def;
	private AttributeModifier attrMod_moveSpeed;

    /// <summary>
    /// Shared across instances; the constructor loads it once and ClearReference releases it.
    /// </summary>
    private static GameObject item_amulet_prefab;
    /// <summary>
    /// Amulets in stack order; the last entry belongs to the highest stack and is the one
    /// RemoveAmulet returns to the pool.
    /// </summary>
    private System.Collections.Generic.List<GameObject> item_amulets_list;
    private CalculatedDamageData damageData;

    #endregion

    #region Damage When Movement
    public const string kw_damageOnMovement = "effect_exorcised_damageOnMovement";

    private bool dom_enabled;
    private Vector3 dom_startPosition;
    /// <summary>
    /// Compared with the squared distance, so a move of more than 1 unit from the last anchor
    /// triggers damage.
    /// </summary>
    private float dom_squredDistanceThreshold = 1f;
    private int dom_damagePerStack;
    private CalculatedDamageData dom_damageData;
    #endregion

    #region Linked Damage
    private float linkDamageMultiplier;
    private CalculatedDamageData linkedDamageData;
    #endregion

    public BattleEffectExorcised(Character _sender)
	{
		attribute.name = BattleEffectName.exorcised;
		attribute.element = ElementType.None;
		sender = _sender;

		genes = BattleEffectGenre.debuff;
		isStackable = true;
		// Four stacks cap both the defense penalty and the amulet count, and they also size the
		// amulet list.
		maxStackLevel = 4;

		attrMod_def = new AttributeModifier(defModVal, AttributeModifierAlgorithmType.Addition);
		attrMod_moveSpeed = new AttributeModifier(speedModVal, AttributeModifierAlgorithmType.LinearMultiplication);

        item_amulets_list = new System.Collections.Generic.List<GameObject>(maxStackLevel);
        if(item_amulet_prefab == null)
        {
            item_amulet_prefab = Resources.Load<GameObject>(GlobalGameAssetManager.GetResourcePath("item_heroHunter_seal", PrefabsGenre.Items));
        }

        // Update overwrites the 20 with dom_damagePerStack * stackLevel before every movement hit.
        dom_damageData = new CalculatedDamageData(20, Relation.none, false);
    }

    public override void ClearReference ()
	{
        item_amulet_prefab = null;
    }

	public override void Start(GameObject _target)
	{
		base.Start(_target);

		// Props cannot be exorcised, so the effect ends at once.
		if (_target.CompareTag(GlobalSettings.tag_prop))
		{
			this.Die();
			return;
		}

		// This path returns only when gameplay logging is enabled; otherwise a non-positive
		// duration is replaced by the 10-second default below.
		if (Duration <= 0f && DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.LOW))
		{
			Debug.LogError("fTime <= 0");
			return;
		}

        if (param.duration <= 0.0f)
        {
            param.duration = defaultDuration;
        }

        // the effect should be negative ( def down, speed down ) so it can not take positive value
        if (param.initDegree >= 0f)
        {
            param.initDegree = -1f;
        }

        // The effect starts at one stack with a full timer; the amulet and damage for that stack
        // come from SpawnAmulet at the end of Start.
        this.timer = this.Duration;
        this.stackLevel = 1; // 1 stack by default 

        if (ExecuteEvents.CanHandleEvent<IAttributeContainerReference<Character>>(target))
        {
            Character character = target.GetComponent<IAttributeContainerReference<Character>>().GetClassInstance();
            // Get Attributes
            attr_def = character.GetAttribute(CharacterAttributeName.Defense);
            attr_moveSpeed = character.GetAttribute(CharacterAttributeName.MovementSpeed);
        }

        // Play Anim
        if (ExecuteEvents.CanHandleEvent<ZombieAnimLogic>(target))
        {
            ExecuteEvents.Execute(target, null, (ZombieAnimLogic x, BaseEventData y) => x.OnAnimExorcise());
        }

        // Apply Attribute Modifier
        if (attr_def != null)
        {
            // initDegree -1 gives -3 defense and -2 gives -6; Abs is needed because the degree was
            // forced negative above.
            attrMod_def.SetValue(defModVal * Mathf.Abs(param.initDegree));
            attr_def.AddModifier(attrMod_def);
		}
        if (attr_moveSpeed != null)
        {
            attr_moveSpeed.AddModifier(attrMod_moveSpeed);
		}

        // Receive Damage
        if (sender != null) {
            // Damage is the sender's current attack truncated to int; with no sender it is 1, but
            // SpawnAmulet applies damage only when a sender exists.
            damageData.damage = (int)(sender.GetAttribute(CharacterAttributeName.Attack).CurrentValue * 1f);
        }
        else {
            damageData.damage = 1;
        }
        damageData.elementDamage = damageData.damage;

        // Damage When Movement
        if(Singleton<KeywordPool>.Instance.IsKeywordTrue(kw_damageOnMovement)){
            // While the keyword is set, the effect cannot be purged.
            canBePurged = false;
        }
        else {
            canBePurged = true;
        }

        SpawnAmulet();
    }

    private void SpawnAmulet()
    {
        if (item_amulet_prefab != null && target != null)
        {
            GenericCharacterBody characterBody = target.GetComponent<GenericCharacterBody>();

            if (characterBody != null)
            {
                // Stack n uses pivot n - 1, so stack 1 goes on the first pivot; a stack beyond the
                // pivot array gets no amulet but still takes the damage below.
                Transform pivot = GetValidInstallPivot(stackLevel - 1, characterBody.sealPivots);

                if (pivot != null)
                {
                    // Parenting to the pivot and zeroing the local transform makes the amulet
                    // follow that point on the body.
                    GameObject item = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(item_amulet_prefab, pivot.transform.position, pivot.transform.rotation, pivot);
                    item.transform.localScale = Vector3.one;
                    item.transform.localPosition = Vector3.zero;
                    item.transform.localRotation = Quaternion.identity;

                    item_amulets_list.Add(item);
                }
            }

            if (sender != null)
            {
                // Runs on every amulet attempt, so each stack gained deals the sender's attack
                // again.
                ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) => x.OnApplyDamage(damageData, true));
            }
        }
    }

    private void RemoveAmulet()
    {
        if (item_amulets_list.Count > 0)
        {
            SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(item_amulets_list[item_amulets_list.Count - 1].gameObject);
            item_amulets_list.Remove(item_amulets_list[item_amulets_list.Count - 1]);
        }
    }

	public override void Update ()
	{
		// Death Check
		if (!isActive)
		{
			return;
		}

        // Damage When Movement
        if (dom_enabled)
        {
            // After each hit the anchor moves to the current position, so damage grows with the
            // distance travelled, in steps of just over 1 unit, each dealing dom_damagePerStack *
            // stackLevel.
            if (Vector3.SqrMagnitude(target.transform.position - dom_startPosition) > dom_squredDistanceThreshold)
            {
                dom_startPosition = target.transform.position;
                dom_damageData.damage = dom_damagePerStack * stackLevel;

                ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) => x.OnApplyDamage(dom_damageData, true));
            }
        }

		// Run Counter
		if (timer > 0f)
		{
			timer -= Time.deltaTime;
		}
		else if (timer <= 0f)
		{
			timer = 0f;
			Die();
		}
	}

	public override void Die()
	{
        // Removing a handler that was never added has no effect, so Die can do this whether or not
        // LinkToOtherExorcisedObject was called.
        DamagableZombieLogic.OnZombieDamaged -= DamagableZombieLogic_OnZombieDamaged;

        // Remove Attribute Modifiers
        if (attr_def != null)
		{
			attr_def.RemoveModifier(attrMod_def);
		}
        if (attr_moveSpeed != null)
		{
			attr_moveSpeed.RemoveModifier(attrMod_moveSpeed);
		}

        // Clear Amulets
        for (int i = 0; i < item_amulets_list.Count; i++)
        {
            SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(item_amulets_list[i].gameObject);
        }
        item_amulets_list.Clear();

        // Remove Anim
        if (ExecuteEvents.CanHandleEvent<ZombieAnimLogic>(target))
        {
            ExecuteEvents.Execute(target, null, (ZombieAnimLogic x, BaseEventData y) => x.OnAnimUnExorcise());
        }

        // Base Die
        base.Die();
	}

	/// <summary>
	/// Adds up to level stacks without passing maxStackLevel. Each step rescales the defense value
	/// to round(-3 * |initDegree| * stackLevel), so stack 3 at degree -1 gives -9, and adds an
	/// amulet together with its damage. The timer is refreshed only while it is still running.
	/// </summary>
	public override void AddStack(int level = 1)
	{
		if (!isStackable || !IsActivated || target == null)
		{
			return;
		}
			
		int counter = 0;

		while (this.stackLevel < this.maxStackLevel && counter < level)
		{
			counter++;
			this.stackLevel++;

			// Update Attribute Modifiers
			attrMod_def.value = Mathf.RoundToInt(defModVal * Mathf.Abs(param.initDegree) * stackLevel);
            if (attr_def != null)
			{
				attr_def.AddModifier(attrMod_def);
			}

            SpawnAmulet();
		}

		if (timer > 0)
		{
			this.timer = this.Duration;
		}
	}

	/// <summary>
	/// Mirrors AddStack downward: each removed stack rescales the defense value, returns the newest
	/// amulet and calls Die on reaching zero. For example, two stacks at degree -1 minus one stack
	/// leaves a value of -3.
	/// </summary>
	public override void RemoveStack(int level = 1)
	{
		if (!IsActivated)
		{
			return;
		}

		base.RemoveStack(level);

		if (!isStackable)
		{
			return;
		}

		int counter = 0;
        
		while (this.stackLevel > 0 && counter < level)
		{
		    counter++;
    		this.stackLevel--;

			// Update Attribute Modifiers
			attrMod_def.value = Mathf.RoundToInt(defModVal * Mathf.Abs(param.initDegree) * stackLevel);
			if (attr_def != null)
			{
				attr_def.AddModifier(attrMod_def);
			}

            RemoveAmulet();

            if (this.stackLevel <= 0)
			{
				this.Die();
			}
		}
	}

	/// <summary>
	/// Returns null when the index lies past the end of the pivot array.
	/// </summary>
	private Transform GetValidInstallPivot(int index, Transform[] pivots)
	{
		if (index >= pivots.Length)
			return null;

		return pivots [index];
	}

    /// <summary>
    /// Subscribes this instance to the static damage event; Die removes the subscription.
    /// </summary>
    public void LinkToOtherExorcisedObject(float _linkDamageMultiplier)
    {
        linkDamageMultiplier = _linkDamageMultiplier;
        DamagableZombieLogic.OnZombieDamaged += DamagableZombieLogic_OnZombieDamaged;
    }

    void DamagableZombieLogic_OnZombieDamaged(DamagableZombieLogic zombie, CalculatedDamageData damageData)
    {
        // Echoes only damage that has a source and hits a different zombie that is also exorcised.
        if (damageData.source != null && zombie.gameObject != null && zombie.gameObject != target)
        {
            IEffectable _effectableObject = zombie.GetComponent<IEffectable>();

            if (_effectableObject != null)
            {
                if (_effectableObject.ContainsEffect(BattleEffectName.exorcised))
                {
                    
                    // The echo is the damage times the multiplier, truncated, with a floor of 1:
                    // 15 at 0.3 gives 4, and 2 at 0.3 gives 1. It is marked silent.
                    linkedDamageData.damage = Mathf.Max(1, (int)(damageData.damage * linkDamageMultiplier));
                    linkedDamageData.silent = true;

                    ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) => x.OnApplyDamage(linkedDamageData, false));
                }
            }
        }
    }
}
