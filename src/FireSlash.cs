/*
 * Runs a levelled fire slash. Init takes the owner, direction, element multiplier and burn setup,
 * plays a slash animation picked by Level, and sizes the slash particles. Each enemy collider
 * reported by a sub-trigger then takes damage and a heavy hit recovery. It also gets a pooled burn
 * when burning is on, and a push along the slash direction when pushing is on and it has a
 * Rigidbody.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class FireSlash : MonoBehaviour , ILevelable, IHasOwner<Character>, ISubTriggerOwner {

    [Header("Push zombies")]
    public bool doPushZombies;
    /// <summary>
    /// The base push force is 10^6 newtons at level 1.
    /// </summary>
    public float basePushForce = Mathf.Pow(10,6);
    public float pushForceIncrementPerLevel = 300000f;
    public float faintTime = 1f;
    public ParticleSystem fx_slash;
    public DamageCalculator.Param damageParam;

    Character owner;

    [Header("Burn Effect")]
    public bool doAddBurnEffect = false;
    BattleEffect.BasicParam burn_effect_param;

    Animator anim;
    Vector3 direction;
    Collider[] heap;

    float PushForce {
        // The force grows in a straight line with Level: level 3 gives 1,000,000 + 2 × 300,000 =
        // 1,600,000.
        get { return basePushForce + (Level - 1) * pushForceIncrementPerLevel; }
    }

    public int Level { get; set; }

    public int MaxLevel { get { return 5; } }

    string anim_clip
    {
        get
        {
            // Levels up to 3 use the 120 clip, level 4 uses the 150 clip, and anything higher uses
            // the 180 clip.
            if (Level <= 3)
            {
                return "Slash_120";
            }
            if (Level <= 4)
            {
                return "Slash_150";
            }
            return "Slash_180";
        }
    }

    void Awake()
    {
        heap = new Collider[10];
        anim = GetComponent<Animator>();
    }

    public void Init(Character _owner, Vector3 _direction, float elementAttackMultiplier , bool canBurnZombies , BattleEffect.BasicParam _burn_effect_param)
    {
        SetOwner(_owner);
        burn_effect_param = _burn_effect_param;
        direction = _direction;

        damageParam.elementMultiplier = elementAttackMultiplier;
        // The clip plays on the default layer from normalized time 0, so reusing the slash
        // restarts the animation.
        anim.Play(anim_clip, -1, 0f);

        doAddBurnEffect = canBurnZombies;

        ParticleSystem.MainModule fx_slash_main = fx_slash.main;
        // The particle size follows Level but is clamped to 2–4.5: level 1 gives 2, level 3 gives
        // 3, and level 5 gives 4.5.
        fx_slash_main.startSizeMultiplier = Mathf.Clamp(Level, 2, 4.5f);
    }

    public void OnSubTriggerEnter(Collider other) {
        if (other.gameObject.HasLayer(GlobalSettings.enemyLayer))
        {
            // target stays null when the collider has no attribute container, and the damage is
            // calculated with a null target.
            Character target = null;
            var container = other.GetComponent<IAttributeContainerReference<Character>>();

            if (container != null)
            {
                target = container.GetClassInstance();
            }

            // The slash deals its base damage with a multiplier of 1. Level scaling shows up only
            // in the push force, clip and effect size.
            CalculatedDamageData damageData = DamageCalculator.Calculate(owner, target, 1f, gameObject, damageParam);

            ExecuteEvents.Execute<IOnAppyDamage>(other.gameObject, null, (x, y) => x.OnApplyDamage(damageData, true));
            ExecuteEvents.Execute<IFaintable>(other.gameObject, null, (x, y) => x.EnterHitRecovery(faintTime, HitDegree.heavy, HitAnimWay.longer, true));

            if (doAddBurnEffect)
            {

                // Each hit draws a new burn from the pool, built from the burn setup passed to
                // Init.
                BattleEffect effect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.burn, burn_effect_param, owner);
                ExecuteEvents.Execute<IEffectable>(other.gameObject, null, (x, y) => x.Add(effect, false));

            }

            if (doPushZombies)
            {
                var rigidbody = other.GetComponent<Rigidbody>();
                if (rigidbody != null)
                {
                    // The default force mode applies the push over one physics step in the slash's
                    // fixed direction, not away from the slash centre.
                    var force = direction * PushForce;
                    rigidbody.AddForce(force);
                }
            }
        }
    }

    public void OnSubTriggerExit(Collider other) {
    }

    public void SetOwner(Character _owner) {
        owner = _owner;
    }

    public Character GetOwner() {
        return owner;
    }
}
