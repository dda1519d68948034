/*
 * Turns ordinary zombies into giants that burst into three smaller, faster clones. StartTracking
 * sets BattleController's zombie scale fields, scales the zombies already in the current stage,
 * and subscribes to zombie death and activation. StopTracking sets those fields back to 1 and 99
 * and unsubscribes. A death, or a 30-second timer started on activation, leads to
 * SplitGiantZombie. That method kills the zombie if it is still alive and spawns clones when the
 * zombie is larger than scale 1 and near the ground.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using System.Globalization;

public class LevelChallengeAttackOfTitan : LevelChallengeSpecialMode
{
    /// <summary>
    /// Built once and shared by every clone: an Equal health value of 1, an Addition of 2 to
    /// movement speed, an Equal attack range of 10 and an Equal mass of 1.
    /// </summary>
    AttributeModifier hpMod, speedMod, atkRangeMod, massModifier;
    GameObject fx_clone_prefab;

    int maxRangedZombieHitAmount = 2;
    float scaleMultiplier = 2f;
    float hpModValue = 1f, speedModValue = 2f;

    public LevelChallengeAttackOfTitan()
    {
        type = Type.attackOfTitan;
        hpMod = new AttributeModifier(hpModValue, AttributeModifierAlgorithmType.Equal);
        speedMod = new AttributeModifier(speedModValue, AttributeModifierAlgorithmType.Addition);
        atkRangeMod = new AttributeModifier(10f, AttributeModifierAlgorithmType.Equal);
        massModifier = new AttributeModifier(1f, AttributeModifierAlgorithmType.Equal);
    }
    public override bool SetCondition(LevelChallengeData data)
    {
        base.SetCondition(data);
        // param1 is read with the invariant culture, so "2.5" gives 2.5 whatever the device
        // locale. Text that fails to parse, or a value of 0 or below, falls back to 2. The clamp
        // then keeps the result in 1–3, so "5" becomes 3 and "0.5" becomes 1.
        if (!float.TryParse(data.param1, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out scaleMultiplier) || scaleMultiplier <= 0f)
        {
            scaleMultiplier = 2f;
        }
        scaleMultiplier = Mathf.Clamp(scaleMultiplier, 1, 3);

        return true;
    }
    public override void StartTracking()
    {
        base.StartTracking();
        SingleInstance<BattleController>.Instance.zombieScaleMultiplier = scaleMultiplier;
        SingleInstance<BattleController>.Instance.zombieMaxScale = 2.3f;

        DamagableLogic.OnDamagableObjectDie += DamagableZombieLogic_OnDamagableObjectDie;
        ZombieLogic.OnZombieActivated += ZombieLogic_OnZombieActivated;

        if (fx_clone_prefab == null)
        {
            fx_clone_prefab = Resources.Load<GameObject>("Prefabs/Particles/ParticleGenericPropExplode_Huge");
        }
        // Only zombies already under the current stage are scaled here, by multiplying their
        // existing scale; a scale of 1 with a multiplier of 2 becomes 2.
        ZombieLogic[] zombies = SingleInstance<BattleController>.Instance.CurrentStage.GetComponentsInChildren<ZombieLogic>();
        foreach (ZombieLogic item in zombies)
        {
            item.transform.localScale *= scaleMultiplier;
        }
    }
    public override void StopTracking()
    {
        base.StopTracking();
        SingleInstance<BattleController>.Instance.zombieScaleMultiplier = 1f;
        SingleInstance<BattleController>.Instance.zombieMaxScale = 99f;
        DamagableLogic.OnDamagableObjectDie -= DamagableZombieLogic_OnDamagableObjectDie;
        ZombieLogic.OnZombieActivated -= ZombieLogic_OnZombieActivated;
    }
    void SplitGiantZombie(GameObject zombie)
    {
        IHealth health = zombie.GetComponent<IHealth>();
        if (health != null && !health.IsDead)
        {
            ExecuteEvents.Execute<IDeath>(zombie, null, (x, y) => x.OnDeath(0, true));
        }
        // This size check is what stops a chain of splits: clones are given a scale of 0.5–0.8
        // below, so when they die they never pass it.
        if (zombie.transform.localScale.x > 1)
        {
            Vector3 oldPos = zombie.transform.position;
            // Splitting happens only at ground height; a zombie above y 0.1 is killed without
            // producing clones.
            if (oldPos.y < 0.1f)
            {
                if (fx_clone_prefab != null)
                {
                    SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_clone_prefab, zombie.transform.position, fx_clone_prefab.transform.rotation, null);
                }
                ZombieLogic originZombieLogic = zombie.GetComponent<ZombieLogic>();
                for (int i = 0; i < 3; i++)
                {
                    Vector3 randomPos = zombie.transform.position.RandomHorizontalPointInsideUnit(1.5f, 0f);
                    // z is capped at the giant's own z, so no clone appears further along z than
                    // the giant.
                    randomPos.z = Mathf.Min(randomPos.z, zombie.transform.position.z);
                    GameObject cloneObj = Singleton<ZombiePool>.Instance.Spawn(originZombieLogic.ZombieInstance.Name, randomPos, originZombieLogic.transform.rotation, originZombieLogic.transform.parent, 1f, 1, originZombieLogic.ZombieInstance.Element);
                    ZombieLogic cloneLogic = cloneObj.GetComponent<ZombieLogic>();
                    BasicCharacterRangeAttack cloneRanged = cloneLogic.GetComponent<BasicCharacterRangeAttack>();
                    if (cloneRanged != null)
                    {
                        // Only ranged clones get effect immunity and the attack range and health
                        // modifiers. MaxHP is set after the health modifier, so it reads the
                        // modified value.
                        ExecuteEvents.Execute<IEffectImmune>(cloneObj, null, (x, y) => x.ImmuneToAllEffects = true);
                        cloneLogic.ZombieInstance.GetAttribute((int)CharacterAttributeName.AttackRange).AddModifier(atkRangeMod);
                        cloneLogic.ZombieInstance.GetAttribute((int)CharacterAttributeName.Health).AddModifier(hpMod);
                        cloneLogic.GetComponent<IHealth>().MaxHP = (int)cloneLogic.ZombieInstance.GetAttribute((int)CharacterAttributeName.Health).CurrentValue;
                    }
                    cloneLogic.ZombieInstance.GetAttribute((int)CharacterAttributeName.MovementSpeed).AddModifier(speedMod);
                    ExecuteEvents.Execute<IActive>(cloneObj, null, (x, y) => x.SetActive(true));
                    cloneLogic.AddMassModifier(massModifier);

                    cloneObj.transform.localScale = Vector3.one * UnityEngine.Random.Range(0.5f, 0.8f);//prevent absurd big

                    ExecuteEvents.Execute<IAttackable>(cloneObj, null, (x, y) => x.SetAttackTarget(SingleInstance<BattleController>.Instance.ShipStim));
                }
            }
        }
    }
    void ZombieLogic_OnZombieActivated(ZombieLogic zombie)
    {
        if (zombie.CompareTag(GlobalSettings.tag_zombie) && !zombie.isBoss)
        {
            // The coroutine runs on the zombie itself, so Unity stops it if that GameObject is
            // deactivated or destroyed before the 30 seconds pass. Bosses and objects with another
            // tag never split this way.
            zombie.StartCoroutine(ForceSplitZombie(zombie.gameObject, 30));
        }
    }
    void DamagableZombieLogic_OnDamagableObjectDie(DamagableLogic damagable)
    {
        if (damagable is DamagableZombieLogic)
        {
            SplitGiantZombie(damagable.gameObject);
        }
    }

    IEnumerator ForceSplitZombie(GameObject zombie, int delay)
    {
        yield return new WaitForSeconds(delay);
        if (zombie != null && zombie.activeSelf)
        {
            IHealth health = zombie.GetComponent<IHealth>();
            if (health != null && !health.IsDead)
            {
                SplitGiantZombie(zombie);
            }
        }
    }
}
