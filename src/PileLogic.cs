/*
 * A pillar that starts sunk by pileHeight, is raised level by level by player balls, and is
 * knocked down by heavy balls. At full height a player hit spawns a projectile above it and starts
 * a charging tint, and the next player hit fires it along an arc at the boss or, with
 * randomTarget, at an enemy in range. A heavy hit drops the pile by levelDropStep, ends charging
 * and discards any waiting projectile. At level zero it disables the collider for reviveTime while
 * the gems flash. The coroutines started by OnCollisionEnter share curLevel, projectile,
 * isCharging and isAttacking.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

public class PileLogic : MonoBehaviour
{
    public float pileHeight;
    public int totalLevel;
    /// <summary>
    /// The current height in levels is changed before each rise or fall animation, so hits during
    /// an animation already see the new level.
    /// </summary>
    private int curLevel;
    public int attackRadius = 3;
    public int levelDropStep = 1;
    public int levelLiftStep = 2;
    public float reviveTime = 20;
    public float bossDamagePercentage = 1.5f;
    public bool randomTarget;

    public Vector3 Aim;
    public GameObject auraFx;
    public GameObject rockBrokenFx;
    public GameObject projectileFx;
    public GameObject blastFx;
    public GameObject pileBase;
    public CalculatedDamageData projectileDamage;

    public EffectableObjectColorMod chargingColorMod;
    public EffectableObjectColorMod hitColorMod;
    public EffectableObjectColorMod disabledBaseColorMod;

    [Header ("Flashing")]
    public bool flashWhenDisabled = true;
    public float initialFlashInterval = 0.5f;
    public float flashIntervalDecrementPerSecond = 0.02f;

    [Header("Gems")] public Transform[] gem_halos;
    public Renderer[] gem_renderers;

    public Material gem_mat_on;
    public Material gem_mat_off;

    [Header("SFX")] protected AudioSource m_Audio;
    public AudioClip sfx_rise;
    public AudioClip sfx_sink;
    public AudioClip sfx_ready;
    public AudioClip sfx_shoot;
    public AudioClip sfx_projImpact;

    private bool isCharging = false;
    private bool isAttacking = false;

    /// <summary>
    /// The boss is looked up on each access, so it follows the current stage's boss and can be
    /// null.
    /// </summary>
    private GameObject boss { get { return SingleInstance<BattleController>.Instance.CurrentStage.Boss;  } }

    private Collider myCollider;
    private GameObject projectile;
    private GameObject target;

    private void Awake()
    {
        myCollider = GetComponent<Collider>();
        m_Audio = GetComponent<AudioSource>();
    }

    private void Start()
    {
        if (pileBase != null)
        {
            // Moving the base to the parent keeps it from following the pile as it rises and
            // sinks.
            pileBase.transform.SetParent(transform.parent);
        }

        var pos = transform.position;
        pos.y -= pileHeight;
        // The pile begins fully lowered, matching curLevel 0.
        transform.position = pos;
    }

    private IEnumerator AttackCoroutine()
    {
        if (projectile != null)
        {
            GameObject myProj = projectile;
            // The field is cleared right away, so the next full-height hit spawns a new projectile
            // instead of firing this one again.
            projectile = null;

            if (randomTarget)
            {
                // A one-slot buffer keeps only the first enemy the overlap query reports, not
                // necessarily the nearest.
                Collider[] id = new Collider[1];
                Physics.OverlapSphereNonAlloc(transform.position, attackRadius, id, GlobalSettings.enemyLayer);

                if (id[0] != null)
                {
                    target = id[0].gameObject;
                    Aim = id[0].transform.position;
                }
                else
                {
                    yield break;
                }
            }

            // While this is true, the Charging loop exits at its next check.
            isAttacking = true;

            float totalT = 1;
            float ratio = 0;
            Vector3 orgPos = myProj.transform.position;
            // The control point sits halfway between start and aim, raised 7 units, which arches
            // the flight.
            Vector3 mid = (Aim - orgPos) / 2 + orgPos + Vector3.up * 7f;

            // ratio grows by frame time toward totalT 1, so the flight lasts about one second and
            // its last frame stops just short of ratio 1.
            while (ratio < totalT)
            {
                myProj.transform.position = BezierCurve.GetPoint(orgPos, mid, Aim, ratio);
                ratio += Time.deltaTime;
                yield return null;
            }

            var blastTemp = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(blastFx, myProj.transform.position);

            if (!randomTarget && boss != null)
            {
                target = boss;

                var in_health = target.GetComponent<IHealth>();
                // Example: boss MaxHP 1000 and bossDamagePercentage 1.5 give 1500 damage. The
                // value is written into projectileDamage and stays there for later shots.
                projectileDamage.damage = (int)(in_health.MaxHP * bossDamagePercentage);
            }

            AudioManager.PlayAudio(m_Audio, sfx_projImpact, false);

            ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) => x.OnApplyDamage(projectileDamage));
            ExecuteEvents.Execute<IFaintable>(target, null, (x, y) => x.EnterHitRecovery(1));
            SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(myProj);
            //透過 ExecuteEvents 來呼叫所有Component的function
            //ex 假如生成的target身上有7個script都有IOnAppyDamage 的interface，那ExecuteEvents.Execute<IOnAppyDamage>(target........)
            //會呼叫這7個script的在IOnAppyDamage 所實作的function
            yield return new WaitForSeconds(1);
            SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(blastTemp);
            isAttacking = false;
        }
    }

    private IEnumerator LiftCoroutine()
    {
        if (curLevel >= totalLevel)
        {
            if (projectile != null)
            {
                AudioManager.PlayAudio(m_Audio, sfx_shoot, false);
                StartCoroutine(AttackCoroutine());
            }
            else
            {
                AudioManager.PlayAudio(m_Audio, sfx_ready, false);
                StartCoroutine(Charging());
                projectile = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(projectileFx, transform.position, gameObject.transform);
                projectile.transform.localPosition = new Vector3(0, 3.56f, 0);
            }

            yield break;
        }

        AudioManager.PlayAudio(m_Audio, sfx_rise, false);
        auraFx.GetComponent<ParticleSystem>().Play();

        // Example: totalLevel 5, curLevel 4 and levelLiftStep 2 give a step of 1, so the pile
        // never passes the top level.
        int liftStep = Mathf.Min(totalLevel - curLevel, levelLiftStep);
        curLevel += liftStep;
        float duration = Random.Range(.5f, 1f);
        // times estimates how many frames fit in the random 0.5 to 1 second duration at the
        // current frame time.
        int times = Mathf.FloorToInt(duration / Time.deltaTime);

        for (int i = 0; i < times; i++)
        {
            // Each frame moves pileHeight*liftStep/(totalLevel*times), so the whole rise is
            // pileHeight*liftStep/totalLevel. Example: pileHeight 5, totalLevel 5 and liftStep 2
            // lift the pile 2 units.
            transform.position += Vector3.up * (pileHeight * liftStep / (totalLevel * times));
            yield return null;
        }

        auraFx.GetComponent<ParticleSystem>().Stop();
    }

    private IEnumerator FallCoroutine()
    {
        curLevel -= levelDropStep;
        // Clearing isCharging ends the Charging loop at its next check, so the tint stops when the
        // pile falls.
        isCharging = false;

        AudioManager.PlayAudio(m_Audio, sfx_sink, false);

        if (projectile != null)
        {
            SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(projectile);
            projectile = null;
        }

        auraFx.GetComponent<ParticleSystem>().Stop();

        float duration = Random.Range(.5f, 1f);
        int times = Mathf.FloorToInt(duration / Time.deltaTime);

        for (int i = 0; i < times; i++)
        {
            // The sink mirrors the rise, covering pileHeight*levelDropStep/totalLevel in total.
            transform.position += Vector3.down * (pileHeight * levelDropStep / (totalLevel * times));
            yield return null;
        }

        // Reaching level zero sends the pile into its disabled revive phase.
        if (curLevel <= 0)
        {
            StartCoroutine(Revive());
            yield break;
        }
    }

    IEnumerator HitCoroutine()
    {
        IChangeColorMod changeColorMod = GetComponent<IChangeColorMod>();
        changeColorMod.PushColorChange(hitColorMod);

        yield return new WaitForSeconds(0.2f);

        changeColorMod.RemoveColorChange(hitColorMod.name);
        changeColorMod.ResetColorChange();

    }

    private IEnumerator Revive()
    {
        setGemsOff();
        // With the collider off, balls cannot lift or drop the pile until it revives.
        myCollider.enabled = false;

        if (flashWhenDisabled)
        {
            float timer = 0, flashCounter = 0, flashIncrement = initialFlashInterval;
            int decrementCounter = 0;
            bool flash = false;
            float flashDecrement = flashIntervalDecrementPerSecond;
            while (timer < reviveTime)
            {
                // The gems toggle each time timer passes flashCounter, which then moves ahead by
                // the current interval.
                if (timer > flashCounter)
                {
                    flashCounter += flashIncrement;
                    if (flash)
                    {
                        setGemsOn();
                    }
                    else
                    {
                        setGemsOff();
                    }
                    flash = !flash;
                }

                // The interval shrinks once per elapsed second, starting on the first frame with
                // nonzero time. With 0.5 and 0.02 it is 0.28 just after ten seconds, so the
                // flashing speeds up toward revival.
                if (timer > decrementCounter)
                {
                    decrementCounter++;
                    flashIncrement -= flashDecrement;
                }

                timer += Time.deltaTime;
                yield return null;
            }
        }
        else
        {
            yield return new WaitForSeconds(reviveTime);
        }

        myCollider.enabled = true;
        setGemsOn();
        // Revival always returns the pile to level 0, and the pile is not moved here.
        curLevel = 0;
    }

    private IEnumerator Charging()
    {
        isCharging = true;

        bool showTint = true;

        IChangeColorMod changeColorMod = GetComponent<IChangeColorMod>();

        // The tint is on for 0.4 seconds and off for 0.1 seconds, repeating until an attack starts
        // or a fall clears isCharging.
        while (!isAttacking && isCharging)
        {
            if (showTint)
            {
                changeColorMod.PushColorChange(chargingColorMod);
                yield return new WaitForSeconds(0.4f);
            }
            else
            {
                
                changeColorMod.RemoveColorChange(chargingColorMod.name);
                yield return new WaitForSeconds(0.1f);
            }

            showTint = !showTint;
        }

        changeColorMod.ResetColorChange();

        isCharging = false;
    }

    private void OnCollisionEnter(Collision other)
    {
        if (!other.gameObject.HasLayer(GlobalSettings.ballLayer)) return;


        PinballGameLogic gameObj = other.gameObject.GetComponent<PinballGameLogic>();

        if (gameObj != null)
        {
            // The heavy-ball check comes first, so a heavy ball never lifts the pile even if it is
            // tagged as the player.
            if (gameObj is PinballHeavyZGameLogic)
            {
                rockBrokenFx.GetComponent<ParticleSystem>().Play();

                StartCoroutine(HitCoroutine());

                // A heavy hit at level zero skips the fall and goes straight to the revive phase.
                if (curLevel <= 0)
                {
                    StartCoroutine(Revive());
                }
                else
                {
                    StartCoroutine(FallCoroutine());
                }
            }
            else if (other.gameObject.CompareTag(GlobalSettings.tag_player))
            {
                StartCoroutine(LiftCoroutine());
            }
        }
    }

    private void setGemsOn()
    {
        foreach (Transform item in gem_halos)
        {
            item.gameObject.SetActive(true);
        }
        foreach (Renderer item in gem_renderers)
        {
            item.material = gem_mat_on;
        }
    }
    private void setGemsOff()
    {
        foreach (Transform item in gem_halos)
        {
            item.gameObject.SetActive(false);
        }

        foreach(Renderer item in  gem_renderers)
        {
            item.material = gem_mat_off;
        }
    }
}
