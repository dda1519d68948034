/*
 * Lets the player pick a ground point during a QTE and sets up a black hole whose strength grows
 * with level. CastSkillBegan resets the point, loads the ground mark and caches the prefab.
 * SkillCoroutine polls input through CheckPlayerInput until the QTE ends, and FinishQTE clears the
 * mark and hint. SpawnBlackhole is public and separate: it instantiates the hole at a given point
 * and copies in the multipliers the Level setter precomputed, plus the level 3, 5 and 10 options.
 * With enablePlayerInput off, casting shows no mark or hint and reads no input, and the point can
 * be set through SpawnPosition.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class UltimateSkill_Blackhole : UltimateSkill
{
	[Header("Level 1-5")]
    public float baseAttackMultiplier;
    public float attackMultiplierIncreasePerLevel;
    public float baseMagicMultiplier;
    public float magicMultiplierIncreasePerLevel;

	[Header("Level 3-5")]
	public float baseZombieSwapRatio;
	public float zombieSwapRatioPerLevel;

    /// <summary>
    /// Only the Level setter fills these, so they stay zero until Level is assigned.
    /// </summary>
    protected float calculatedAttackMultiplier, calculatedMagicMultiplier, calculatedZombieSwapRatio;
	
	[Header("Level 5")]
    public float minimizeDuration;
	
	[Header("Level 6-10")]
	public float L6_BaseDamageMultiplier = 1.0f, L6_damageMultiplierPerlevel = 1.0f;
	
	[Header("Level 10")]
    public float L10_FinalExplosionDamageMultiplier = 0.1f, L10_ZombieOutsideHoleDamageMultiplier = 0.2f;

	Vector3 spawnPosition;
	bool hasValidPosition;
	GameObject blackhole_groundMark_instance;
	UISkillHintPointView ui_hint_point_instance;
    /// <summary>
    /// Loaded from blackhole_prefab_path on the first cast and reused after that.
    /// </summary>
    GameObject blackhole_prefab;
    GameObject blackholeGO;

    [Header("Blackhole")]
    public string blackhole_prefab_path = GlobalGameAssetManager.GetResourcePath("item_blackhole", PrefabsGenre.Items);
    public string blackhole_groundMark_path = GlobalGameAssetManager.GetResourcePath("Particle_Blackhole_Mark", PrefabsGenre.Particles);

    public string ui_hint_point = GlobalGameAssetManager.GetResourcePath("ui_skill_hint_bell", PrefabsGenre.UI);

    [HideInInspector]
    public bool enablePlayerInput = true;

    public Vector3 SpawnPosition
    {
        get
        {
            return spawnPosition;
        }
        set
        {
            spawnPosition = value;
        }
    }

    public GameObject BlackHoleInstance
    {
        get
        {
            return blackholeGO;
        }
    }

    public override bool InCooldown
    {
        get
        {
            // Any live black hole, tracked by a static flag on BlackholeLogic, keeps the skill in
            // cooldown whatever time has passed.
            if (BlackholeLogic.blackholeExists)
            {
                return true;
            }
            else
            {
                return Time.time - lastUseSpellTime < Cooldown;
            }
        }
    }

	protected float calculatedL6DamageMultiplier
	{
		get
		{
			if(Level >= 6)
			{
				// With the defaults, level 6 gives 2.0 and level 8 gives 1 + 1 + 2 = 4.0; below
				// level 6 it is 1, which leaves damage unchanged.
				return 1.0f + L6_BaseDamageMultiplier + L6_damageMultiplierPerlevel * (Level - 6);
			}
			else
			{
				return 1.0f;
			}
		}
	}

    public override int Level
    {
        get
        {
            return base.Level;
        }
        set
        {
            base.Level = value;
            // Level 1 yields the base values, and each level above 1 adds one increment.
            calculatedAttackMultiplier = baseAttackMultiplier + attackMultiplierIncreasePerLevel * (value - 1);
            calculatedMagicMultiplier = baseMagicMultiplier + magicMultiplierIncreasePerLevel * (value - 1);

            if(value >= 3)
            {
                // The swap ratio grows only from level 3 to level 5: level 4 adds one increment,
                // and level 8 is clamped to 5 and adds two.
                calculatedZombieSwapRatio = baseZombieSwapRatio + zombieSwapRatioPerLevel * (Mathf.Clamp(value, 0, 5) - 3);
            }
            else
            {
                calculatedZombieSwapRatio = 0;
            }
        }
    }

    public override void CastSkillBegan(GameObject target, Vector3 position)
    {
        if (isActive)
        {
            return;
        }

        base.CastSkillBegan(target, position);

        SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0f);

        hasValidPosition = false;
        // The default point is 10 units along -z from the stage, and hasValidPosition is false, so
        // a release does nothing until the ground is hit.
        spawnPosition = SingleInstance<BattleController>.Instance.CurrentStage.transform.position + Vector3.back * 10.0f;
        spawnPosition.y = 0.1f;

        if (enablePlayerInput)
        {
            if (blackhole_groundMark_instance == null)
            {
                blackhole_groundMark_instance = GlobalGameAssetManager.LoadAndInstantiate(blackhole_groundMark_path, spawnPosition, null);
            }
        }

        if (blackhole_prefab == null)
        {
            blackhole_prefab = Resources.Load<GameObject>(blackhole_prefab_path);
        }
    }

    protected override IEnumerator SkillCoroutine()
    {
        yield return null;

        inQte = true;

        if (enablePlayerInput)
        {
            spellHintCoroutine = SingleInstance<BattleController>.Instance.StartCoroutine(SkillHintCoroutine());
        }

        yield return null;

        // Waits frame by frame until inQte is false; with input disabled it only waits.
        yield return new WaitUntil(() =>
        {
            if (!inQte)
            {
                return true; //Exit QTE if there is no longer in QTE
            }

            if (enablePlayerInput)
            {
                CheckPlayerInput(SingleInstance<InputController>.Instance.CurPressingPosition, SingleInstance<InputController>.Instance.CurrentTouchID, SingleInstance<InputController>.Instance.CurTouchPhase);
            }

            return false;
        });
    }

    protected override IEnumerator SkillHintCoroutine()
    {
        if (!string.IsNullOrEmpty(ui_hint_point))
        {
            ui_hint_point_instance = GlobalGameAssetManager.LoadAndInstantiate(ui_hint_point).GetComponent<UISkillHintPointView>();

            if (ui_hint_point_instance != null)
            {
                ui_hint_point_instance.MySkill = this;

                if (!SingleInstance<BattleController>.Instance.isDisableSkillHint)
                {
                    if (ui_hint_point_instance.HasPlayerPassedSkillTutorial)
                    {
                        // WaitForSeconds runs on scaled time, so multiplying by the current scale
                        // keeps the delay near 2.5 real seconds while the scale stays unchanged.
                        yield return new WaitForSeconds(2.5f * Time.timeScale);
                    }

                    ui_hint_point_instance.ShowUIHint();
                }
            }
        }

        yield return null;
    }

    public void CheckPlayerInput(Vector2 position, int touchID, TouchPhase phase)
    {
        if (!inQte)
        {
            return; //exit if not in qte
        }

        if (touchID == 0 && (phase == TouchPhase.Moved || phase == TouchPhase.Began))
        {
            RaycastHit hit;
            Ray ray = Camera.main.ScreenPointToRay(position);

            if (Physics.Raycast(ray, out hit, 100, GlobalSettings.groundLayer))
            {
                hasValidPosition = true;
                spawnPosition = hit.point;
                spawnPosition.y = 0.1f;

                // Clamped into the current stage's MainZone through Rect2D.ClampVector3.
                Rect2D.ClampVector3(ref spawnPosition, SingleInstance<BattleController>.Instance.CurrentStage.MainZone, 0.5f);

                if (blackhole_groundMark_instance != null)
                {
                    blackhole_groundMark_instance.transform.position = spawnPosition;
                }
            }
        }
        else if (touchID == 0 && phase == TouchPhase.Ended && hasValidPosition)
        {
            FinishQTE();
        }
    }

    protected override void FinishQTE()
    {
        if (!inQte)
        {
            return;
        }

        base.FinishQTE();

        if (blackhole_groundMark_instance != null)
        {
            Destroy(blackhole_groundMark_instance);
        }

        if (ui_hint_point_instance != null)
        {
            ui_hint_point_instance.Close();
        }
    }

    public void SpawnBlackhole(Vector3 pos)
    {
        if (blackhole_prefab != null)
        {
            // Instantiated fresh rather than pooled; blackholeGO keeps the latest one for
            // BlackHoleInstance.
            blackholeGO = Instantiate(blackhole_prefab, pos, blackhole_prefab.transform.rotation);

            ExecuteEvents.Execute<IHasOwner<Character>>(blackholeGO, null, (x, y) => x.SetOwner(owner));
            ExecuteEvents.Execute<IActive>(blackholeGO, null, (x, y) => x.SetActive(true));

            var blackhole = blackholeGO.GetComponent<BlackholeLogic>();
            // Duration, multipliers, swap ratio and minimize settings are all assigned before
            // setTimer and beginEffect are called.
            blackhole.duration = Duration;
            // With the defaults at level 7, the attack multiplier is (base + 6 × increment) × (1 +
            // 1 + 1) = 3 × (base + 6 × increment).
            blackhole.damageMultiplierForPlayerAttack = calculatedAttackMultiplier * calculatedL6DamageMultiplier;
            blackhole.damageMultiplierForPlayerMagic = calculatedMagicMultiplier * calculatedL6DamageMultiplier;

            if(Level >= 3)
            {
                blackhole.swapZombieRatio = calculatedZombieSwapRatio;
            }

            if (Level >= 5)
            {
                blackhole.minimizeZombiesOnComplete = true;
                blackhole.minimizeDuration = minimizeDuration;
            }

            blackhole.setTimer();
            blackhole.beginEffect();

            // The level 10 options are set after beginEffect has already run.
            if(Level >= 10)
            {
                blackhole.dealFinalExplosionDamage = true;
                blackhole.L10_FinalExplosionMultiplier = L10_FinalExplosionDamageMultiplier;

                blackhole.dealDamageToZombiesOutside = true;
                blackhole.L10_ZombieOutsideBlackholeMultiplier = L10_ZombieOutsideHoleDamageMultiplier;
            }
        }
    }
}
