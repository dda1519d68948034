/*
 * A tent that captures the player's non-clone pinball, holds it hidden, then spits it out of
 * spitPoint and may add a disco clone ball. CircusTentTrigger calls SuckPinball, and
 * SuckPinballCoroutine then moves the ball in, waits keepBallDuration while dropping energy items,
 * and hands over to SpitSuckedBallCoroutine. While a ball is held, m_suckedBall is set, the reload
 * and skill buttons are hidden and a hero-switch callback is registered. Switching heroes
 * mid-capture cancels everything and retrieves the new hero's ball. Research levels raise the
 * energy drop amount and the number of disco balls allowed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(DropItemLogic))]
public class CircusTent : MonoBehaviour, IBallHit
{
    public CircusTentTrigger suckBallTrigger;
    public Transform spitPoint;

    [Header("Suck Pinball")]
    public float keepBallDuration = 1.6f;
    public float suckBallDuration = 0.1f;

    [Header("Spit Pinball")]
    public float spitPinballDuration = 0.1f;
    public float spitPinballAcceleration = 30f;

    /// <summary>
    /// Every disco ball this tent has spawned, including any that were later disabled or destroyed.
    /// </summary>
    private List<PinballPhysicalLogic> cloneList = new List<PinballPhysicalLogic>();

    private Animator anim;
    private int anim_hash_bounce;
    private int anim_hash_suck;
    private PinballPhysicalLogic m_suckedBall;
    private PinballPhysicalLogic m_discoBall;
    private DropItemLogic dropItemLogic;
    public bool CanSuckPinball
    {
        get { return m_suckedBall == null; }
    }

    private int energyDropAmount = 1;
    private int ballAmount = 1;
    /// <summary>
    /// True while fewer than ballAmount disco balls exist or are active. For example, with
    /// ballAmount 2, two spawned balls with one inactive give a count of 1, so another may spawn.
    /// </summary>
    private bool CanSpawnDiscoball
    {
        get
        {
            int currentBallCount = 0;
            for (int i = 0; i < cloneList.Count; i ++)
            {
                if (cloneList[i] != null && cloneList[i].gameObject.activeInHierarchy)
                {
                    currentBallCount++;
                }
            }

            return cloneList.Count < ballAmount || currentBallCount < ballAmount;
        }
    }

    void Awake()
    {
        anim = GetComponentInChildren<Animator>();
        dropItemLogic = GetComponent<DropItemLogic>();
        anim_hash_bounce = Animator.StringToHash("Bounce");
        anim_hash_suck = Animator.StringToHash("Suck");
        suckBallTrigger.tent = this;

        // Both values start at 1 and grow by one per research level.
        energyDropAmount = 1 + Singleton<ResearchPool>.Instance.getInteger(researchType.prop_circustent, upgradeType.circustent_energy);
        ballAmount = 1 + Singleton<ResearchPool>.Instance.getInteger(researchType.prop_circustent, upgradeType.circustent_ballamount);

        if (dropItemLogic.dropItemOnDeathList.Count > 0)
        {
            DropItemInfo dropItemInfo = dropItemLogic.dropItemOnDeathList[0];
            // Reads, changes and writes back the first drop entry, so the new amount reaches the
            // list even if DropItemInfo is a value type.
            dropItemInfo.dropAmount = energyDropAmount;
            dropItemLogic.dropItemOnDeathList[0] = dropItemInfo;
        }
    }

    void OnEnable()
    {
        // A suck cut short by disabling resumes by spitting the held ball back out; otherwise a
        // leftover ball is cleared.
        if (m_suckedBall != null && HeroSequence.OnSwitchedHeroCallbackList.Contains(HeroSequence_OnSwitchedHero))
        {
            StartCoroutine(SpitSuckedBallCoroutine());
        }
        else
        {
            m_suckedBall = null;
        }
    }

    void OnDisable()
    {
        HeroSequence.OnSwitchedHero -= HeroSequence_OnSwitchedHero;
    }

    public void SuckPinball(PinballPhysicalLogic _pinballPhysic)
    {
        m_suckedBall = _pinballPhysic;
        // Restarts the suck clip from time 0.
        anim.Play(anim_hash_suck, -1, 0.0f);

        ////increase research data and upgrade
        Player player = Singleton<GlobalGameController>.Instance.CurrentPlayer;
        researchMetaData data = player.currentSave.upData.researchSaveData.Find(rdata => rdata.rType == researchType.prop_circustent);
        // Adds one use toward the circus tent research progress.
        data.increaseAmount(1, Singleton<ResearchPool>.Instance.getConditionUpgradeArray(researchType.prop_circustent));

        StartCoroutine(SuckPinballCoroutine(m_suckedBall.transform.position));
    }

    IEnumerator SuckPinballCoroutine(Vector3 startPosition)
    {
        SingleInstance<BattleUILogic>.Instance.battleButtonReload.forceHidden = true;
        SingleInstance<BattleUILogic>.Instance.battleButtonSkill.forceHidden = true;

        m_suckedBall.PausePhysic();

        HeroSequence.OnSwitchedHeroCallbackList.Add(HeroSequence_OnSwitchedHero);
        float timer = 0.0f;
        // The ball is drawn to half its height above the tent's origin.
        Vector3 endPosition = transform.position + Vector3.up * m_suckedBall.transform.localScale.y * 0.5f;

        // WaitUntil evaluates this once per frame, so timer advances by frame time and the lerp
        // reaches t = 1 after suckBallDuration seconds.
        yield return new WaitUntil(() =>
        {
            if (timer < suckBallDuration)
            {
                timer += Time.deltaTime;
                m_suckedBall.transform.position = Vector3.Lerp(startPosition, endPosition, timer / suckBallDuration);
                return false;
            }

            return true;
        });

        m_suckedBall.gameObject.SetActive(false);

        timer = keepBallDuration;
        float lastDropItemTime = Time.time;
        yield return new WaitUntil(() => {

            if (timer > 0.0f)
            {
                timer -= Time.deltaTime;
                // Energy drops take the place of a disco ball. They come only when no disco slot
                // is free, at most once per 0.25 seconds, so a 1.6 second hold gives about six
                // drops.
                if (!CanSpawnDiscoball && Time.time - lastDropItemTime > 0.25f)
                {
                    lastDropItemTime = Time.time;
                    dropItemLogic.DropItemOnDeath();
                }
                return false;
            }

            return true;
        });

        StartCoroutine(SpitSuckedBallCoroutine());
    }

    IEnumerator SpitSuckedBallCoroutine()
    {
        if (m_suckedBall == null)
        {
            yield break;
        }

        m_suckedBall.gameObject.SetActive(true);
         yield return StartCoroutine(SpitBallCoroutine(m_suckedBall));
        HeroSequence.OnSwitchedHeroCallbackList.Remove(HeroSequence_OnSwitchedHero);
        SingleInstance<BattleUILogic>.Instance.battleButtonReload.forceHidden = false;
        SingleInstance<BattleUILogic>.Instance.battleButtonSkill.forceHidden = false;
        // If a disco slot is free, a new disco ball follows 0.15 seconds after the captured ball
        // leaves.
        if (CanSpawnDiscoball)
        {
            yield return new WaitForSeconds(0.15f);
            StartCoroutine(SpitDiscoPinballCoroutine());
        }
        
        // m_suckedBall is cleared one second after the spit, so CanSuckPinball stays false until
        // then.
        yield return new WaitForSeconds(1.0f);
        m_suckedBall  = null;
    }

    IEnumerator SpitDiscoPinballCoroutine()
    {
        // The disco ball is a clone owned by the current hero and not tied to the main ball; if
        // the pool returns null, nothing is spawned.
        SpawnPinballParam spawnBallParam = new SpawnPinballParam()
        {
            name = "dance",
            position = transform.position,
            isClone = true,
            symbiosisWithMainball = false,
            owner = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero,
            onGround = false,
        };
        GameObject discoBallGo = Singleton<PinballPool>.Instance.Spawn(spawnBallParam);
        if (discoBallGo != null)
        {
            m_discoBall = discoBallGo.GetComponent<PinballPhysicalLogic>();
            // Recorded before spitting so that CanSpawnDiscoball counts it at once.
            cloneList.Add(m_discoBall);
            m_discoBall.PausePhysic();
            yield return StartCoroutine(SpitBallCoroutine(m_discoBall));
        }
        
        yield return 0;
    }

    IEnumerator SpitBallCoroutine(PinballPhysicalLogic pinball)
    {
        // Starts half a ball height above the current position and lerps to spitPoint, then snaps
        // there exactly before physics resumes.
        Vector3 startPosition = pinball.transform.position + Vector3.up * pinball.transform.localScale.y * 0.5f;
        pinball.PausePhysic();
        float timer = 0.0f;
        yield return new WaitUntil(() =>
        {
            if (timer < spitPinballDuration)
            {
                timer += Time.deltaTime;
                pinball.transform.position = Vector3.Lerp(startPosition, spitPoint.position, timer / spitPinballDuration);
                return false;
            }

            return true;
        });
        pinball.transform.position = spitPoint.position;
        pinball.UnpausePhysic();
        //bugfix: undying ball
        pinball.OnShoot();
        // ForceMode.Acceleration ignores mass, so every ball gets the same push along the tent's
        // forward axis.
        pinball.MyRigidBody.AddForce(transform.forward * spitPinballAcceleration, ForceMode.Acceleration);
    }

    void HeroSequence_OnSwitchedHero(Hero hero)
    {
        // Clearing m_suckedBall first makes a later OnEnable skip the spit. StopAllCoroutines ends
        // any suck or spit in progress, and the new hero's ball is retrieved.
        if (m_suckedBall != null)
        {
            HeroSequence.OnSwitchedHero -= HeroSequence_OnSwitchedHero;
            m_suckedBall = null;
            StopAllCoroutines();
            SingleInstance<BattleController>.Instance.RetrieveBall(hero.MyGameObject.GetComponent<HeroLogic>().MyBall, true, true);
            SingleInstance<BattleUILogic>.Instance.battleButtonReload.forceHidden = false;
            SingleInstance<BattleUILogic>.Instance.battleButtonSkill.forceHidden = false;
        }
    }

    public void OnBallHit(Collider ball, Vector3 position)
    {
        // The tent bounces only while it holds no ball.
        if(m_suckedBall == null)
            anim.Play(anim_hash_bounce, -1, 0.0f);
    }
}
