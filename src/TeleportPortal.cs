/*
 * Acts as one end of a linked pair of pinball portals. The entry portal pulls the ball in and
 * hides it. Meanwhile its partner waits, plays its exit animation, eases the ball out and launches
 * it along its own forward direction at exitVelocity. OnBallEnter drives this sequence, and
 * Activate and Deactivate bracket it: they turn the trigger collider off and on, recolour the
 * diamond and toggle the halo, while isExecuting blocks new entries. Both ends track the ball in
 * currentBall, which CannonLogic_OnSwitchedBall replaces when the player switches balls. A portal
 * can instead start a random mini stage or leave one, and research values set how many zombies are
 * shocked and how much gold each spit grants.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class TeleportPortal : MonoBehaviour
{
    /// <summary>
    /// If this is left empty, CheckTargetPortal pairs it with the first other unpaired portal it
    /// finds.
    /// </summary>
    public TeleportPortal targetPortal;
    public Transform spawnPoint;

    public Renderer diamond;
    public GameObject gemHalo;

    public AudioClip sfx_suck;
    public AudioClip sfx_split;

    public Collider triggerCollider;

    [Header("MiniStage")]
    public MiniStage[] targetMiniStages;
    public bool enterMiniStage;
    public bool exitMiniStage;

    /// <summary>
    /// Counts mini stage entries; once it reaches enterMiniStageAmount, the portal destroys itself
    /// after a suck.
    /// </summary>
    int totalEnterMiniStageTimes = 0;

    [Header("Research")]
    public BattleEffect.BasicParam effect_shock_param;
    public GameObject thunderParticle;
    public ParticleSystem goldParticles;
    int shockAmount = 0;
    int goldAmount = 0;

	AudioSource m_Audio;

    public bool onlySuckInMainBall = true;
    public float suckBallTime = 0.4f;
    public float suckBallSmooth = 5f;
    public float exitTime = 0.1f;
    public float exitVelocity = 25f;
    public float teleportTime = 2f;
    public float teleportSpitAnimTime = 1.8f;
    public float ballExitPortalTime = 0.5f;

    public Color normalColor = Color.white;
    public Color activatedColor = Color.yellow;

    /// <summary>
    /// The ball has this scale while hidden and while it emerges from the exit.
    /// </summary>
    public Vector3 suckedBallScale = new Vector3(0.7f, 0.7f, 0.7f);

    Animator anim;

    public int enterMiniStageAmount = 1;

    public void SetExitVelocity(float v)
    {
        exitVelocity = v;
    }

    public Animator Anim
    {
        get
        {
            return anim;
        }
    }

    public int ID
    {
        get
        {
            return portalID;
        }
        set
        {
            portalID = value;
        }
    }

    public Vector3 SpawnBallPosition
    {
        get
        {
            // This returns the portal's own position, not spawnPoint.
            spawnBallPosition = transform.position;
            return spawnBallPosition;
        }
    }

    public Vector3 PortalNormal
    {
        get
        {
            // The portal's forward axis in world space, used as the launch direction.
            return transform.TransformDirection(Vector3.forward);
        }
    }

    /// <summary>
    /// isExecuting spans Activate to Deactivate, isSucking covers the suck wait, and
    /// isWaitingForSpit lasts from the start of a spit until the ball reappears.
    /// </summary>
    bool isExecuting = false;
    bool isSucking = false;
    bool isWaitingForSpit = false;

    int portalID;

    Vector3 spawnBallPosition;
    Vector3 currentBallScale;
    PinballPhysicalLogic currentBall;

    Coroutine suckBallCoroutine;
    Coroutine spitBallCoroutine;

    void OnEnable()
    {
        CannonLogic.OnSwitchedBall += CannonLogic_OnSwitchedBall;
    }

    void OnDisable()
    {
        CannonLogic.OnSwitchedBall -= CannonLogic_OnSwitchedBall;
        // Stopping the sequences and resetting state means a re-enabled portal starts out idle.
        StopAllCoroutines();
        Deactivate();
    }

    void Start()
    {
		anim = transform.GetComponentInChildren<Animator>();
		m_Audio = GetComponent<AudioSource>();
        if (spawnPoint == null)
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM))
            {
                Debug.LogError("Disable this teleport. Spawn point is not assigned");
            }

            // Disabling also stops TeleportTrigger from forwarding balls, because it checks
            // enabled.
            enabled = false;
        }

        shockAmount = Singleton<ResearchPool>.Instance.getInteger(researchType.prop_teleportbox, upgradeType.teleportbox_shock);
        goldAmount = Singleton<ResearchPool>.Instance.getInteger(researchType.prop_teleportbox, upgradeType.teleportbox_energycoins);
        // The particle cap matches the coin count so that one burst can show every coin.
        goldParticles.maxParticles = goldAmount;

       Deactivate();
    }

    void Update()
    {
        if (isExecuting && isSucking && currentBall != null)
        {
            // This eases exponentially: each frame covers a suckBallSmooth * deltaTime share of
            // the remaining gap, about 8% at 5 and 60 fps.
            currentBall.transform.position = Vector3.Lerp(currentBall.transform.position, spawnPoint.position, suckBallSmooth * Time.deltaTime);
            currentBall.transform.localScale = Vector3.Lerp(currentBall.transform.localScale, suckedBallScale, suckBallSmooth * Time.deltaTime);
        }
    }

    public void Activate()
    {
        // Repeat calls do nothing, so currentBallScale is only captured on the first activation
        // and can be restored after a ball switch.
        if (!isExecuting)
        {
            isExecuting = true;

            if (triggerCollider != null)
            {
                // The collider stays off while busy, so the ball being handled can't trigger a new
                // entry.
                triggerCollider.enabled = false;
            }

            if (diamond != null)
            {
                diamond.material.SetColor("_EmissiveColor", activatedColor);
            }

            if (currentBall != null)
            {
                currentBallScale = currentBall.transform.localScale;
            }

            if(gemHalo!=null)
            {
                gemHalo.SetActive(true);
            }
        }
    }

    public void Deactivate()
    {
        isExecuting = false;
        currentBall = null;
        isSucking = false;
        isWaitingForSpit = false;
        // This only drops the handles; any coroutine that is running keeps going.
        suckBallCoroutine = null;
        spitBallCoroutine = null;
        if (triggerCollider != null)
        {
            triggerCollider.enabled = true;
        }

        if (diamond != null)
        {
            diamond.material.SetColor("_EmissiveColor", normalColor);
        }

        if (gemHalo != null)
        {
            gemHalo.SetActive(false);
        }
    }

    void CheckTargetPortal()
    {
        if (targetPortal == null)
        {
            // Pairing is mutual and first-come, so with an odd number of unpaired portals one is
            // left without a partner and logs an error on entry.
            TeleportPortal[] portals = FindObjectsOfType<TeleportPortal>();
            foreach (var portal in portals)
            {
                if (portal != this && portal.targetPortal == null)
                {
                    this.targetPortal = portal;
                    targetPortal.targetPortal = this;
                    break;
                }
            }
        }
    }

    public void OnBallEnter(PinballPhysicalLogic ball)
    {
        CheckTargetPortal();
        // Pairing is checked before the busy test, so a portal gets linked on its first use.
        if (isExecuting)
        {
            return;
        }
        if (targetPortal == null)
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM))
            {
                Debug.LogError("Failed to process teleport. There is not a target portal conneted to this one.");
            }
            return;
        }
        SuckBall(ball);
        // The suck and the spit start in the same frame on different portals, and their timers run
        // independently.
        targetPortal.SpitBall(ball);
    }

    public void SuckBall(PinballPhysicalLogic ball)
    {
        currentBall = ball;
        Activate();

        // Each suck adds one to the teleport box research progress in the current save.
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.researchSaveData.Find(rdata => rdata.rType == researchType.prop_teleportbox)
        .increaseAmount(1, Singleton<ResearchPool>.Instance.getConditionUpgradeArray(researchType.prop_teleportbox));

        suckBallCoroutine = StartCoroutine(SuckBallCoroutine(currentBall));
    }

    IEnumerator SuckBallCoroutine(PinballPhysicalLogic pinballPhysic)
    {
        // The reload and skill buttons stay hidden until the spit finishes or the mini stage exit
        // path below shows them again.
        SingleInstance<BattleUILogic>.Instance.battleButtonReload.forceHidden = true;
		SingleInstance<BattleUILogic>.Instance.battleButtonSkill.forceHidden = true;

		if (anim != null)
		{
			anim.Play("In");
		}

		if (m_Audio != null) {
			AudioManager.PlayAudio (m_Audio, sfx_suck);
		}

        pinballPhysic.PausePhysic();

        shockZombies();

        isSucking = true;
        // During this wait, Update pulls the ball toward spawnPoint.
        yield return new WaitForSeconds(suckBallTime);

        // enterMiniStage is checked first, so it wins if both flags are set.
        if (enterMiniStage)
        {
            
            // With an empty targetMiniStages, no stage starts and the counter stays the same.
            if (targetMiniStages.Length > 0)
            {
                MiniStage targetStage = CustomMethods.GetRandomItemFromArray(targetMiniStages);
                BattleController.Instance.EnterMiniStage(targetStage);
                totalEnterMiniStageTimes++;
            }
        }

        else if (exitMiniStage)
        {
            // The exit path hands the ball back to BattleController and ends early, skipping the
            // hiding and the destroy check.
            currentBall = null;
            isSucking = false;
            SingleInstance<BattleUILogic>.Instance.battleButtonReload.forceHidden = false;
            SingleInstance<BattleUILogic>.Instance.battleButtonSkill.forceHidden = false;
            SingleInstance<BattleController>.Instance.ExitMiniStage();
            SingleInstance<BattleController>.Instance.RetrieveBall(pinballPhysic.GetComponent<PinballGameLogic>(), true, true);
            yield break;
        }

        isSucking = false;
        // If the player switched balls during the suck, currentBall is the new ball, which the
        // switch handler has already hidden; the old ball was unpaused and rescaled there.
        if (pinballPhysic == currentBall)
        {
            pinballPhysic.transform.localScale = suckedBallScale;
            pinballPhysic.gameObject.SetActive(false);
        }

        // When the partner points to another portal, this one resets and reopens at once instead
        // of waiting for the spit to finish.
        if (targetPortal != null && targetPortal.targetPortal != this)
        {
            Deactivate();
            if (anim != null)
            {
                anim.Play("OpenAfterIn");
            }
        }

        // With enterMiniStageAmount 1, the first mini stage entry destroys this portal; with 0,
        // every suck destroys it.
        if (totalEnterMiniStageTimes>= enterMiniStageAmount)
        {
            Destroy(gameObject);
        }
    }

    public void SpitBall(PinballPhysicalLogic ball)
    {
        currentBall = ball;
        Activate();
        spitBallCoroutine = StartCoroutine(SpitBallCoroutine());
    }

    IEnumerator SpitBallCoroutine()
    {
        isWaitingForSpit = true;

        if (anim != null)
        {
            anim.Play("Close");
        }

        // With the defaults, the ball reappears 2 + 1.8 + 0.4 = 4.2 seconds after the spit starts.
        yield return new WaitForSeconds(teleportTime);

        if (anim != null)
        {
            anim.Play("Out");
        }

		if (m_Audio != null) {
			AudioManager.PlayAudio (m_Audio, sfx_split);
		}

        yield return new WaitForSeconds(teleportSpitAnimTime);

        if (targetPortal != null && targetPortal.Anim != null)
        {
            targetPortal.Anim.Play("OpenAfterIn");
        }

        yield return new WaitForSeconds(0.4f);

        isWaitingForSpit = false;

        if (currentBall != null)
        {
            currentBall.gameObject.SetActive(true);
            currentBall.transform.localScale = suckedBallScale;
            currentBall.transform.position = spawnPoint.position;
            // The ball stays paused so the ease-out below controls its position alone.
            currentBall.PausePhysic();
        }

        


        // As timer counts down, Lerp moves the ball from spawnPoint (timer/exitTime = 1) to 0.6
        // units in front (0); an exitTime of 0.1 at 60 fps takes about six frames.
        float timer = exitTime;
        Vector3 endPos = spawnPoint.position + transform.forward * 0.6f;
        yield return new WaitUntil(() =>
        {

            if (timer > 0 && currentBall != null)
            {
                timer -= Time.deltaTime;
                currentBall.transform.position = Vector3.Lerp(endPos, spawnPoint.position, timer / exitTime);
                return false;
            }

            return true;
        });


        spawnCoins();

        shockZombies();

        if (currentBall != null)
        {
            currentBall.transform.position = endPos;
            currentBall.UnpausePhysic();
            // The launch speed is always exitVelocity, whatever speed the ball entered with.
            currentBall.MyRigidBody.velocity = exitVelocity * PortalNormal;
            currentBall.ApplyBallPhysicalAttributes(false);
        }

        // Waiting gives the ball time to clear the portal before Deactivate turns the trigger
        // collider back on.
        yield return new WaitForSeconds(ballExitPortalTime);

        Deactivate();
        SingleInstance<BattleUILogic>.Instance.battleButtonReload.forceHidden = false;
        SingleInstance<BattleUILogic>.Instance.battleButtonSkill.forceHidden = false;

        // Both ends are reset here, because the entry portal stays active while this spit runs.
        if (targetPortal != null)
        {
            targetPortal.Deactivate();
        }
    }

    void CannonLogic_OnSwitchedBall(GameObject ball)
    {
        // Only matters during a teleport. The old ball gets its scale back and is unpaused if it
        // was being sucked in. The new ball is hidden and paused, so the new ball is the one that
        // comes out of the exit.
        if (isExecuting)
        {
            if (isSucking && currentBall != null)
            {
                currentBall.transform.localScale = currentBallScale;
                currentBall.UnpausePhysic();
            }

            currentBall = ball.GetComponent<PinballPhysicalLogic>();

            if (isSucking || isWaitingForSpit)
            {
                currentBall.PausePhysic();
                currentBall.transform.localScale = suckedBallScale;
                currentBall.gameObject.SetActive(false);
            }
        }
    }

    void OnDrawGizmos()
    {
        if (targetPortal != null)
        {
            Gizmos.DrawLine(transform.position + Vector3.up * 0.5f, targetPortal.transform.position + Vector3.up * 0.5f);
        }
    }

    void shockZombies()
    {
        if(shockAmount <= 0)
        {
            return;
        }
        BattleController.Instance.gameObjectPool.Spawn(thunderParticle, diamond.transform.position);

        // Working on a copy lets picks be removed without changing the stage's list; for example,
        // a shockAmount of 3 with 2 alive zombies shocks both.
        List<GameObject> zombies = new List<GameObject>(BattleController.Instance.CurrentStage.alivedZombies);

        int count = 0;
        if(shockAmount > zombies.Count)
        {
            count = zombies.Count;
        }else
        {
            count = shockAmount;
        }

        for(int i = 0; i < count; i++)
        {
            GameObject zombie = popRandom(zombies);

            BattleController.Instance.gameObjectPool.Spawn(thunderParticle, zombie.transform.position);


            // Every picked zombie gets the particle, but only those handling IEffectable receive
            // the shock effect.
            if (ExecuteEvents.CanHandleEvent<IEffectable>(zombie))
            {

                BattleEffect effect_shock = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.shock);
                if (effect_shock != null)
                {
                    effect_shock.param = effect_shock_param;
                    ExecuteEvents.Execute<IEffectable>(zombie, null,
                        (x, y) => { x.Add(effect_shock, false); }
                        );
                }     

            }
        }
    }

    /// <summary>
    /// Picks without replacement, so no zombie is chosen twice in one call; returns null for an
    /// empty list.
    /// </summary>
    GameObject popRandom(List<GameObject> list)
    {
        if(list.Count>0)
        {
            int index = Random.Range(0, list.Count);
            GameObject picked = list[index];
            list.RemoveAt(index);
            return picked;
        }
        return null;
    }

    void spawnCoins()
    {
        if (goldAmount <= 0)
        {
            return;
        }

        ParticleSystem.Burst[] bursts = new ParticleSystem.Burst[1];
        // Emits all the coins in one burst at time zero, then credits the same amount as a gold
        // reward.
        bursts[0] = new ParticleSystem.Burst(0.0f, (short)goldAmount);
        goldParticles.emission.SetBursts(bursts);
        goldParticles.Play();

        Singleton<GlobalGameController>.Instance.CurrentPlayer.PickRewardInBattle(new Reward(ItemType.gold, goldAmount));
    }
}
