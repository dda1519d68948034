/*
 * Runs a timed goblin bonus phase inside a battle stage. StartGenerateStage switches the battle to
 * goblin mode, hides ground surface objects and starts GenerateStage. GenerateStage spawns the
 * goblins during a cinematic, gives the player duration seconds on a countdown, then sends
 * survivors fleeing before calling Finish. goblinGOs is shared state: spawning fills it and
 * OnGoblinDead empties it, and an empty list cuts the sequence short through DelayedFinish.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class GoblinPhaseController : MonoBehaviour {

    public int goblinNum = 2;
    public float goblinHpMultiplier = 1f;
    public float duration;
    public Transform[] birthPoints;
    public Transform[] fleePoints;
    public GameObject timerPrefab;
    public Vector3 timerScale = new Vector3(2f, 1, 1);
    public Vector3 timerLocalPositionOffset = new Vector3(0, 100, 0);
    public float birthHeight = 5;
    public float fleeTime = 5;

    public List<DropItemInfo> overrideDropOnHitList;
    public List<DropItemInfo> overrideDropOnDeathList;

    private UICountdown timerInstance;
    private WaitForSeconds waitForCollectRewards;
    private List<GameObject> goblinGOs;
    private GameObject timerGO;
    /// <summary>
    /// The handle of the GenerateStage run, kept so that DelayedFinish can stop it when every
    /// goblin dies early.
    /// </summary>
    private Coroutine mainCoroutine;

    private void Awake() {
        waitForCollectRewards = new WaitForSeconds(1f);
        goblinGOs = new List<GameObject>();
    }

    public void StartGenerateStage() {
        SingleInstance<BattleController>.Instance.EnterBonusLevel(SurvivalModeSpecialMode.goblin);

        foreach (var item in FindObjectsOfType<GroundSurfaceObject>()) {
            item.SetActive(false);
        }

        mainCoroutine = StartCoroutine(GenerateStage());
    }

    public IEnumerator GenerateStage() {

        if (SingleInstance<BattleController>.Instance.MainBall != null) {
            SingleInstance<BattleController>.Instance.RetrieveBall(SingleInstance<BattleController>.Instance.MainBall, true, false);
        }
        SingleInstance<BattleController>.Instance.ExitSlowMotionAndStrategyMode();
        SingleInstance<BattleController>.Instance.EnterCinematic(MovieMaskStyle.normal, true);

        yield return null;

        // Goblin i uses birth point i, and any goblin beyond the number of points picks a random
        // one. With 2 points and 3 goblins, the third reuses one of them. Each goblin starts at
        // birthHeight, is thrown into the air and stays in goblinGOs until it dies.
        for (int i = 0; i < goblinNum; i++) {
            // Spawn Goblin

            Vector3 spawnPos = (i < birthPoints.Length) ? birthPoints[i].position : CustomMethods.GetRandomItemFromArray(birthPoints).position;
            spawnPos.y = birthHeight;

            var goblinGO = Singleton<ZombiePool>.Instance.Spawn(
                "Goblin",
                spawnPos,
                Quaternion.identity,
                transform,
                goblinHpMultiplier);

            ExecuteEvents.Execute<IActive>(goblinGO, null, (x, y) => {
                x.SetActive(true);
            });
            goblinGO.GetComponent<CharacterPhysics>().FreeRigidboy();
            goblinGO.GetComponent<DamagableLogic>().delegateOnDeath += OnGoblinDead;
            goblinGO.GetComponent<ZombieLogic>().BlowIntoAir(2f);
            goblinGO.GetComponent<ZombieLogic>().isInTheAir = true;
            goblinGO.transform.SetParent(transform);
            goblinGOs.Add(goblinGO);

            TreasureLogic treasure = goblinGO.GetComponentInChildren<TreasureLogic>();
            if (treasure != null) {
                DropItemLogic dropLogic = treasure.GetComponent<DropItemLogic>();
                if (dropLogic != null) {
                    // The override lists replace a treasure's drops only when they are non-empty.
                    // The same list instance is assigned to every goblin.
                    if (overrideDropOnHitList.Count > 0) {
                        dropLogic.dropItemOnHitList = overrideDropOnHitList;
                    }
                    if (overrideDropOnDeathList.Count > 0) {
                        dropLogic.dropItemOnDeathList = overrideDropOnDeathList;
                    }
                }
            }
        }

        yield return new WaitForSeconds(1f);

        // Goblins stand up one at a time, 1.167 s each, so two goblins take about 2.3 s. Each is
        // then set to y = 0 and its rigidbody constrained again.
        foreach (var goblinGO in goblinGOs) {
            ExecuteEvents.Execute<CharacterAnim>(goblinGO, null, (x, y) => {
                x.OnAnimStandUp();
            });
            yield return new WaitForSeconds(1.167f);
            goblinGO.transform.position -= new Vector3(0, goblinGO.transform.position.y, 0);
            goblinGO.GetComponent<CharacterPhysics>().ConstraintRigidbody();
        }

        SingleInstance<BattleController>.Instance.ExitCinematic();
        SingleInstance<BattleController>.Instance.Cannon.SetActive(true);
        FindObjectOfType<BattleButtonSkill>().forceHidden = true;
        FindObjectOfType<BattleButtonReload>().forceHidden = true;
        // The countdown is only a display. The WaitForSeconds(duration) below sets the real
        // length, and StopCountTime then destroys the timer object.
        timerGO = Instantiate(timerPrefab);
        timerGO.transform.SetParent(SingleInstance<BattleUILogic>.Instance.qteUITransformCenter, false);
        timerGO.transform.localPosition = Vector3.zero;
        timerInstance = timerGO.GetComponentInChildren<UICountdown>();
        timerInstance.StartCountDown(duration);
        yield return new WaitForSeconds(duration);
        StopCountTime();

        SingleInstance<BattleController>.Instance.EnterCinematic(MovieMaskStyle.normal, true);

        // OnGoblinDead has already removed the dead goblins, so this loop acts on survivors. The
        // null check skips entries whose object was destroyed.
        for (int i = 0; i < goblinGOs.Count; i++) {
            GameObject goblinGO = goblinGOs[i];
            if (goblinGO != null) {
                if (!goblinGO.GetComponent<DamagableZombieLogic>().IsDead) {
                    goblinGO.GetComponent<GoblinExtraLogic>().IsRunningAway = true;
                    Vector2 dialogBubbleOffset = new Vector2(0, 2);
                    ExecuteEvents.Execute<IInvulnerable>(goblinGO, null, (x, y) => {
                        x.EnterInvulnerable(100000000f);
                    });
                    goblinGO.GetComponent<GoblinExtraLogic>().dialogBubble = Singleton<DialogManager>.Instance.ShowDialogInWorldCanvas(goblinGO.transform.position, dialogBubbleOffset, Singleton<TextDatabase>.Instance.dialogData.goblin_escape.GetRandomItemFromArray(), DialogManager.DialogBubbleStyle.lowerRight_small, 1f);
                    // Destinations alternate by list index between the first two flee points, so
                    // three survivors go to points 0, 1, 0. This needs at least two flee points
                    // once a second survivor exists.
                    goblinGO.GetComponent<IMovable>().SetDestination(fleePoints[i % 2].position);
                }
            }
        }

        yield return new WaitForSeconds(fleeTime);
        foreach (var goblinGO in goblinGOs) {
            if (goblinGO != null) {
                goblinGO.GetComponent<GoblinExtraLogic>().Escape();
            }
        }

        yield return new WaitForSeconds(1f);
        SingleInstance<BattleController>.Instance.ExitCinematic();
        Finish();
    }

    /// <summary>
    /// Undoes the bonus-phase changes, then advances the stage. StopAllCoroutines ends the calling
    /// coroutine only at its next yield, so EnterNextPhase still runs.
    /// </summary>
    private void Finish() {
        SingleInstance<BattleController>.Instance.ExitBonusLevel();
        goblinGOs.Clear();
        SingleInstance<BattleUILogic>.Instance.battleButtonReload.forceHidden = false;
        SingleInstance<BattleUILogic>.Instance.battleButtonSkill.forceHidden = false;
        StopCountTime();
        StopAllCoroutines();
        SingleInstance<BattleController>.Instance.CurrentStage.EnterNextPhase();
    }

    /// <summary>
    /// Stopping mainCoroutine here means the flee steps never run. With the 4 s delay from
    /// OnGoblinDead, the next phase starts 4 s after the last death.
    /// </summary>
    public IEnumerator DelayedFinish(float delay) {
        StopCountTime();
        if (mainCoroutine != null) {
            StopCoroutine(mainCoroutine);
        }
        yield return new WaitForSeconds(delay);
        Finish();
    }

    private void StopCountTime() {
        if (timerGO != null) {
            Destroy(timerGO);
        }
    }

    private void OnGoblinDead(DamagableLogic goblin) {
        if (goblinGOs.Contains(goblin.gameObject)) {
            goblinGOs.Remove(goblin.gameObject);
        }
        // Only the death that empties the list starts the delayed finish.
        if (goblinGOs.Count == 0) {
            StartCoroutine(DelayedFinish(4f));
        }
    }
}
