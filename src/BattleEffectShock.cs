/*
 * Paralyses a target with a shock. Start tries to faint it for Duration, plays the paralysis
 * animation only if the faint was entered, strips its equipment and adds a shared shock material
 * as a second material on each tint renderer. When the keyword is true and a sender exists, Start
 * also deals a small clamped element damage. Update counts timer down and calls Die at zero.
 * AddStack restarts both timer and faint timer while running. Die trims renderers back to one
 * material. The prefab and material are static, loaded lazily and released by ClearReference.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// 感電
/// </summary>
public class BattleEffectShock : BattleEffect
{
    private static GameObject fx_shock_prefab;
    public Vector3 particle_shock_pos_offset = new Vector3(0f, 1f, 0f);
    private static string fx_shock_path = GlobalGameAssetManager.GetResourcePath("Particle_Electrical_Shock", PrefabsGenre.Particles);
    private GameObject particle_shock_instance;

    public BattleEffectShock(Character _sender)
    {
        genes = BattleEffectGenre.faint;
        attribute.name = BattleEffectName.shock;
        attribute.element = ElementType.Electricity;
        sender = _sender;
        isStackable = true;
        dieOnTargetDeath = true;

        if(fx_shock_prefab == null)
        {
            fx_shock_prefab = Resources.Load<GameObject>(fx_shock_path);
        }

        // The material is shared by all instances and reloaded by the next constructor after
        // ClearReference nulls it.
        if (fx_shock_mat == null)
        {
            fx_shock_mat = Resources.Load<Material>("Materials/effect_shock_mat");
        }
    }

    public override void ClearReference()
    {
        fx_shock_prefab = null;
        fx_shock_mat = null;
    }

    private static Material fx_shock_mat;
    private EffectableObject effectableObject;
    private Vector2 shock_effect_mat_offset;

    public override void Start(GameObject _target)
    {
        base.Start(_target);
        // The countdown starts from the full duration; Update ends the effect once it reaches
        // zero.
        timer = Duration;

        if(target != null)
        {
            // enterFaint stays false when the target has no IFaintable, so the paralysis animation
            // is skipped.
            IFaintable faintable = target.GetComponent<IFaintable>();
            bool enterFaint = false;
            if(faintable != null)
            {
                ExecuteEvents.Execute<IFaintable>(target, null, (x, y) =>
                {
                    // EnterFaint's return decides the animation; a target that refuses the faint
                    // still loses its equipment and gets the shock material.
                    enterFaint = x.EnterFaint(Duration);
                });
            }

            if(enterFaint)
            {
                ExecuteEvents.Execute<CharacterAnim>(target, null, (x, y) =>
                {
                    x.OnAnimFaint(FaintAnimWay.paralysis);
                });
            }

            ExecuteEvents.Execute<IEquipmentOwner>(target, null, (x, y) =>
            {
                x.UnequipAll();
            });

            effectableObject = target.GetComponent<EffectableObject>();

            if (effectableObject != null)
            {
                for (int i = 0; i < effectableObject.tintRenderers.Length; i++)
                {
                    Renderer renderer = effectableObject.tintRenderers[i];
                    // The array is rebuilt with exactly two entries: the first shared material
                    // plus the shock material, so any further materials are dropped.
                    renderer.sharedMaterials = new Material[2] { renderer.sharedMaterials[0], fx_shock_mat };
                }
            }
        }
        else
        {
            Die();
        }

        // A non-positive duration ends the effect at once; Die clears the target, so the
        // append-damage step below is skipped.
        if(Duration <= 0f)
        {
            Die();
        }

        if(target != null && Singleton<KeywordPool>.Instance.IsKeywordTrue(kw_appendDamage) && sender != null)
        {
            // Example: 100 HP × 0.05 = 5; a sender attack of 6 adds round(3) = 3, giving 8, which
            // stays 8 after clamping to 1–10. With 1000 HP the base is 50 and the result clamps to
            // 10.
            int damage = Mathf.RoundToInt(target.GetComponent<IHealth>().CurrentHP * damageMultiplier);
            if(sender != null)
            {
                damage += Mathf.RoundToInt(sender.GetAttribute(CharacterAttributeName.Attack).CurrentValue * 0.5f);
            }
            damage = Mathf.Clamp(damage, 1, 10);
            // damageData is reused across starts of this instance, so both fields are overwritten
            // each time.
            damageData.damage = damage;
            damageData.elementDamage = damageData.damage;
            ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) =>
            {
                x.OnApplyDamage(damageData, true);
            });
        }
    }

    public const string kw_appendDamage = "effect_shock_appendDamage";
    private float damageMultiplier = 0.05f;
    private CalculatedDamageData damageData = CalculatedDamageData.One;


    public override void Update()
    {
        if (!isActive)
            return;

        // A timer at or below zero pins to zero and ends the effect on that frame.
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
        if (!isActive)
            return;

        if (target != null)
        {
            if (particle_shock_instance != null)
            {
                SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(particle_shock_instance);
                particle_shock_instance = null;
            }

            if (effectableObject != null)
            {
                for (int i = 0; i < effectableObject.tintRenderers.Length; i++)
                {
                    Renderer renderer = effectableObject.tintRenderers[i];
                    // Renderers holding only their base material are left alone; the others are
                    // cut back to their first material.
                    if (renderer.materials.Length > 1)
                    {
                        renderer.materials = new Material[1] { renderer.materials[0] };
                    }
                }
            }
        }

        base.Die();
    }

    public override void AddStack(int level = 1)
    {
        if (target == null)
        {
            Die();
            return;
        }

        // Only a running shock is extended: timer returns to full Duration and the faint timer is
        // refreshed to match.
        if (timer > 0f)// 有生效中的 shock
        {
            timer = Duration;
            ExecuteEvents.Execute<IFaintable>(target, null, (x, y) =>
            {
                x.RefreshTimer();
            });
        }
    }
}
