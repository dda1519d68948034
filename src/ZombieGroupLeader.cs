/*
 * Turns a zombie into a group leader: Start enlarges the body, hangs a flag on the head, raises
 * max HP through an attribute modifier, makes the leader immune to blind and starts a coroutine
 * that attaches an aura once the owner is active. When the leader dies, nearby ordinary zombies
 * panic: they are blinded, lose equipment and shields, and drop to a third of their HP. Disabling
 * the component destroys the aura and flag it created.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class ZombieGroupLeader : MonoBehaviour, IDeath
{
    /// <summary>
    /// Per-instance overrides: a multiplier of zero or below, an empty prefab array or a false flag
    /// keeps the default behaviour.
    /// </summary>
    [System.Serializable]
    public class OverrideData
    {
        public float overrideHpMultiplier;
        public float overrideScaleMultiplier;

        public GameObject[] override_auraPrefabs;
        public float override_auraInitialDelay;
        public bool override_noAura;

        public bool override_noPanic;
    }

    /// <summary>
    /// Loaded from Resources by the first leader to start, then shared by every leader.
    /// </summary>
    public static GameObject flag_prefab;
    public static float scaleMultiplier = 1.25f;

    #region Fields

    public OverrideData overrideData;

    [Header("Aura")]
    BattleAura aura;
    [Header("Blind Effect On Death")]
    public BattleEffect.BasicParam deathEffect_blind_param;

    [Header("Death Effect")]
    public float deathEffect_radius = 15;

    private GameObject flag_instance;
    private AttributeModifier hpMod;
    private IActive ownerActive;

    #endregion Fields

    #region MonoBehaviour Callback

    void Start()
    {
        GenericCharacterBody genericCharacterBody = GetComponent<GenericCharacterBody>();
        // Without a body or head anchor the whole setup is skipped: no scaling, flag, HP boost,
        // blind immunity or aura.
        if (genericCharacterBody == null || genericCharacterBody.headTop == null) return;

        float scale = scaleMultiplier;
        if (overrideData.overrideScaleMultiplier > 0)
        {
            scale = overrideData.overrideScaleMultiplier;
        }

        // Multiplies the existing scale, so a prefab at scale 2 with the default factor ends at
        // 2.5.
        transform.localScale *= scale;

        if (flag_prefab == null)
        {
            flag_prefab = Resources.Load<GameObject>("Prefabs/Items/zomibeLeader_flag");
        }
        flag_instance = Instantiate(flag_prefab, genericCharacterBody.headTop);

        // These overwrite any inspector values, so every leader's panic blind uses duration 15 and
        // initial degree 3.
        deathEffect_blind_param.duration = 15f;
        deathEffect_blind_param.initDegree = 3f;

        // Add attribute if need
        IHealth health = GetComponent<IHealth>();
        var multiplier = 1f;

        // Unless overridden, lower base HP gets a larger boost: MaxHP 1000 gives 4000 / 1500 ≈
        // 2.67, and MaxHP 3000 gives 6000 / 3500 ≈ 1.71.
        if(overrideData.overrideHpMultiplier > 0f)
        {
            multiplier = overrideData.overrideHpMultiplier;
        }
        else if(health.MaxHP < 2500)
        {
            multiplier = 4000f / (health.MaxHP + 500f);
        }
        else
        {
            multiplier = 6000f / (health.MaxHP + 500f);
        }

        // Keeps the modifier from shrinking HP: MaxHP 6000 gives 6000 / 6500 ≈ 0.92, which is
        // raised to 1, and an override of 0.5 also becomes 1.
        multiplier = Mathf.Max(multiplier, 1f);

        hpMod = new AttributeModifier(multiplier, AttributeModifierAlgorithmType.LinearMultiplication);

        IAttributeContainerReference<Character> referenceParent = GetComponent<IAttributeContainerReference<Character>>();
        if(referenceParent != null && referenceParent.GetClassInstance() != null)
        {
            // Init
            var character = referenceParent.GetClassInstance();
            var hpAtt = character.GetAttribute(CharacterAttributeName.Health);
            // MaxHP is then copied from the modified attribute value, truncated to an int.
            hpAtt.AddModifier(hpMod);

            // After add attribute
            health.MaxHP = (int)hpAtt.CurrentValue;
        }

        // Effect Immune
        ExecuteEvents.Execute<IEffectImmune>(gameObject, null, (x, y) => x.AddImmunedEffectGenere(BattleEffectGenre.blind));

        // Runs as a coroutine because the prefab may load asynchronously and the aura waits for
        // activation.
        StartCoroutine(LoadAndInstantiateAura());
    }

    void OnDisable()
    {
        if (aura != null && aura.gameObject != null)
        {
            Destroy(aura.gameObject);
            aura = null;
        }

        if(flag_instance != null)
        {
            Destroy(flag_instance);
        }
    }

    #endregion MonoBehaviour Callback

    #region Private Method

    /// <summary>
    /// Picks a random override prefab or loads the shield aura asynchronously. It then waits two
    /// seconds, and also until the parent's IActive reports activation, unless there is no such
    /// owner.
    /// </summary>
    IEnumerator LoadAndInstantiateAura()
    {
        if (transform.parent != null)
        {
            ownerActive = transform.parent.GetComponent<IActive>();
        }

        GameObject auraPrefab = null;

        if (overrideData.override_noAura)
        {
            yield break;
        }

        if (overrideData.override_auraPrefabs.Length > 0)
        {
            auraPrefab = CustomMethods.GetRandomItemFromArray(overrideData.override_auraPrefabs);
        }
        else
        {
            string path = string.Empty;
            path = "Prefabs/Items/aura_Shield";
            ResourceRequest request = Resources.LoadAsync<GameObject>(path);
            yield return request;
            auraPrefab = (GameObject)request.asset;
        }

        yield return new WaitForSeconds(2f);
        yield return new WaitUntil(() => (ownerActive == null || ownerActive.IsActivated));

        if (auraPrefab != null)
        {
            GameObject newAura = Instantiate(auraPrefab, transform);
            aura = newAura.GetComponent<BattleAura>();

            if (overrideData.override_auraInitialDelay > 0)
            {
                aura.initialDelay = overrideData.override_auraInitialDelay;
            }
        }
    }

    #endregion Private Method

    #region IDeath Members

    public void OnDeath(int deadWay = 0, bool random = true)
    {
        // Panic only reaches zombies within deathEffect_radius horizontally. Squared distances are
        // compared, so radius 15 means a squared distance of 225 or less.
        if(overrideData.override_noPanic == false)
        {
            foreach (GameObject zombie in SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies)
            {
                if (zombie == gameObject) continue;

                float sqrHorizontalDistance = CustomMethods.GetSquaredHorizontalDistance(transform.position, zombie.transform.position);

                if (sqrHorizontalDistance <= deathEffect_radius * deathEffect_radius)
                {
                    ZombieGroupLeader leader = zombie.GetComponent<ZombieGroupLeader>();
                    // Other leaders and objects tagged as props are left untouched.
                    if (leader != null) continue;

                    if (zombie.CompareTag(GlobalSettings.tag_prop)) continue;

                    var blindEffect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.blind, null);
                    blindEffect.param = deathEffect_blind_param;

                    // Add blind effect.
                    ExecuteEvents.Execute<IEffectable>(zombie, null, (x, y) => x.Add(blindEffect, false));

                    // unequip skill
                    ExecuteEvents.Execute<IEquipmentOwner>(zombie, null, (x, y) => x.UnequipAll());

                    DamagableZombieLogic dam = zombie.GetComponent<DamagableZombieLogic>();

                    // clear shield
                    if (dam != null && dam.Shield != null)
                    {
                        // clear shield
                        dam.Shield.ClearStack();

                        // update hp bar
                        dam.ShowHpBar();
                    }

                    // Set health as 1/3.
                    IHealth health = zombie.GetComponent<IHealth>();
                    // Integer division with a floor of 1, so the panic never kills: 10 HP becomes
                    // 3 and 2 HP becomes 1.
                    health.CurrentHP = Mathf.Max(1, health.CurrentHP / 3);
                }
            }
        }

        // The aura is stopped before it is destroyed; the flag is left for OnDisable.
        if (aura != null && aura.gameObject != null)
        {
            aura.Stop();
            Destroy(aura.gameObject);
            aura = null;
        }
    }

    public void OnDisappear()
    {
        // Removes only this component; the zombie's GameObject remains.
        Destroy(this);
    }

    #endregion IDeath Members
}
