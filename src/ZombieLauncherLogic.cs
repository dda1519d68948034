/*
 * A bumper-like launcher that, once enough ball hits have landed and a cooldown has passed, makes
 * a weighted random pick from a configured list and launches zombies, props, bombs, clone balls,
 * health or energy pickups, or awards coins and gems. OnBallHit makes the pick and hands it to
 * spawnableItem.spawn, which checks the matching remaining budget and calls back into this
 * component's spawn and launch methods. Each of those methods lowers its budget and writes it into
 * the matching question-mark sparkle system's maxParticles, so the sparkle density tracks what is
 * left. Start must run before any hit, because it computes the total weight that the pick depends
 * on.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

/// <summary>
/// Every rigidbody launch pushes along the vector from spawnPoint to launchAtPosition, so both
/// transforms must be assigned.
/// </summary>
public class ZombieLauncherLogic : MonoBehaviour, IBallHit
{
    /// <summary>
    /// One weighted entry of the spawn table, with the count range and sound used when it is
    /// picked.
    /// </summary>
    [System.Serializable]
    public class spawnableItem
    {
        public int weight;
        public spawnTypes spawnType;
        public int minCount;
        public int maxCount;
        public AudioClip audioWhenLaunched;

        /// <summary>
        /// Acts only when the matching budget or limit allows, and plays the sound only in that
        /// case; prop and bomb have no budget, and nothing (or any unmatched type) does nothing.
        /// </summary>
        public void spawn(ZombieLauncherLogic zll, AudioSource audioSource)
        {
            switch (this.spawnType)
            {
                case spawnTypes.coin:
                    if (zll.maxGoldAmount > 0)
                    {
                        this.playAudio(audioSource);
                        zll.spawnCoins(this.minCount, this.maxCount);
                    }

                    break;
                case spawnTypes.energy:
                    if (zll.freeEnergyPrefab != null && zll.maxEnergyAmount > 0)
                    {
                        this.playAudio(audioSource);
                        zll.StartCoroutine(zll.spawnEnergy(this.minCount, this.maxCount));
                    }

                    break;
                case spawnTypes.gem:
                    if (zll.maxGemAmount > 0)
                    {
                        this.playAudio(audioSource);
                        zll.spawnGems(this.minCount, this.maxCount);
                    }

                    break;
                case spawnTypes.health:
                    if (zll.freeHPPrefab != null && zll.maxHealthAmount > 0)
                    {
                        this.playAudio(audioSource);
                        zll.StartCoroutine(zll.spawnHealth(this.minCount, this.maxCount));
                    }

                    break;
                case spawnTypes.zombie:
                    // The sound plays only when the stage has fewer alive zombies than maxZombies
                    // and LaunchRandomZombie reports true.
                    if (SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies.Count < zll.maxZombies && zll.LaunchRandomZombie())
                    {
                        this.playAudio(audioSource);
                    }

                    break;
                case spawnTypes.prop:
                    {
                        this.playAudio(audioSource);
                        zll.launchProp();
                    }

                    break;
                case spawnTypes.bomb:
                    {
                        this.playAudio(audioSource);
                        zll.launchBomb();
                    }

                    break;
                case spawnTypes.clonePinball:
                    if (zll.maxCloneAmount > 0)
                    {
                        this.playAudio(audioSource);
                        zll.launchPinball();
                    }

                    break;
                default:
                    break;
            }
        }

        public void playAudio(AudioSource audioSource)
        {
            if (this.audioWhenLaunched != null)
            {
                AudioManager.PlayAudio(audioSource, this.audioWhenLaunched);
            }
        }
    }

    [System.Serializable]
    public class ZombieCount
    {
        /// <summary>
        /// Key passed to ZombiePool.Spawn.
        /// </summary>
        public string zombieName;
        public int zombieCount;
        /// <summary>
        /// A value of 0 or below keeps the tier chosen from difficulty in LaunchZombie; only a
        /// positive value overrides it.
        /// </summary>
        public int zombieTier = -1;
    }

    public enum spawnTypes
    {
        nothing,
        zombie,
        coin,
        gem,
        energy,
        health,
        prop,
        bomb,
        clonePinball
    }

    [Header("Spawning")]
    public spawnableItem[] spawnWeightList;
    /// <summary>
    /// OnBallHit spawns nothing until this many hits have been counted.
    /// </summary>
    public int hitsRequiredToSpawn;
    /// <summary>
    /// Health and energy pickups are released at this many per second; Start replaces zero or
    /// negative values with 1 so the 1 / rate interval never divides by zero.
    /// </summary>
    public float spawnRateForItems;
    public Transform spawnPoint;
    public Transform launchAtPosition;
    /// <summary>
    /// While the cooldown timer is above zero, hits still count but nothing spawns.
    /// </summary>
    public float minTimeBetweenSpawns;       //The minimum time between multiple spawns
    private float timer;

    [Header("Clone Ball Launch Parameters")]
    [Range(0, 10)]
    public int cloneLimit;
    public float ballLaunchStrength;

    [Header("Bomb Launch Parameters")]
    public GameObject[] bombPrefabList;
    public float bombLaunchStrength;

    [Header("Prop Launch Parameters")]
    public GameObject[] propPrefabList;
    public float propLaunchStrength;

    [Header("Collective Launch Parameters")]
    public float collectiveLaunchStrength;
    /// <summary>
    /// These remaining budgets are decremented by each spawn; their case in spawnableItem.spawn is
    /// skipped once a budget is zero or below.
    /// </summary>
    public int maxGoldAmount;
    public int maxHealthAmount;
    public int maxEnergyAmount;
    public int maxGemAmount;
    public int maxCloneAmount;

    [Header("Zombie Launch Parameters")]
    public int maxZombies = 30;
    public List<ZombieCount> zombieNames;
    public float waitTimeForStandUp;
    public float zombieLaunchStrength;
    /// <summary>
    /// When set, LaunchRandomZombie still launches, but it neither consumes counts nor returns
    /// true.
    /// </summary>
    public bool isInfinite;

    [Header("ParticleSystems")]
    public ParticleSystem coinParticleSystem;
    public ParticleSystem gemParticleSystem;

    [Header("Objects")]
    public GameObject freeEnergyPrefab;
    public GameObject freeHPPrefab;

    [Header("QuestionMark")]
    public float spinSpeed;
    public ParticleSystem qm_sparkleSystem_zombie;
    public ParticleSystem qm_sparkleSystem_gold;
    public ParticleSystem qm_sparkleSystem_gem;
    public ParticleSystem qm_sparkleSystem_health;
    public ParticleSystem qm_sparkleSystem_energy;
    public ParticleSystem qm_sparkleSystem_clone;
    public Light qm_light;

    public researchType myResearchType = researchType.prop_zombietower;

    private float normalLightRange = 5f;
    private float normalLightIntensity = 2.35f;

    Color normalColor;

    private int totalWeight;
    private int currentHits;
    protected AudioSource m_Audio;

    /// <summary>
    /// Read once from research data in Start and applied when a launched zombie lands.
    /// </summary>
    float bonusZombieHPReduction, bonusPoisonDuration;

    /// <summary>
    /// The total weight is the upper bound of the random pick in OnBallHit. With no weights it is
    /// 0, and only a first entry can be picked.
    /// </summary>
    private void Start()
    {
        this.m_Audio = GetComponent<AudioSource>();
        this.totalWeight = 0;
        bool zombieExist = false;

        foreach (spawnableItem item in this.spawnWeightList)
        {
            this.totalWeight += item.weight;
            if (item.spawnType == spawnTypes.zombie)
            {
                zombieExist = true;
            }
        }

        // Captures the light's inspector colour, range and intensity as the baseline values.
        this.normalColor = this.qm_light.color;
        this.normalLightRange = this.qm_light.range;
        this.normalLightIntensity = this.qm_light.intensity;


        //resetting the questionmark sparkle system max particles
        qm_sparkleSystem_zombie.maxParticles = numZombiesRemaining;
        qm_sparkleSystem_gold.maxParticles = maxGoldAmount;
        qm_sparkleSystem_gem.maxParticles = maxGemAmount;
        qm_sparkleSystem_energy.maxParticles = maxEnergyAmount;
        qm_sparkleSystem_health.maxParticles = maxHealthAmount;
        qm_sparkleSystem_clone.maxParticles = maxCloneAmount; 

        //setting the enabled and disabled sparkle effects
        foreach (spawnableItem item in this.spawnWeightList)
        {
            if (item.weight > 0)
            {
                if (spawnTypes.zombie == item.spawnType)
                {
                    this.qm_sparkleSystem_zombie.gameObject.SetActive(true);
                }
                if (spawnTypes.coin == item.spawnType)
                {
                    this.qm_sparkleSystem_gold.gameObject.SetActive(true);
                }
                if (spawnTypes.gem == item.spawnType)
                {
                    this.qm_sparkleSystem_gem.gameObject.SetActive(true);
                }
                if (spawnTypes.energy == item.spawnType)
                {
                    this.qm_sparkleSystem_energy.gameObject.SetActive(true);
                }
                if (spawnTypes.health == item.spawnType)
                {
                    this.qm_sparkleSystem_health.gameObject.SetActive(true);
                }
                if (spawnTypes.clonePinball == item.spawnType)
                {
                    this.qm_sparkleSystem_clone.gameObject.SetActive(true);
                }


            }
        }

        if (this.spawnRateForItems <= 0)
        {
            this.spawnRateForItems = 1f;
        }

        // The research value is a percentage, so 10 becomes a 0.1 fraction of max HP.
        bonusZombieHPReduction = Singleton<ResearchPool>.Instance.getFloat(researchType.prop_zombietower, upgradeType.zombietower_decreasehp) / 100f;
        bonusPoisonDuration = Singleton<ResearchPool>.Instance.getFloat(researchType.prop_zombietower, upgradeType.zombietower_poisonduration);
    }

    /// <summary>
    /// Runs one cooldown counted down per frame. It starts only when minTimeBetweenSpawns is
    /// positive, so otherwise the timer stays at 0 and never blocks.
    /// </summary>
    IEnumerator timerCoroutine()
    {
        this.timer = this.minTimeBetweenSpawns;
        while (this.timer > 0)
        {
            this.timer -= Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// currentHits is reset only in LaunchZombie, so after the threshold is reached, outcomes other
    /// than a zombie keep it met, and only the cooldown limits later spawns.
    /// </summary>
    public virtual void OnBallHit(Collider ball, Vector3 position)
    {
        this.currentHits++;

        if (this.currentHits >= this.hitsRequiredToSpawn && this.timer <= 0)
        {
            // A cumulative-weight pick. With weights 3, 1 and 6 (total 10), a roll of 4.2 passes
            // the running sums 3 and 4 and lands in the third entry, whose sum is 10.
            float spawn = UnityEngine.Random.Range(0f, (float)this.totalWeight);
            float weightSoFar = 0;

            //add count for research completion
            Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.researchSaveData.Find(rdata => rdata.rType == this.myResearchType).increaseAmount(1, Singleton<ResearchPool>.Instance.getConditionUpgradeArray(this.myResearchType));

            foreach (spawnableItem item in this.spawnWeightList)
            {
                weightSoFar += item.weight;
                if (spawn <= weightSoFar)
                {
                    item.spawn(this, this.m_Audio);

                    // The cooldown starts after the item is processed, even if its budget check
                    // skipped the spawn.
                    if (this.minTimeBetweenSpawns > 0)
                    {
                        this.StartCoroutine(this.timerCoroutine());
                    }

                    break;
                }
            }
        }
    }

    /// <summary>
    /// Awards the gold directly through PickRewardInBattle; the particle burst is only visual.
    /// Without a coin particle system, neither the reward nor the budget change happens.
    /// </summary>
    public void spawnCoins(int minCount, int maxCount)
    {
        if (this.coinParticleSystem == null)
        {
            return;
        }

        // Clears leftover particles so the new burst shows exactly the awarded amount.
        this.coinParticleSystem.Clear();

        // The integer Random.Range excludes its upper bound, hence maxCount + 1. A range of 2 to 5
        // yields 2, 3, 4 or 5.
        int randomNumber = UnityEngine.Random.Range(minCount, maxCount + 1);

        // A single burst at time 0 emits one particle per coin. The count is cast to short.
        this.coinParticleSystem.emission.SetBursts(new ParticleSystem.Burst[] { new ParticleSystem.Burst(0f, (short)randomNumber) });

        this.coinParticleSystem.Play();

        Singleton<GlobalGameController>.Instance.CurrentPlayer.PickRewardInBattle(new Reward(ItemType.gold, randomNumber));
        this.maxGoldAmount -= randomNumber;
        this.qm_sparkleSystem_gold.maxParticles = this.maxGoldAmount;
    }

    /// <summary>
    /// Works the same way as spawnCoins but for gems and the gem budget.
    /// </summary>
    public void spawnGems(int minCount, int maxCount)
    {
        if (this.gemParticleSystem == null)
        {
            return;
        }

        this.gemParticleSystem.Clear();

        int randomNumber = UnityEngine.Random.Range(minCount, maxCount + 1);

        this.gemParticleSystem.emission.SetBursts(new ParticleSystem.Burst[] { new ParticleSystem.Burst(0f, (short)randomNumber) });
        this.gemParticleSystem.Play();

        Singleton<GlobalGameController>.Instance.CurrentPlayer.PickRewardInBattle(new Reward(ItemType.gems, randomNumber));
        this.maxGemAmount -= randomNumber;
        this.qm_sparkleSystem_gem.maxParticles = this.maxGemAmount;

    }

    /// <summary>
    /// Releases the rolled number of health pickups over several frames, one per 1 /
    /// spawnRateForItems seconds, and the first one at once. At a rate of 4, five pickups go out at
    /// about 0, 0.25, 0.5, 0.75 and 1.0 seconds.
    /// </summary>
    public IEnumerator spawnHealth(int minCount, int maxCount)
    {
        if (this.freeHPPrefab == null)
        {
            yield break;
        }

        int randomNumber = UnityEngine.Random.Range(minCount, maxCount + 1);
        // Clamped so that a negative roll spawns nothing and never raises the budget.
        int spawnCount = Mathf.Max(randomNumber, 0);

        float timer = 0;

        while (randomNumber > 0)
        {
            if (timer <= 0)
            {
                GameObject healthObject = Instantiate(this.freeHPPrefab, spawnPoint.position, Quaternion.identity);

                this.launchRigidbody(healthObject.GetComponent<Rigidbody>(), this.collectiveLaunchStrength);
                randomNumber--;

                timer = 1 / this.spawnRateForItems;
            }
            else
            {
                timer -= Time.deltaTime;
            }

            yield return null;
        }

        // The budget is reduced only after the last pickup is launched. A second coroutine started
        // before then sees the old budget.
        this.maxHealthAmount -= spawnCount;
        this.qm_sparkleSystem_health.maxParticles = this.maxHealthAmount;
    }

    /// <summary>
    /// Mirrors spawnHealth for energy pickups and the energy budget.
    /// </summary>
    public IEnumerator spawnEnergy(int minCount, int maxCount)
    {
        if (this.freeEnergyPrefab == null)
        {
            yield break;
        }

        int randomNumber = UnityEngine.Random.Range(minCount, maxCount + 1);
        int spawnCount = Mathf.Max(randomNumber, 0);

        float timer = 0;

        while (randomNumber > 0)
        {
            if (timer <= 0)
            {
                GameObject energyObject = Instantiate(this.freeEnergyPrefab, spawnPoint.position, Quaternion.identity);

                this.launchRigidbody(energyObject.GetComponent<Rigidbody>(), this.collectiveLaunchStrength);
                randomNumber--;

                timer = 1 / this.spawnRateForItems;
            }
            else
            {
                timer -= Time.deltaTime;
            }

            yield return null;
        }

        this.maxEnergyAmount -= spawnCount;
        this.qm_sparkleSystem_energy.maxParticles = this.maxEnergyAmount;
    }

    /// <summary>
    /// Takes a random prop from the battle's object pool and places it halfway between spawnPoint
    /// and launchAtPosition before launching it.
    /// </summary>
    public void launchProp()
    {
        int randomNumber = UnityEngine.Random.Range(0, this.propPrefabList.Length);
        GameObject propObject = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(this.propPrefabList[randomNumber],
            (spawnPoint.position + launchAtPosition.position) / 2, Quaternion.identity);

        this.launchRigidbody(propObject.GetComponent<Rigidbody>(), this.propLaunchStrength);
    }

    /// <summary>
    /// The bomb is activated and owned by the current hero so that its hits are attributed to the
    /// hero. Rotation is frozen so the bomb flies without spinning.
    /// </summary>
    public void launchBomb()
    {
        int randomNumber = UnityEngine.Random.Range(0, this.bombPrefabList.Length);
        GameObject bombObject = Instantiate(this.bombPrefabList[randomNumber], spawnPoint.position, Quaternion.identity);

        bombObject.GetComponent<DropBomb>().SetActive(true);
        bombObject.GetComponent<DropBomb>().SetOwner(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);
        bombObject.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotation;

        this.launchRigidbody(bombObject.GetComponent<Rigidbody>(), this.bombLaunchStrength);
    }

    public void launchPinball()
    {
        // When the main ball already has more clones than cloneLimit, 15 to 25 coins are given
        // instead. That goes through spawnCoins, so it uses the gold budget and leaves the clone
        // budget alone.
        if (SingleInstance<BattleController>.Instance.MainBall.CloneBallList.Count > this.cloneLimit)
        {
            this.spawnCoins(15, 25);
            return;
        }

        GameObject pinballObject = SingleInstance<BattleController>.Instance.MainBall.CloneBall().gameObject;
        // Clears all constraints on the clone so it can move freely, then moves it to spawnPoint.
        pinballObject.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
        pinballObject.transform.position = spawnPoint.position;

        this.launchRigidbody(pinballObject.GetComponent<Rigidbody>(), this.ballLaunchStrength);
        this.maxCloneAmount--;
        this.qm_sparkleSystem_clone.maxParticles = maxCloneAmount;

    }

    /// <summary>
    /// The direction is not normalized, so the impulse grows with the distance between the two
    /// points. With the points 3 units apart and a strength of 2, the impulse magnitude is 6.
    /// </summary>
    public void launchRigidbody(Rigidbody rb, float strength)
    {
        Vector3 initLaunchDir = launchAtPosition.position - spawnPoint.position;
        rb.AddForce(initLaunchDir * strength, ForceMode.Impulse);
    }

    /// <summary>
    /// Sums the counts still in zombieNames. Start uses it for the zombie sparkle cap, and
    /// LaunchRandomZombie recomputes it after each launch.
    /// </summary>
    public int numZombiesRemaining
    {
        get
        {
            int sum = 0;

            foreach (var zombie in this.zombieNames)
            {
                sum += zombie.zombieCount;
            }

            return sum;
        }
    }

    public bool LaunchRandomZombie()
    {
        // With an empty list, Range(0, 0) returns 0, and the check below rejects it so nothing
        // launches.
        int randomNumber = UnityEngine.Random.Range(0, this.zombieNames.Count);

        if (randomNumber < this.zombieNames.Count)
        {
            StartCoroutine(this.LaunchZombie(this.zombieNames[randomNumber].zombieName, this.zombieNames[randomNumber].zombieTier));

            if (!this.isInfinite)
            {
                // An entry is removed when its count reaches zero, so later picks choose only
                // among zombies that remain.
                this.zombieNames[randomNumber].zombieCount--;

                if (this.zombieNames[randomNumber].zombieCount <= 0)
                {
                    this.zombieNames.RemoveAt(randomNumber);
                }

                this.qm_sparkleSystem_zombie.maxParticles = this.numZombiesRemaining;

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Resets the hit counter, spawns and registers the zombie, aims it at the ship, and launches
    /// it. It waits waitTimeForStandUp seconds before the stand-up animation, then waits a further
    /// fixed interval before grounding the zombie and restoring its rigidbody constraints.
    /// </summary>
    public IEnumerator LaunchZombie(string zombieName, int overrideTier)
    {
        this.currentHits = 0;

        // Difficulties other than normal use tier 2. A positive zombieTier overrides this, and the
        // default of -1 keeps the difficulty-based tier.
        int tier = (SingleInstance<BattleController>.Instance.CurrentDifficulty != LevelDifficulty.normal) ? 2 : 1;

        if (overrideTier > 0)
        {
            tier = overrideTier;
        }

        // Tier 1 on normal difficulty and 2 on any other; a positive overrideTier replaces either.
        GameObject zombieGo = Singleton<ZombiePool>.Instance.Spawn(zombieName, spawnPoint.position, Quaternion.identity, null, 1, tier);

        SingleInstance<BattleController>.Instance.CurrentStage.AddZombie(zombieGo);

        // Stage id, activation and attack target go through ExecuteEvents, so they reach every
        // component on the zombie that implements those interfaces.
        ExecuteEvents.Execute<ILevelID>(zombieGo, null, (x, y) => x.LevelID = SingleInstance<BattleController>.Instance.CurrentStageId);
        ExecuteEvents.Execute<IActive>(zombieGo, null, (x, y) => x.SetActive(true));
        ExecuteEvents.Execute<IAttackable>(zombieGo, null, (x, y) => x.SetAttackTarget(SingleInstance<BattleController>.Instance.ShipStim.gameObject));

        // The rigidbody is freed so that the impulse below can move the zombie.
        zombieGo.GetComponent<CharacterPhysics>().FreeRigidboy();

        Vector3 launchDirection = (launchAtPosition.position - spawnPoint.position);
        // Adding a large downward component tilts the zombie almost straight down for its flight.
        zombieGo.transform.rotation = Quaternion.LookRotation(launchDirection + Vector3.down * 100f);
        // Normalized here, unlike in launchRigidbody, so the zombie's impulse equals
        // zombieLaunchStrength whatever the spawn-to-target distance.
        launchDirection.Normalize();
        zombieGo.GetComponent<Rigidbody>().AddForce(launchDirection * zombieLaunchStrength, ForceMode.Impulse);

        // BlowIntoAir receives OnZombieLandOnGround as the landing callback, which applies the
        // research bonuses.
        ExecuteEvents.Execute<IFaintable>(zombieGo, null, (x, y) => x.BlowIntoAir(this.waitTimeForStandUp, true, this.OnZombieLandOnGround));

        yield return new WaitForSeconds(this.waitTimeForStandUp);

        ExecuteEvents.Execute<CharacterAnim>(zombieGo, null, (x, y) => x.OnAnimStandUp());

        yield return new WaitForSeconds(1.167f);

        // Sets the height to zero while keeping x and z, putting the zombie on the ground plane
        // before it is constrained again.
        zombieGo.transform.position -= new Vector3(0, zombieGo.transform.position.y, 0);

        zombieGo.GetComponent<CharacterPhysics>().ConstraintRigidbody();
    }

    /// <summary>
    /// Applies the research bonuses on landing: damage equal to a fraction of max HP, then a poison
    /// effect. Each applies only if its research value is positive.
    /// </summary>
    private void OnZombieLandOnGround(GameObject zombie, CharacterPhysics characterPhysics)
    {
        if (this.bonusZombieHPReduction > 0)
        {
            IHealth health = zombie.GetComponent<IHealth>();

            if (health != null)
            {
                // Rounded up, so any positive fraction deals at least 1. With MaxHP 95 and a
                // fraction of 0.1, 9.5 becomes 10.
                int damage = Mathf.CeilToInt(health.MaxHP * this.bonusZombieHPReduction);
                ExecuteEvents.Execute<IOnAppyDamage>(zombie, null, (x, y) => x.OnApplyDamage(new CalculatedDamageData(damage, Relation.none, false), true));
            }
        }

        if (this.bonusPoisonDuration > 0 && ExecuteEvents.CanHandleEvent<IEffectable>(zombie))
        {
            // The poison effect is skipped when the pool returns no effect.
            BattleEffect effect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.poisoned, null);

            if (effect != null)
            {
                effect.param.SetDuration(this.bonusPoisonDuration);
                ExecuteEvents.Execute<IEffectable>(zombie, null, (x, y) => x.Add(effect, false));
            }
        }
    }
}
