/*
 * An ooze zombie that, each frame while not interrupted, spits an ooze projectile when it is tier
 * 2 or higher and off cooldown, and otherwise drops an ooze patch once it has moved far enough
 * from its last drop. Patches come from the battle's object pool, are parented to the current
 * stage, and get a lifetime and an owner. They are tracked in oozeList, which is also passed to
 * each projectile's Init and is cleared on disable.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class ZombieOozeSpellCaster : BasicCharacterSpellCaster 
{
    public enum SpellID
    {
        Summon = 0, SpitPlug = 1
    }

    public GameObject summonOozePrefab;
    public GameObject spitOozePrefab;

    /// <summary>
    /// Local-space offset turned into world space by TransformDirection; the default drops the
    /// patch one unit behind the zombie.
    /// </summary>
    public Vector3 summonPosOffset = new Vector3(0, 0, -1f);
    /// <summary>
    /// Spawn height of the projectile, also used as the launch height in the force calculation.
    /// </summary>
    public Vector3 mousePosOffset = new Vector3(0, 2f, 0);

    public float minDistanceBetweenCastSpell = 1.5f;

    public Vector3 oozeTargetPos;

    public float oozeDuration = 90f;

    public AudioClip throwSound;
    public AudioClip sfx_projImpact;

    protected List<IGroundSurface> oozeList;
    /// <summary>
    /// Starts at the world origin, so the first Summon needs the zombie at least
    /// minDistanceBetweenCastSpell away from it.
    /// </summary>
    protected Vector3 lastCastSpellPosition;

    protected IEvolvable evolvable;
    protected AudioSource m_Audio;

    protected override void Awake() 
    {
        base.Awake();
        oozeList = new List<IGroundSurface>();
        evolvable = GetComponent<IEvolvable>();
        m_Audio = GetComponent<AudioSource>();

    }

    void OnDisable() 
    {
        if (oozeList != null)
        {
            oozeList.Clear();
        }
    }

    void Update()
    {
        if (IsInterrupted)
        {
            return;
        }

        // Spitting takes priority. Summon has no time gate, so it fires on any frame once the
        // zombie has moved 1.5 units.
        if (CanCastSpell((int)SpellID.SpitPlug))
        {
            StartCastSpell((int)SpellID.SpitPlug);
        }
        else if (CanCastSpell((int)SpellID.Summon))
        {
            StartCastSpell((int)SpellID.Summon);    
        }
    }

    public override bool CanCastSpell(int spellID)
    {

        if (spellID == (int)SpellID.Summon)
        {
            // Squared lengths are compared, which avoids a square root; the default threshold is
            // 2.25.
            if ((transform.position - lastCastSpellPosition).sqrMagnitude < minDistanceBetweenCastSpell * minDistanceBetweenCastSpell)
            {
                return false;
            }
            return true;
        }
        else if (spellID == (int)SpellID.SpitPlug)
        {
            // Spitting needs tier 2 or higher and an expired cooldown from the base class.
            if (evolvable.Tier < 2 || InCoolDown)
            {
                return false;
            }
            return true;
        }

        return false;
    }

    public override void StartCastSpell(int spellID)
    {
        // The literals 0 and 1 match Summon and SpitPlug. Summon sets neither isCastingSpell nor
        // the timer.
        if (spellID == 0)
        {
            lastCastSpellPosition = transform.position;

            GenerateOoze(transform.position + transform.TransformDirection(summonPosOffset));
        }
        else if (spellID == 1)
        {
            lastCastSpellTIme = Time.time;
            isCastingSpell = true;
            SpitOoze();
        }

        // Both spells finish at once, so casting never spans frames.
        FinishCastSpell();
    }

    public void SpitOoze()
    {
        GameObject go = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(spitOozePrefab, transform.position + mousePosOffset, Quaternion.identity, SingleInstance<BattleController>.Instance.CurrentStage.transform);

        // The target is random in a rectangle relative to the stage: x from -5 to 5 and z from -30
        // to -5.
        oozeTargetPos = SingleInstance<BattleController>.Instance.CurrentStage.transform.position + new Vector3(UnityEngine.Random.Range(-5f, 5f), 0f, UnityEngine.Random.Range(-30f, -5f));

        // Draws again until the target is at least one unit away, measured in 3D, from the zombie.
        while((oozeTargetPos - transform.position).magnitude < 1f) 
        {
            oozeTargetPos = SingleInstance<BattleController>.Instance.CurrentStage.transform.position + new Vector3(UnityEngine.Random.Range(-5f, 5f), 0f, UnityEngine.Random.Range(-30f, -5f));
        }

        AudioManager.PlayAudio(m_Audio, throwSound, false);

        go.GetComponent<OozeProjectileLogic>().Init(summonOozePrefab, characterRef.GetClassInstance(), oozeList, oozeDuration, sfx_projImpact);

        // Dividing by 1.414, about √2, splits the force equally between the horizontal direction
        // and up, a 45-degree launch. Example: a force of 10 gives about 7.07 on each axis.
        float projectileForce = CustomMethods.CalculatgeProjectileForce(0.02f, 45f, 1, mousePosOffset.y, (oozeTargetPos - transform.position).magnitude);

        Vector3 force = (oozeTargetPos - transform.position).normalized * (projectileForce / 1.414f) + Vector3.up * (projectileForce / 1.414f);
        go.GetComponent<Rigidbody>().AddForce(force, ForceMode.Impulse);
    }

    public void GenerateOoze(Vector3 pos)
    {
        if (summonOozePrefab != null)
        {
            // Spawned without a parent, then reparented to the current stage.
            GameObject oozeObj = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(summonOozePrefab, pos, summonOozePrefab.transform.rotation, null);

            if (oozeObj == null)
            {
                return;
            }

            oozeObj.transform.SetParent(SingleInstance<BattleController>.Instance.CurrentStage.transform);

            IGroundSurface ooze = (IGroundSurface)oozeObj.GetComponent<IGroundSurface>();
            // Only objects with an IGroundSurface get a lifetime and an owner and are added to
            // oozeList.
            if (ooze != null)
            {
                ExecuteEvents.Execute<IGroundSurface>(oozeObj, null, (x, y) => x.SetTime(oozeDuration));
                ExecuteEvents.Execute<IHasOwner<Zombie>>(oozeObj, null, (x, y) => x.SetOwner((Zombie)characterRef.GetClassInstance()));

                oozeList.Add(ooze);
            }
        }
    }
}
