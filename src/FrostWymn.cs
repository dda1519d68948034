/*
 * Runs a frost projectile that freezes and damages each enemy it enters and leaves a soul behind.
 * The soul flies back and attaches to the projectile. A hit adds a frozen effect, or stacks an
 * existing one, then applies damage, which is raised against unfrozen targets when that option is
 * on. It also spawns hit and soul effects and notifies onHitObject. Explode later throws all
 * attached souls outward from the projectile's centre.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class FrostWymn : MonoBehaviour, IHasOwner<Character>
{
    public delegate void OnHitObject(FrostWymn frostWymn, GameObject target);
    /// <summary>
    /// Called with this projectile and the enemy hit, after damage and effects have been applied.
    /// </summary>
    public OnHitObject onHitObject;

    public BattleEffect.BasicParam frozenEffectParam;
    public DamageCalculator.Param damageParam;
    public GameObject fx_hit;
    public float soulExplosionSpeed = 10f;

    int hitEnemyCount;
    public int HitEnemyCount { get { return hitEnemyCount; } }

    Character owner;

    bool antiNonFrozen;
    /// <summary>
    /// The extra fraction of damage added when the anti-non-frozen option applies. For example, 0.5
    /// gives a multiplier of 1.5.
    /// </summary>
    float antiNonFrozenMultiplier = 1f;

    [Header("Sould")]
    public GameObject fx_soul;

    [Header("Audio")]
    public AudioSource audioSource_looping;
    public AudioSource audioSource_oneshot;
    public AudioClip audio_looping;
    public AudioClip audio_impact;
    public AudioClip audio_explosion;

    void OnEnable()
    {
        // The hit count resets each time the object is enabled, so pooled reuse starts from zero.
        hitEnemyCount = 0;
        AudioManager.PlayAudio(audioSource_looping, audio_looping, true);
    }

    void OnDisable()
    {
        AudioManager.Stop(audioSource_looping);
    }

    public void Init(Character _owner, float frozenDuration, float elementalAttackMultiplier, bool _antiNonFrozen, float _antiNonFrozenDamageMul)
    {
        // The frozen duration and element multiplier are written into the serialized settings, so
        // they apply to every later hit.
        frozenEffectParam.duration = frozenDuration;
        damageParam.elementMultiplier = elementalAttackMultiplier;
        SetOwner(_owner);
        antiNonFrozen = _antiNonFrozen;
        antiNonFrozenMultiplier = _antiNonFrozenDamageMul;
    }

    public void Explode()
    {
        // Souls that reached this projectile were parented under its first child, so they are
        // found here as children.
        var souls = GetComponentsInChildren<FrostWymnSoul>();
        if (souls.Length == 0)
            return;

        AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_FX, audio_explosion, false);
        
        for (int i = souls.Length - 1; i >= 0; i--)
        {
            FrostWymnSoul soul = souls[i];

            // Each soul is thrown along the direction from the projectile's centre to the soul, so
            // souls spread out radially.
            Vector3 dir = soul.transform.position - transform.position;
            dir.Normalize();
            // The coroutine runs on the soul itself, so it continues even after the soul leaves
            // this object's hierarchy.
            soul.StartCoroutine(soul.Emit(dir, soulExplosionSpeed));
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.HasLayer(GlobalSettings.enemyLayer))
        {
            // Every enemy entry counts as a hit and adds one to the combo, even when it has no
            // effect component.
            hitEnemyCount++;
            AudioManager.PlayAudio(audioSource_oneshot , audio_impact , false);
            BattleController.Instance.comboManager.AddCombo(1);

            bool isFrozen = false;
            IEffectable effectable = other.GetComponent<IEffectable>();
            if (effectable != null)
            {
                BattleEffect effect = effectable.GetEffect(BattleEffectName.frozen);
                // An unfrozen target gets a new pooled frozen effect. One that is already frozen
                // gets one more stack on its current effect.
                if (!effectable.ContainsEffect(BattleEffectName.frozen))
                {
                    effect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.frozen, frozenEffectParam, owner);
                    effectable.Add(effect, false);
                }
                else
                {
                    effect.AddStack(1);
                }
                isFrozen = effectable.ContainsEffect(BattleEffectName.frozen);
            }

            Character target = null;
            var container = other.GetComponent<IAttributeContainerReference<Character>>();

            if (container != null)
            {
                target = container.GetClassInstance();
            }

            float damageMultiplier = 1f;
            // The bonus is used only when the option is on and the target has no frozen effect
            // after the step above.
            if (antiNonFrozen && !isFrozen)
            {
                damageMultiplier = 1f + antiNonFrozenMultiplier;
            }

            CalculatedDamageData damageData = DamageCalculator.Calculate(owner, target, damageMultiplier, gameObject, damageParam);

            ExecuteEvents.Execute<IOnAppyDamage>(other.gameObject, null, (x, y) => x.OnApplyDamage(damageData, true));

            BattleController.Instance.gameObjectPool.Spawn(fx_hit, other.transform.position+Vector3.up);

            var soulTarget = other.transform.position;
            // The soul spawns at height 1 under the enemy and then follows this projectile.
            soulTarget.y = 1f;
            GameObject soul = BattleController.Instance.gameObjectPool.Spawn(fx_soul, soulTarget);
            if (soul != null)
                soul.GetComponent<FrostWymnSoul>().SetTarget(gameObject);

           if (onHitObject != null)
                onHitObject(this, other.gameObject);
        }
    }

    public void SetOwner(Character _owner) {
        owner = _owner;
    }

    public Character GetOwner() {
        return owner;
    }
}
