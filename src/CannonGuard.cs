/*
 * Turret that repeatedly finds an enemy in range, turns toward it and lobs a pooled bomb at it,
 * then waits attackInterval while still tracking. MainCoroutine, started on enable, runs the
 * cycle: SearchEnemies picks a target, RotateToTarget is called each frame until aligned, and
 * ShootBullet spawns and launches each bomb. After ActivateExtraProjectiles, each volley adds
 * extra silent bombs aimed at other zombies near the main target; enemy deaths counted through a
 * static event raise the extra count up to a cap, and disabling resets it and unsubscribes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class CannonGuard : MonoBehaviour {
    [Header ("Attack")]
    public float attackInterval = 4;
    public int attackRange = 10;
    public float aimmingRotationSmooth = 10;
    public float overrideElementMulToDamage = 0.5f;
    public float overrideAttackMulToDamage = 0.5f;

    [Header ("Extra Target")]
    public int extraProjectiles_maxAmount = 6;
    public int extraProjectiles_initAmount = 2;
    public int extraProjectiles_killedEnemyAmountToProjectile;

    [Header ("Cache")]
    public GameObject bomb_prefab;
    public Transform shootPoint;
    public LayerMask attackableLayer;

    public bool canAddSpecialEffect;

    Vector3 rotation = Vector3.up;
    GameObject attackTarget;

    CalculatedDamageData calculateDamage;

    /// <summary>
    /// Sized to 3 in Start, so each search sees at most three colliders.
    /// </summary>
    Collider[] targetHeap;
    Animator anim;

    bool extraProjectiles_activated = false;
    int extraProjectiles_amount;
    int extraProjectiles_killedEnemyAmount;
    List<GameObject> extraProjectiles_tempTargetList;

    [Header ("SFX")]
    public AudioClip sfx_shoot;
    AudioSource m_Audio;

    void Start() {
        m_Audio = GetComponent<AudioSource> ();

        if (bomb_prefab == null) {
            if (DebugLogUtility.CanDisplayLog (DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM)) {
                Debug.LogError ("Error: The bomb prefab of cannon guard is not set up. Disable this script automatically.");
            }
            this.enabled = false;
            return;
        }

        targetHeap = new Collider[3];
        anim = GetComponentInChildren<Animator> ();
    }

    void OnEnable () {
        StartCoroutine(MainCoroutine());
    }

    void OnDisable () {
        extraProjectiles_activated = false;
        extraProjectiles_amount = 0;
        extraProjectiles_killedEnemyAmount = 0;
        DamagableLogic.OnDamagableObjectDie -= DamagableZombieLogic_OnDamagableObjectDie;
    }

    public void ActivateExtraProjectiles () {
        extraProjectiles_activated = true;
        extraProjectiles_amount = extraProjectiles_initAmount;
        extraProjectiles_killedEnemyAmount = 0;
        DamagableLogic.OnDamagableObjectDie += DamagableZombieLogic_OnDamagableObjectDie;
    }

    void DamagableZombieLogic_OnDamagableObjectDie (DamagableLogic sender) {
        // Stops counting once the cap is reached; with killedEnemyAmountToProjectile at 3, every
        // third enemy death adds one extra bomb.
        if (extraProjectiles_amount >= extraProjectiles_maxAmount) return;

        if (CustomMethods.HasLayer (sender.gameObject, GlobalSettings.enemyLayer)) {
            extraProjectiles_killedEnemyAmount++;
            if (extraProjectiles_killedEnemyAmount >= extraProjectiles_killedEnemyAmountToProjectile) {
                extraProjectiles_killedEnemyAmount = 0;
                extraProjectiles_amount++;
            }
        }
    }

    IEnumerator MainCoroutine() {
        // Waits one frame before the first search.
        yield return null;

		float timer = 0;
		float searchingTimer = 0;

        bool shootSuccessfully = false;
        while (true) {
			shootSuccessfully = false;
            SearchEnemies (out attackTarget);

            // Exits without shooting if the target disappears or is deactivated before the cannon
            // is aligned; the cooldown then follows anyway.
            while (attackTarget != null && attackTarget.activeSelf && !shootSuccessfully) {
                if (RotateToTarget (attackTarget)) {
                    shootSuccessfully = true;

                    Vector3 destination = attackTarget.transform.position;
                    ShootBullet (destination, true);

                    if (extraProjectiles_amount > 0) {
                        int requiredProjectiles = extraProjectiles_amount;
                        LevelLogic currentLevel = SingleInstance<BattleController>.Instance.CurrentStage;
                        // Compared with a squared distance, so nearby means within 6 units
                        // horizontally.
                        int extraBombDistanceCheck = 36;

                        if (extraProjectiles_tempTargetList == null) {
                            extraProjectiles_tempTargetList = new List<GameObject> (extraProjectiles_maxAmount);
                        } else {
                            extraProjectiles_tempTargetList.Clear ();
                        }

                        for (int i = 0; i < currentLevel.alivedZombies.Count; ++i) {
                            // The main target already has the main bomb.
                            if (currentLevel.alivedZombies[i] == attackTarget) {
                                continue;
                            }

                            float sqrDistance = CustomMethods.GetSquaredHorizontalDistance (currentLevel.alivedZombies[i].transform.position, destination);
                            if (sqrDistance < extraBombDistanceCheck) {
                                extraProjectiles_tempTargetList.Add (currentLevel.alivedZombies[i]);
                            }
                        }

                        int currentTargetIndex = 0;
                        // Each nearby zombie gets at most one extra bomb: with 4 extra bombs and 2
                        // nearby zombies, 2 go to them in shuffled order and 2 go to random points
                        // around the main destination.
                        int conpletedProjectiles = extraProjectiles_tempTargetList.Count;
                        CustomMethods.ShuffleList (extraProjectiles_tempTargetList);
                        for (int i = 0; i < requiredProjectiles; ++i) {
                            GameObject currentTarget = null;
                            if (currentTargetIndex < conpletedProjectiles && conpletedProjectiles > 0) {
                                currentTarget = extraProjectiles_tempTargetList[currentTargetIndex];
                                currentTargetIndex++;
                            }
                            Vector3 bombDestination = destination;
                            if (currentTarget != null) {
                                bombDestination = currentTarget.transform.position;
                                // Aimed at ground height, y = 0.
                                bombDestination.y = 0;
                            } else {
                                // With no target left, a random horizontal point near the main
                                // destination is used, with 4 passed as its spread.
                                bombDestination = CustomMethods.RandomHorizontalPointInsideUnit (destination, 4f);
                            }

                            ShootBullet (bombDestination, false);
                        }
                    }

                    // A delay equal to one frame's length in seconds.
                    yield return new WaitForSeconds (1 * Time.deltaTime);
                }

				// Yields every frame while turning, so the rotation advances once per frame.
				yield return null;
            }

			// Cooldown: the WaitUntil predicate runs each frame, counting timer down from
			// attackInterval, re-searching every 0.5 seconds and keeping the cannon turned toward
			// the current target.
			timer = attackInterval;
			yield return new WaitUntil (() => {
				if (timer > 0) {
					timer -= Time.deltaTime;
					// searchingTimer persists across cycles and starts at 0, so the first cooldown
					// frame searches right away.
					searchingTimer -= Time.deltaTime;
					if (searchingTimer <= 0) {
						searchingTimer = 0.5f;
	                    SearchEnemies (out attackTarget);
					}
					if (attackTarget != null) {
						RotateToTarget (attackTarget);
					}
					return false;
				}
				return true;
			});
        }
    }

    void SearchEnemies(out GameObject target) {
        target = null;
        // Returns how many colliders of attackableLayer overlap the attackRange sphere, capped by
        // targetHeap's length.
        int count = Physics.OverlapSphereNonAlloc (transform.position, attackRange, targetHeap, attackableLayer);

        for (int i = 0; i < count; ++i) {
            GameObject targetCandidate = targetHeap[i].gameObject;
            IHealth health = targetCandidate.GetComponent<IHealth> ();
            IEffectable effectable = targetCandidate.GetComponent<IEffectable> ();

            // Prefers a living target that can take effects and is not yet poisoned, which is the
            // effect the bombs carry when canAddSpecialEffect is set.
            if (health != null && !health.IsDead && effectable != null && effectable.GetEffect(BattleEffectName.poisoned) == null) {
                target = targetCandidate;
                break;
            }
        }

        // Falls back to the first hit collider even if it is dead or poisoned; with no hits,
        // target stays null.
        if (target == null && count > 0) {
            target = targetHeap [0].gameObject;
        }
    }

    bool RotateToTarget (GameObject target) {
        Vector3 rotation = target.transform.position - transform.position;
        // Flattened to the horizontal plane so the cannon only yaws.
        rotation.y = 0;
        // Each frame Lerp moves a fraction aimmingRotationSmooth * deltaTime of the way, e.g. 10 *
        // 0.02 = 0.2; Lerp clamps that fraction to 1.
        transform.rotation = Quaternion.Lerp (
            transform.rotation,
            Quaternion.LookRotation (rotation, Vector3.up),
            aimmingRotationSmooth * Time.deltaTime);
        // Counts as aimed only within 0.1 degrees.
        return Vector3.Angle (transform.forward, rotation) < 0.1f;
    }

    void ShootBullet (Vector3 destination, bool playAnimAndSfx) {
        // Only the main bomb triggers the launch animation and shot sound; extra bombs are silent.
        if (playAnimAndSfx) {
            anim.SetTrigger ("trigLaunch");
            AudioManager.PlayAudio (m_Audio, sfx_shoot);
        }

        GameObject bomb = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn (
            bomb_prefab,
            shootPoint.position,
            bomb_prefab.transform.rotation,
            null);
        // The spawn height, taken from shootPoint, is passed to MoveTo with the destination.
        float height = bomb.transform.position.y;

        // Data
        GenericAmmo bombLogic = bomb.GetComponent<GenericAmmo> ();
        bombLogic.damageParam.attackMultiplier = overrideAttackMulToDamage;
        bombLogic.damageParam.elementMultiplier = overrideElementMulToDamage;

        if (canAddSpecialEffect) {
            bombLogic.additionalEffect = BattleEffectName.poisoned;
        } else {
            bombLogic.additionalEffect = BattleEffectName.none;
        }

        // The owner is the current player's hero, set before the bomb is activated and sent off.
        ExecuteEvents.Execute<IHasOwner<Character>>(bomb, null, (x, y) => x.SetOwner(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero));
        ExecuteEvents.Execute<IActive>(bomb, null, (x, y) => x.SetActive(true));
        
        bombLogic.MoveTo (destination, 20, height);
    }
}
