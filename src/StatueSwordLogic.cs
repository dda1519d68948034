/*
 * Charges a statue sword with ball hits and, at the threshold, raises lines of ground swords that
 * damage whatever they meet. OnTriggered counts hits and moves the sword toward its high point
 * through moveSword. Once enough hits land, it either fans out numberOfLines lines by angle or
 * sends one line at the nearest target, then starts moveSwordBack to lower the sword over
 * returnSpeed seconds. Each line is a swordSpawn coroutine that steps across the ground, steering
 * toward nearby targets and calling createSword to configure each spawned sword. isSpawningSwords
 * keeps hits from counting until the return move ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class StatueSwordLogic : MonoBehaviour, IBallHit
{
    /// <summary>
    /// Hits needed per activation; with 1 the first hit fires at once and no charging move runs.
    /// </summary>
    [Range(1, 5)]
    public int hitsNeededToTrigger;
    /// <summary>
    /// Counted only while no sword line is running, that is while currentDuration is at or below
    /// zero.
    /// </summary>
    private int currentHits;

    public ParticleSystem fx_ready;
    public ParticleSystem fx_effect;

    // Animation
    [Header("Animation")]
    public Transform swordAnimationLowPoint;
    public Transform swordAnimationHighPoint;
    public Transform swordTransform;
    /// <summary>
    /// True while moveSword runs; moveSwordBack waits on it before lowering the sword.
    /// </summary>
    private bool isMoving = false;
    /// <summary>
    /// While set, OnTriggered neither fires nor moves the sword.
    /// </summary>
    private bool isMovingBack = false;
    private float curTimer;
    private float timeDest;
    private Vector3 tempStartPosition;
    private Vector3 destinationPosition;
    public bool debugShowGizmos = true;
    /// <summary>
    /// Seconds per charging move, added again for each hit that lands mid-move.
    /// </summary>
    public float changeSpeed = 1;
    /// <summary>
    /// Seconds the sword takes to return to its low point after firing.
    /// </summary>
    public float returnSpeed = 2.5f;

    // Effects
    [Header("Sword Parameters")]
    public GameObject SwordPrefab;
    public GameObject AppearFX;
    public int damage = 1;
    /// <summary>
    /// Targeting scan radius around the spawn point; each line steers using half this radius around
    /// its current step.
    /// </summary>
    public float radius;
    public float thrustTime;
    public float pauseTime;
    public float startDepth;
    private PropChangeColorLogic propChangeColor;

    // Line creation
    public float initialDistOffset;
    /// <summary>
    /// Ground distance between consecutive swords in a line.
    /// </summary>
    public float swordDistInterval;
    /// <summary>
    /// Largest angle in degrees a line may turn toward a target at one step.
    /// </summary>
    public float maxSwordAngleChange;
    /// <summary>
    /// A line stops at this distance from its start or when its maxDuration budget runs out,
    /// whichever comes first.
    /// </summary>
    public float maxDistance;
    public float maxDuration;
    /// <summary>
    /// Positive while a line is running; OnTriggered counts no hits while it is positive.
    /// </summary>
    private float currentDuration;
    /// <summary>
    /// Seconds between swords in a line, also deducted from the line's time budget for each sword.
    /// </summary>
    public float swordDelay;

    /// <summary>
    /// Multipliers on the hero's element and physical damage attributes, added to the base damage
    /// in createSword.
    /// </summary>
    public float elementScaling;
    public float physicalScaling;
    public LayerMask damagableLayer;
    public GameObject fx_hit;

    // Spawning
    [Header("Toggles")]
    public bool spawnSwordFromTransform;
    public Transform swordSpawnPoint;
    /// <summary>
    /// Selects a fixed fan of lines instead of a single line aimed at the nearest target.
    /// </summary>
    public bool spawnSwordsViaAngle;
    /// <summary>
    /// Total fan width in degrees, centred on the statue's forward direction.
    /// </summary>
    public float angle;
    public bool rightToLeft;
    [Range(3, 7)]
    public int numberOfLines;
    public float delayBetweenLines;
    private float delayTimer;

    /// <summary>
    /// Scan buffer shared by the targeted spawn and every running line; each scan overwrites it and
    /// sees at most 50 colliders.
    /// </summary>
    private Collider[] colliderInRange;

    /// <summary>
    /// Set when the swords fire and cleared when the return move ends; OnTriggered ignores hits
    /// while it is set.
    /// </summary>
    private bool isSpawningSwords;

    // Create knockback
    public bool knocksZombiesIntoAir;
    public float knockupStrength;
    public float airDuration;

    private float bonusDamage;
    private float instantKillChance; 

    // SFX
    [Header("SFX")]
    public AudioSource m_Audio;
    public AudioSource s_Audio;
    public AudioClip sfx_charge;
    public AudioClip sfx_triggered;


    private void Awake() {
        // Research stores these as percentages: dividing by 100 turns 25 into 0.25, which
        // createSword uses as a 1.25 damage factor.
        bonusDamage = Singleton<ResearchPool>.Instance.getFloat(researchType.prop_statue_sword, upgradeType.statue_sword_damage) / 100;
        instantKillChance = Singleton<ResearchPool>.Instance.getFloat(researchType.prop_statue_sword, upgradeType.statue_sword_instantkill) / 100;

        propChangeColor = GetComponentInChildren<PropChangeColorLogic>();
    }

    // Use this for initialization
    void Start()
    {
        // Sized once and reused by every overlap scan.
        colliderInRange = new Collider[50];

        if (!spawnSwordFromTransform || swordSpawnPoint == null)
        {
            swordSpawnPoint = transform;
        }
        
        // Vector3.Slerp treats both points as vectors from the world origin, turning between their
        // directions and blending their lengths; with 0 hits this gives the low point.
        swordTransform.position = Vector3.Slerp(swordAnimationLowPoint.position, swordAnimationHighPoint.position, (float)currentHits / Mathf.Max(1, hitsNeededToTrigger - 1));
    }



    /// <summary>
    /// Sends a single line toward the closest collider found within radius of the spawn point; if
    /// nothing is in range, no line starts, although the activation still runs its return move.
    /// </summary>
    private void beginTargetedSwordSpawn()
    {
        int numberOfObjectInRange = Physics.OverlapSphereNonAlloc(swordSpawnPoint.transform.position, radius, colliderInRange, damagableLayer);
        if (numberOfObjectInRange > 0)
        {
            // pick a target
            Collider vic = colliderInRange[0];
            for (int i = 0; i < numberOfObjectInRange; i++)
            {
                Vector3 magv = colliderInRange[i].transform.position - swordSpawnPoint.transform.position;
                // Keeps the nearer collider; on a tie the earlier one stays.
                if (magv.magnitude < (vic.transform.position - swordSpawnPoint.transform.position).magnitude)
                {
                    vic = colliderInRange[i];
                }
            }

            Vector3 direction = vic.transform.position - swordSpawnPoint.transform.position;
            // Flattened onto the ground plane so the line runs level.
            direction = new Vector3(direction.x, 0, direction.z);
            StartCoroutine(swordSpawn(direction));
        }
    }

    private IEnumerator beginAngularSwordSpawn()
    {
        // Even spacing across the fan: angle 90 with 3 lines gives steps of 45, so yaws of -45, 0
        // and 45 degrees, taken in reverse order when rightToLeft is set.
        float angleIncrement = angle / (numberOfLines - 1);

        float curIncrement = 0;
        for (int i = 0; i < numberOfLines; i++)
        {
            Vector3 direction;
            if (rightToLeft)
            {
                direction = Quaternion.Euler(new Vector3(0, angle / 2 - curIncrement, 0)) * transform.forward;
            }
            else
            {
                direction = Quaternion.Euler(new Vector3(0, -angle / 2 + curIncrement, 0)) * transform.forward;

            }
            direction = new Vector3(direction.x, 0, direction.z);
            // Each line runs in its own coroutine, so lines overlap in time; delayBetweenLines
            // only staggers their starts.
            StartCoroutine(swordSpawn(direction));

            curIncrement += angleIncrement;
            yield return new WaitForSeconds(delayBetweenLines);
        }
    }

    /// <summary>
    /// Walks one line from the spawn point, placing a sword every swordDistInterval units and every
    /// swordDelay seconds until maxDistance or the maxDuration budget is reached. With maxDuration
    /// 1 and swordDelay 0.25 the budget allows four swords. With offset 1, interval 2 and
    /// maxDistance 8, a straight line fits the same four swords at distances 1, 3, 5 and 7.
    /// </summary>
    private IEnumerator swordSpawn(Vector3 direction)
    {
        direction.Normalize();

        // The spawn point's height is dropped, so every sword in the line is placed at height
        // zero.
        Vector3 myPosition = new Vector3(swordSpawnPoint.transform.position.x, 0, swordSpawnPoint.transform.position.z);
        Vector3 currentPosition = myPosition + direction * initialDistOffset;

        // Each line keeps its own time budget; currentDuration only marks that lines are running,
        // until the first of them ends.
        float lineDuration = maxDuration;
        currentDuration = maxDuration;
        while ((currentPosition - myPosition).magnitude < maxDistance && lineDuration > 0)
        {
            // steer toward the target closest to the current direction
            int numberOfObjectInRange = Physics.OverlapSphereNonAlloc(currentPosition, radius / 2, colliderInRange, damagableLayer);
            if (numberOfObjectInRange > 0)
            {
                Collider target = colliderInRange[0];
                float minAngle = 360;
                for (int i = 0; i < numberOfObjectInRange; i++)
                {
                    target = colliderInRange[i];
                    // Target position with its vertical part removed, measured from the current
                    // step; only targets within maxSwordAngleChange of the current heading count.
                    float dirAngle = Vector3.Angle(direction, (target.transform.position - Vector3.Project(target.transform.position, Vector3.up)) - currentPosition);
                    if (dirAngle < maxSwordAngleChange && dirAngle < minAngle)
                    {
                        minAngle = dirAngle;
                        // The heading changes inside the loop, so later targets are compared
                        // against the updated direction.
                        direction = (target.transform.position - Vector3.Project(target.transform.position, Vector3.up)) - currentPosition;
                        direction.Normalize();
                    }
                }
            }

            createSword(currentPosition, direction);
            currentPosition += direction * swordDistInterval;

            lineDuration -= (swordDelay);
            yield return new WaitForSeconds(swordDelay);
        }
        // Once this is zero, OnTriggered's hit counting resumes.
        currentDuration = 0;
    }

    /// <summary>
    /// Spawns one ground sword and copies this statue's settings onto it; initialize runs last,
    /// after every field is filled.
    /// </summary>
    private void createSword(Vector3 position, Vector3 direction)
    {
        GameObject sword = Instantiate(SwordPrefab);
        sword.transform.position = position;
        sword.transform.rotation = Quaternion.LookRotation(direction, Vector3.up);
        SwordFromGroundLogic swordLogic = sword.GetComponent<SwordFromGroundLogic>();
        swordLogic.AppearFX = AppearFX;

        swordLogic.thrustTime = thrustTime;
        swordLogic.pauseTime = pauseTime;
        swordLogic.startDepth = startDepth;
        // Damage = (base + physicalScaling × hero damage + elementScaling × hero element damage) ×
        // (1 + bonus), truncated to int. Base 1, physicalScaling 0.5, hero damage 10, no element
        // and bonus 0.2 give 6 × 1.2 = 7.2, so 7. Hero values are read per sword.
        swordLogic.damage = (int) ( (damage + (physicalScaling * Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.Attribute_Damage.CurrentValue) + (elementScaling * Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.Attribute_ElementDamage.CurrentValue))
            * (1 + bonusDamage));
        swordLogic.damagableLayer = damagableLayer;
        swordLogic.fx_hit = fx_hit;

        swordLogic.knocksZombiesIntoAir = knocksZombiesIntoAir;
        swordLogic.knockupStrength = knockupStrength;
        swordLogic.airDuration = airDuration;

        swordLogic.instantKillChance = instantKillChance;

        swordLogic.initialize();

    }

    /// <summary>
    /// Moves the sword from its current position to the hit-based point over timeDest seconds, then
    /// sets the exact target once the timer passes it; OnTriggered can stretch timeDest and move
    /// the target while this runs.
    /// </summary>
    IEnumerator moveSword() {
        isMoving = true;
        curTimer = 0;
        timeDest = changeSpeed;
        tempStartPosition = swordTransform.position;
        // With 3 hits needed, one hit aims halfway along the arc and two hits reach the high
        // point.
        destinationPosition = Vector3.Slerp(swordAnimationLowPoint.position, swordAnimationHighPoint.position, (float)currentHits / Mathf.Max(1, hitsNeededToTrigger - 1));

        while (curTimer < timeDest)
        {
            curTimer += Time.deltaTime;
            swordTransform.position = Vector3.Slerp(tempStartPosition, destinationPosition, curTimer / timeDest);
            yield return null;
        }
        isMoving = false;
        swordTransform.position = destinationPosition;
    }

    /// <summary>
    /// Waits for the charging move to end, then lowers the sword from the high point to the low
    /// point over rduration seconds and reopens the statue to hits.
    /// </summary>
    IEnumerator moveSwordBack(float rduration)
    {
        isMovingBack = true;

        while (isMoving)
        {
            yield return null;
        }

        AudioManager.PlayAudio(s_Audio, sfx_triggered, true);

        OnTriggered();

        float maxDuration = rduration;

        while (rduration > 0)
        {
            rduration -= Time.deltaTime;
            swordTransform.position = Vector3.Slerp(swordAnimationLowPoint.position, swordAnimationHighPoint.position, rduration / maxDuration);
            currentHits = 0;
            yield return null;
        }

        isMovingBack = false;
        // Clearing this is what lets OnTriggered count hits again.
        isSpawningSwords = false;

        AudioManager.Stop(s_Audio);

        // Shows the activated colour once the sword is back down.
        propChangeColor.ShowActivateState();
    }

    /// <summary>
    /// Counts one hit and either advances the charging move or, at the threshold, fires the swords.
    /// Nothing happens while isSpawningSwords is set, and a hit is counted only when no line is
    /// running.
    /// </summary>
    public void OnTriggered()
    {
        if (isSpawningSwords) {
            return;
        }

        if (currentDuration <= 0)
        {
            currentHits++;
        }
        if (!isMovingBack)
        {
            if (currentHits >= hitsNeededToTrigger)
            {
                AudioManager.PlayAudio(s_Audio, sfx_triggered, true);
                fx_effect.Clear();
                fx_effect.Play();

                // Adds one to the statue sword's research progress in the current save, using the
                // pool's condition table for that research type.
                Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.researchSaveData.Find(rdata => rdata.rType == researchType.prop_statue_sword).increaseAmount(1, Singleton<ResearchPool>.Instance.getConditionUpgradeArray(researchType.prop_statue_sword));

                if (spawnSwordsViaAngle)
                {
                    StartCoroutine(beginAngularSwordSpawn());
                }
                else
                {
                    beginTargetedSwordSpawn();
                }

                // Set after the spawns start and before the return move, so hits during the whole
                // activation are ignored.
                isSpawningSwords = true;
                propChangeColor.ShowNormalState();
                currentHits = 0;
                StartCoroutine(moveSwordBack(returnSpeed));
            }
            else
            {
                AudioManager.PlayAudio(m_Audio, sfx_charge, false);

                if (isMoving) // If rotating, add more to the target
                {
                    if (currentHits < hitsNeededToTrigger)
                    {
                        // Mid-move, both the timer and the target time grow by changeSpeed,
                        // keeping the original start. With changeSpeed 1 and 0.4 s elapsed, the
                        // timer becomes 1.4 of 2.0, and the remaining 0.6 s carries the sword to
                        // the new point.
                        curTimer += changeSpeed;
                        timeDest += changeSpeed;
                    }
                    // Retargets here use a straight-line point between the two ends, while
                    // moveSword computes its starting target along the Slerp arc.
                    destinationPosition = Vector3.Lerp(swordAnimationLowPoint.position, swordAnimationHighPoint.position, (float)currentHits / Mathf.Max(1, hitsNeededToTrigger - 1));
                }
                else
                {
                    // A fresh move begins from the sword's current position.
                    curTimer = changeSpeed;
                    tempStartPosition = swordTransform.position;
                    destinationPosition = Vector3.Lerp(swordAnimationLowPoint.position, swordAnimationHighPoint.position, (float)currentHits / Mathf.Max(1, hitsNeededToTrigger - 1));
                    StartCoroutine(moveSword());
                }
            }
        }
    }

    public void OnBallHit(Collider ball, Vector3 position)
    {
        // Every ball hit takes the same path as OnTriggered.
        OnTriggered();
    }


    void OnDrawGizmos()
    {
        // Editor preview, drawn only while not playing: fan lines of length maxDistance when
        // angles are used, otherwise spheres for the target radius (green) and the maximum line
        // distance (red).
        if (debugShowGizmos && !Application.isPlaying)
        {
            if (spawnSwordFromTransform && swordSpawnPoint != null)
            {
                if (spawnSwordsViaAngle)
                {
                    // The fan is always drawn left to right; because it is symmetric about
                    // forward, it shows the same directions as when rightToLeft is set.
                    float angleIncrement = angle / (numberOfLines - 1);

                    float curIncrement = 0;
                    for (int i = 0; i < numberOfLines; i++)
                    {
                        Vector3 direction;
                        direction = Quaternion.Euler(new Vector3(0, -angle / 2 + curIncrement, 0)) * transform.forward;
                        direction = new Vector3(direction.x, 0, direction.z);
                        direction.Normalize();

                        Gizmos.color = Color.red;
                        Gizmos.DrawLine(swordSpawnPoint.position, swordSpawnPoint.position + (direction * maxDistance));

                        curIncrement += angleIncrement;
                    }
                }
                else
                {
                    // Draw a green translucent sphere - spawn radius
                    Gizmos.color = new Color(0, 1, 0, .25F);
                    Gizmos.DrawSphere(swordSpawnPoint.transform.position, radius);

                    // Draw a green wire sphere - spawn radius
                    Gizmos.color = Color.green;
                    Gizmos.DrawWireSphere(swordSpawnPoint.transform.position, radius);

                    // Draw a red translucent sphere - max sword distance radius
                    Gizmos.color = new Color(1, 0, 0, .25F);
                    Gizmos.DrawSphere(swordSpawnPoint.transform.position, maxDistance);

                    // Draw a red wire sphere - max sword distance radius
                    Gizmos.color = Color.red;
                    Gizmos.DrawWireSphere(swordSpawnPoint.transform.position, maxDistance);
                }
            }
            else
            {
                // Without a spawn point the preview centres on this transform, matching the
                // fallback in Start.
                if (spawnSwordsViaAngle)
                {
                    float angleIncrement = angle / (numberOfLines - 1);

                    float curIncrement = 0;
                    for (int i = 0; i < numberOfLines; i++)
                    {
                        Vector3 direction;
                        direction = Quaternion.Euler(new Vector3(0, -angle / 2 + curIncrement, 0)) * transform.forward;
                        direction = new Vector3(direction.x, 0, direction.z);
                        direction.Normalize();

                        Gizmos.color = Color.red;
                        Gizmos.DrawLine(transform.position, transform.position + (direction * maxDistance));

                        curIncrement += angleIncrement;
                    }
                }
                else
                {
                    // Draw a green translucent sphere - spawn radius
                    Gizmos.color = new Color(0, 1, 0, .25F);
                    Gizmos.DrawSphere(transform.position, radius);

                    // Draw a green wire sphere - spawn radius
                    Gizmos.color = Color.green;
                    Gizmos.DrawWireSphere(transform.position, radius);

                    // Draw a red translucent sphere - max sword distance radius
                    Gizmos.color = new Color(1, 0, 0, .25F);
                    Gizmos.DrawSphere(transform.position, maxDistance);

                    // Draw a red wire sphere - max sword distance radius
                    Gizmos.color = Color.red;
                    Gizmos.DrawWireSphere(transform.position, maxDistance);
                }

            }
        }
    }
}
