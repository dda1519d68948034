/*
 * Summons zombies from a pool through a timed spell and, from tier 2 up, also plants bombs on
 * nearby melee zombies. Update polls CanCastSpell and starts CastSpellCoroutine, which turns
 * toward the target, plays the spell animation and keeps isCastingSpell set until it is cleared or
 * six seconds pass. ExecuteSkill spawns the wave in the chosen formation. Each zombie passed to
 * ActivateZombie is recorded in summonedBombs; Update prunes inactive entries and OnDeath kills
 * the rest. FinishCastSpell stops all coroutines, which also cuts short a one-line wave still
 * spawning.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Audio;
using UnityEngine.EventSystems;

public class ZombieSummonerSpellCaster :BasicCharacterSpellCaster,IDeath
{
    public enum ZombieFormation
    {
        oneLine,
        circle,
        pour
    }
    [HideInInspector]
    public ZombieFormation zombieFormation = ZombieFormation.pour;
    public GameObject bombPrefab;
    public GameObject hatPrefab;
    public SkinnedMeshRenderer internalBombMesh;
    public float summonZombieRadius;
    public float summonZombieHeight = 3f;
    public float intervalBetweenZombieWithinOneWave;
    public float speedModValueOnOccupiedZombie = 0.7f;
    /// <summary>
    /// Applied from tier 2 up and then truncated, so a base of 5 times 1.5 gives 7.5 and spawns 7.
    /// </summary>
    public float eliteZombieBombNumMulitplier = 1.5f;
    [HideInInspector]
    public int summonZombieNum;
    [HideInInspector]
    public bool isFormationRandom = false;

    /// <summary>
    /// Capacity of the inRange buffer. One InstallBomb call sees at most this many colliders and
    /// ignores any beyond it.
    /// </summary>
    private int heapSize = 15;
    private Collider[] inRange;
    private GameObject bombGO;
    private IEvolvable evolvable;
    private IMovable movable;
    private IAttackable attackable;
    /// <summary>
    /// Zombies activated by this caster. OnDeath kills those still active.
    /// </summary>
    private List<GameObject> summonedBombs;
    /// <summary>
    /// Both modifiers are built once in Awake, and the same instances are added to every target.
    /// </summary>
    private AttributeModifier speedModOnOccupiedZombie;
    private AttributeModifier atkModOnOccupyingBomb;
    private string summonZombieName;

    #region SFX
    [Header("SFX")]
    public AudioClip sfx_applyBomb;
    public AudioClip sfx_throw;
    public AudioClip sfx_jump;
    public AudioClip sfx_laugh;
    protected AudioSource m_Audio;
    #endregion
    /// <summary>
    /// Enables the pooled zombie and aims it at this caster's attack target, or at the ShipStim
    /// when there is none. It then records the zombie so OnDeath can reach it. A null zombie is
    /// ignored.
    /// </summary>
    public void ActivateZombie(ZombieLogic zombie)
    {
        if (zombie != null)
        {
            ExecuteEvents.Execute<IActive>(zombie.gameObject, null, (x,y)=>x.SetActive(true));

            GameObject target = this.GetComponent<IAttackable>().AttackTarget;
            
            if (target == null) target = SingleInstance<BattleController>.Instance.ShipStim;
            
            ExecuteEvents.Execute<IAttackable>(zombie.gameObject,null,(x,y)=>x.SetAttackTarget(target));
            summonedBombs.Add(zombie.gameObject);
        }
    }

    void SpawnZombiePour()
    {
        if (bombPrefab != null && summonZombieNum!=0)
        {
            for (int i = 0;i< (int)(summonZombieNum * (evolvable.Tier < 2 ? 1f : eliteZombieBombNumMulitplier)) ;i++)
            {
                Vector3 summonPosition = CalculateSummonZombiePositionPour(.1f);
                // A spot outside the stage's main zone, or one where a 0.1-unit linecast toward
                // world +Z hits a collider, is skipped and not retried. A wave can therefore come
                // out smaller than the count.
                if (!Rect2D.ContainsPosition(SingleInstance<BattleController>.Instance.CurrentStage.MainZone, summonPosition)) continue;
                if (Physics.Linecast(summonPosition, summonPosition + Vector3.forward * .1f)) continue;

                // Each zombie faces along the line from this caster to the ShipStim. A null result
                // from the pool just means no zombie for this slot.
                GameObject summonZombieInstance = Singleton<ZombiePool>.Instance.Spawn(summonZombieName, summonPosition, Quaternion.LookRotation(SingleInstance<BattleController>.Instance.ShipStim.transform.position - this.transform.position, Vector3.up),
                    this.transform.parent, 1f, evolvable.Tier, this.characterRef.GetClassInstance().Element);
                if (summonZombieInstance != null)
                {
                    ZombieLogic zombieInstance = summonZombieInstance.GetComponent<ZombieLogic>();
                    ActivateZombie(zombieInstance);
                    // An impulse of 100 along world forward plus up flings the zombie out. The
                    // internal bomb mesh is hidden, and FinishCastSpell shows it again.
                    zombieInstance.GetComponent<Rigidbody>().AddForce((Vector3.forward + Vector3.up)*100,ForceMode.Impulse);
                    internalBombMesh.enabled = false;
                }
            }
        }
    }

    IEnumerator SpawnZombieOneLine()
    {
        if (bombPrefab != null )
        {
            // All zombies in this formation share one spawn point and appear one at a time,
            // interval seconds apart. A wave of 5 with a 0.5-second interval therefore lasts about
            // 2.5 seconds, unless coroutines are stopped first.
            Vector3 summonPosition = CalculateSummonZombiePositionOneLine(0);
            // One WaitForSeconds instance is reused for every pause.
            var waitForNextZombie = new WaitForSeconds(intervalBetweenZombieWithinOneWave);
            for (int i = 0; i < (int)(summonZombieNum * (evolvable.Tier < 2 ? 1f : eliteZombieBombNumMulitplier)); i++)
            {
                GameObject summonZombieInstance = Singleton<ZombiePool>.Instance.Spawn(summonZombieName, summonPosition, Quaternion.LookRotation(SingleInstance<BattleController>.Instance.ShipStim.transform.position - this.transform.position, Vector3.up),
                    this.transform.parent, 1f, evolvable.Tier, this.characterRef.GetClassInstance().Element);
                if (summonZombieInstance != null)
                {
                    ZombieLogic zombieInstance = summonZombieInstance.GetComponent<ZombieLogic>();
                    ActivateZombie(zombieInstance);
                }
                yield return waitForNextZombie;
            }
            

        }
    }
    void SpawnZombieCircle()
    {
        // The nonzero check also keeps CalculateSummonZombiePositionCircle from dividing by zero.
        if (bombPrefab != null && summonZombieNum != 0)
        {
            for (int i = 0;i< (int)(summonZombieNum * (evolvable.Tier < 2 ? 1f : eliteZombieBombNumMulitplier)); i++)
            {
                Vector3 summonPosition = CalculateSummonZombiePositionCircle(i);
                if (!Rect2D.ContainsPosition(SingleInstance<BattleController>.Instance.CurrentStage.MainZone, summonPosition)) continue;
                if (Physics.Linecast(summonPosition, summonPosition + Vector3.forward * .1f)) continue;

                GameObject summonZombieInstance = Singleton<ZombiePool>.Instance.Spawn(summonZombieName, summonPosition, Quaternion.LookRotation(SingleInstance<BattleController>.Instance.ShipStim.transform.position - this.transform.position, Vector3.up),
                    this.transform.parent, 1f, evolvable.Tier, this.characterRef.GetClassInstance().Element);

                if (summonZombieInstance != null)
                {
                    ZombieLogic zombieInstance = summonZombieInstance.GetComponent<ZombieLogic>();
                    ActivateZombie(zombieInstance);
                }
            }
            
        }
    }

    Vector3 CalculateSummonZombiePositionPour(float offsetMultiplier)
    {
        // The point lies half the X scale in front of the caster, at height 0.4 ×
        // summonZombieHeight × Y scale (3 × 0.4 × 1 = 1.2 by default). It is then jittered by a
        // random point on a sphere of radius offsetMultiplier.
        Vector3 summonPosition = this.transform.position + this.transform.forward * this.transform.localScale.x * 0.5f;
        summonPosition.y = summonZombieHeight * 0.4f * this.transform.localScale.y;
        return summonPosition + Random.onUnitSphere*offsetMultiplier;
    }

    Vector3 CalculateSummonZombiePositionOneLine(int id)
    {
        // id is not used. The point lies summonZombieRadius × Y scale ahead of the caster, with
        // world Y set to summonZombieHeight.
        Vector3 summonPosition = this.transform.position + this.transform.forward * this.summonZombieRadius * this.transform.localScale.y;
        summonPosition.y = summonZombieHeight;
        return summonPosition;
    }

    Vector3 CalculateSummonZombiePositionCircle(int id)
    {
        // The angle uses integer division. With 5 zombies, ids 0–4 get 0, 72, 144, 216 and 288
        // degrees. The elite extras at ids 5 and 6 get 360 and 432, which land on the spots of ids
        // 0 and 1. World forward is rotated about the caster's up axis, and Y is fixed at 2.
        Vector3 summonPosition = this.transform.position +Quaternion.AngleAxis(360 * id / this.summonZombieNum, this.transform.up) * Vector3.forward * this.summonZombieRadius * this.transform.localScale.y;
        summonPosition.y = 2f;
        return summonPosition;
    }

    bool IsSummonPositionEmpty(Vector3 pos,float radius,LayerMask layer)
    {
        return true;
    }
    protected override void Awake()
    {
        base.Awake();
        m_Audio = GetComponent<AudioSource>();
        summonedBombs = new List<GameObject>();
        this.movable = GetComponent<IMovable>();
        this.attackable = GetComponent<IAttackable>();
        this.evolvable = GetComponent<IEvolvable>();
        this.inRange = new Collider[this.heapSize];

        if (bombPrefab != null)
        {
            // ZombiePool.Spawn uses this name for both summoned zombies and planted bombs. It
            // stays null when there is no bombPrefab.
            summonZombieName = bombPrefab.GetComponent<ZombieLogic>().zombieName;
        }

        speedModOnOccupiedZombie = new AttributeModifier(speedModValueOnOccupiedZombie,AttributeModifierAlgorithmType.LinearMultiplication);
        // Bombs planted by InstallBomb get their attack multiplied by 2.
        atkModOnOccupyingBomb = new AttributeModifier(2, AttributeModifierAlgorithmType.LinearMultiplication);
    }
    public void OnEnable()
    {
        // Unity runs Awake before OnEnable, so evolvable is already cached here.
        if(this.evolvable.Tier >= 2)
        {
            this.summonZombieNum = 5;
        }
    }
    void Update()
    {
        // Drops bombs that went back to the pool so a reused bomb is not tracked as ours.
        summonedBombs.RemoveAll(b => b == null || !b.activeSelf);
        //try cast
        if (this.IsInterrupted)
        {
            // An interrupted caster ends any running cast, which also stops its coroutines, and
            // skips casting this frame.
            if (this.isCastingSpell) this.FinishCastSpell();
            return;
        }
        if (this.CanCastSpell())
            this.StartCastSpell();
    }
    public override bool CanCastSpell(int spellID = 0)
    {
        // spellID is ignored. Only the cast flag and the cooldown gate a cast.
        return !this.isCastingSpell && !this.InCoolDown ;
    }
    public override void StartCastSpell( int spellID = 0)
    {
        // Prevents a second coroutine from starting while a cast is running.
        if (this.isCastingSpell) return;

        StartCoroutine(this.CastSpellCoroutine());
    }

    IEnumerator CastSpellCoroutine()
    {
        // This stamp also drives the six-second timeout below.
        this.lastCastSpellTIme = Time.time;
        this.isCastingSpell = true;
        // With no target the turn is skipped. Otherwise the coroutine waits until RotateTo returns
        // true.
        yield return new WaitUntil(() => this.attackable.AttackTarget == null || this.movable.RotateTo(this.attackable.AttackTarget.transform.position, 2));
        ExecuteEvents.Execute<CharacterAnim>(this.gameObject, null, (x, y) => x.OnAnimSpell(0.0f, 1.0f));

        // The cast stays flagged until something else clears isCastingSpell or six seconds pass
        // since the stamp, whichever comes first.
        yield return new WaitUntil(() => !this.isCastingSpell || Time.time - this.lastCastSpellTIme > 6);
        this.isCastingSpell = false;
    }

    public void InstallBomb()
    {
        {
            // Fills inRange with colliders on effectableLayer within spellRadius. The local count
            // hides the heapSize field.
            int heapSize = Physics.OverlapSphereNonAlloc(this.transform.position, this.spellRadius, this.inRange, effectableLayer);
            // With no colliders in range, no sound plays and nothing is planted.
            if (heapSize <= 0) return;
            AudioManager.PlayAudio(m_Audio,sfx_applyBomb);
            for (int i = 0; i < heapSize; i++)
            {
                Collider col = this.inRange[i];

                // A target must be a living zombie other than this caster that has a melee attack.
                if (col != null && col.gameObject.GetComponent<ZombieLogic>() != null
                    && !col.gameObject.GetComponent<IHealth>().IsDead
                    && col.gameObject != this.gameObject
                    && col.gameObject.GetComponent<BasicCharacterMeleeAttack>() != null)
                {
                    GenericCharacterBody characterBody = col.GetComponent<GenericCharacterBody>();
                    if (characterBody != null &&
                        characterBody.hat != null)
                    {
                        EffectableObject effectable = col.GetComponent<EffectableObject>();
                        if (effectable != null && effectable.IgnoreToZombieEffect) continue;

                        // A hat mount that already has a child counts as occupied, so a second hat
                        // and bomb are never stacked on it.
                        if (characterBody.hat.childCount > 0) {
                            continue;
                        }

                        DamagableLogic damagable = col.GetComponent<DamagableLogic>();
                        if (damagable == null) continue;
                        // The hat is spawned under the hat mount. The bomb zombie is spawned at
                        // the host and parented to the same mount, then WatermelonHat.InstallBomb
                        // links hat, host, bomb and the host's damage logic.
                        GameObject hatInstance = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(this.hatPrefab, characterBody.hat.position,this.hatPrefab.transform.rotation, characterBody.hat);
                        bombGO = Singleton<ZombiePool>.Instance.Spawn(summonZombieName, col.transform.position, Quaternion.identity, col.gameObject.GetComponent<GenericCharacterBody>().hat,1f, evolvable.Tier, this.characterRef.GetClassInstance().Element);

                        hatInstance.GetComponent<WatermelonHat>().InstallBomb(col.gameObject, bombGO, damagable, characterBody.hat);
                        // The bomb gets double attack, and the host moves at
                        // speedModValueOnOccupiedZombie (0.7 by default) times its speed. These
                        // bombs are not added to summonedBombs, so OnDeath does not reach them.
                        bombGO.GetComponent<ZombieLogic>().ZombieInstance.GetAttribute(CharacterAttributeName.Attack).AddModifier(atkModOnOccupyingBomb);
                        col.gameObject.GetComponent<ZombieLogic>().ZombieInstance.GetAttribute(CharacterAttributeName.MovementSpeed).AddModifier(speedModOnOccupiedZombie);
                    }
                }
            }
        }
    }

    public override void ExecuteSkill()
    {
        // Does nothing unless the caster is activated.
        if (!isActivated) return;
        // From tier 2 up, bombs are planted before the wave spawns.
        if (evolvable.Tier >= 2)
        {
            this.InstallBomb();
        }

        if(isFormationRandom)
        {
            // Random.Range with ints excludes its upper bound, so each of the three formations has
            // an equal chance.
            zombieFormation = (ZombieFormation)Random.Range(0,System.Enum.GetNames(typeof(ZombieFormation)).Length);
        }
        throwSFX();
        switch(this.zombieFormation)
        {
            case ZombieFormation.oneLine:
                StartCoroutine(this.SpawnZombieOneLine());
                break;
            case ZombieFormation.circle:
                this.SpawnZombieCircle();
                break;
            case ZombieFormation.pour:
                this.SpawnZombiePour();
                break;
        }
        // The movement destination is cleared once the wave has been launched.
        ExecuteEvents.Execute<IMovable>(gameObject, null, (x, y) => x.ClearDestination());
    }
    public override void FinishCastSpell()
    {
        // Acts only during a cast. StopAllCoroutines ends CastSpellCoroutine and any one-line wave
        // still spawning.
        if (isCastingSpell)
        {
            base.FinishCastSpell();
            this.StopAllCoroutines();
            internalBombMesh.enabled = true;
        }
    }

    public void throwSFX()
    {
        AudioManager.PlayAudio(m_Audio, sfx_throw);
    }

    public void laughSFX()
    {
        AudioManager.PlayAudio(m_Audio, sfx_laugh);
    }

    public void jumpSFX()
    {
        AudioManager.PlayAudio(m_Audio, sfx_jump);
    }

    public void OnDeath(int deadWay = 0, bool random = true)
    {
        // Each tracked zombie that is still active gets OnDeath(0, true), and the list is then
        // emptied.
        for (int i = 0; i < summonedBombs.Count; i++)
        {
            var bomb = summonedBombs[i];
            if(bomb!=null && bomb.activeSelf)
                ExecuteEvents.Execute<IDeath>(bomb,null,(x,y)=>x.OnDeath(0, true));
        }
        summonedBombs.Clear();
    }

    public void OnDisappear()
    {
        
    }
}
