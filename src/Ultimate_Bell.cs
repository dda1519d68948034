/*
 * An ultimate in which the player drags to pick a spot for a bell, which is then spawned with
 * level-scaled health and stimulation radius. CastSkillBegan starts slow motion and places a sized
 * placeholder off the stage. SkillCoroutine then polls touch input each frame, moving the
 * placeholder to the last valid ground point until a touch ends on one and FinishQTE runs.
 * SpawnBell and ActivateBell create the bell at a given position and start it, and CastSkillOver
 * stops slow motion and removes the placeholder.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class Ultimate_Bell : UltimateSkill
{
    [Header("Parameters")]
    public float bell_selfDamageMultplier = 0.03f;
    public float bell_baseRadius = 6;
    public float bell_radiusIncrement = 2;
    public float bell_radiusMax = 12;
    public int bell_baseHp = 700;
    public int bell_hpIncrement = 100;
    public float bell_stimulation_interval = 1;
    public float bell_spawnPosition_Radius = 1;
    public SkillGrowableValue_Int bell_hp_tier2;

    [Header("Prefabs")]
    public GameObject bell_prefab;

    public GameObject bell_placeHolder_prefab;
    public GameObject ui_hint_prefab;

    protected UISkillHintPointView ui_hint_point_instance;
    protected GameObject bell_instance;
    protected Vector3 spawnBellPosition;
    protected bool hasValidPosition;
    protected Vector3 lastValidPos;
    protected GameObject bell_placeholder_instance;
    protected float spawnPosMargin = 0.5f;

    public float Bell_Radius
    {
        get
        {
            // For example, level 3 gives 6 + 2 × 2 = 10, and level 5 gives 14, which is capped to
            // 12.
            float radius = bell_baseRadius + (level - 1) * bell_radiusIncrement;
            radius = Mathf.Min(bell_radiusMax, radius);
            return radius;
        }
    }

    protected virtual float Bell_PlaceHolder_Radius
    {
        get
        {
            return Bell_Radius;
        }
    }

    public int Bell_Hp
    {
        get
        {
            // For example, level 3 gives 700 + 200 = 900, plus the tier-2 growable value for that
            // level.
            return bell_baseHp + (level - 1) * bell_hpIncrement + bell_hp_tier2.finalValue(level);
        }
    }

    public GameObject BellInstance
    {
        get
        {
            return bell_instance;
        }
    }

    public Vector3 SpawnBellPosition
    {
        get
        {
            return spawnBellPosition;
        }
    }

    public override void CastSkillBegan(GameObject target, Vector3 position)
    {
        if (isActive == false)
        {
            base.CastSkillBegan(target, position);
            PinballUtility.Instance.SlowMotionInstant(0, 1e13f);
            hasValidPosition = false;

            // The placeholder is built only when none exists. It is parented to the stage and
            // parked 20 units back from it until input moves it. Its first child is scaled to
            // twice the radius, so it shows the bell's diameter.
            if (bell_placeholder_instance == null)
            {
                spawnBellPosition = BattleController.Instance.CurrentStage.transform.position + Vector3.back * 20;
                bell_placeholder_instance = Instantiate(bell_placeHolder_prefab, spawnBellPosition, bell_placeHolder_prefab.transform.rotation, BattleController.Instance.CurrentStage.transform);
                bell_placeholder_instance.transform.GetChild(0).localScale = Vector3.one * Bell_PlaceHolder_Radius * 2;
            }
        }
    }

    protected override IEnumerator SkillCoroutine()
    {
        // Waits a frame before entering the QTE and another after starting the hint, then checks
        // input every frame until inQte is cleared.
        yield return null;
        inQte = true;
        // The hint coroutine runs on BattleController rather than on this component.
        spellHintCoroutine = BattleController.Instance.StartCoroutine(SkillHintCoroutine());
        yield return null;
        yield return new WaitUntil(() =>
        {
            if (inQte == false)
            {
                return true;
            }
            CheckPlayerInput(InputController.Instance.CurPressingPosition, InputController.Instance.CurrentTouchID, InputController.Instance.CurTouchPhase);
            return false;
        });
    }

    protected override IEnumerator SkillHintCoroutine()
    {
        if (ui_hint_prefab != null)
        {
            ui_hint_point_instance = Instantiate(ui_hint_prefab).GetComponent<UISkillHintPointView>();
            if (ui_hint_point_instance != null)
            {
                ui_hint_point_instance.MySkill = this;
                if (BattleController.Instance.isDisableSkillHint == false)
                {
                    ui_hint_point_instance.ShowUIHint();
                }
            }
        }
        yield return 0;
    }

    public override void CastSkillOver()
    {
        if (isActive)
        {
            base.CastSkillOver();
            hasValidPosition = false;
            ClearMark();
            PinballUtility.Instance.StopSlowMotion();
        }
    }

    public void ClearMark()
    {
        if (bell_placeholder_instance != null)
        {
            // The field keeps the reference, but Unity's null check treats a destroyed object as
            // null, so the next CastSkillBegan builds a fresh placeholder.
            GameObject.Destroy(bell_placeholder_instance);
        }
    }

    private void CheckPlayerInput(Vector2 position, int touchID, TouchPhase phase)
    {
        if (inQte)
        {
            // Only the touch with ID 0 is followed. The began and moved phases aim, and an ended
            // phase with a valid position confirms.
            if (touchID == 0 && (phase == TouchPhase.Moved || phase == TouchPhase.Began))
            {
                Ray ray = Camera.main.ScreenPointToRay((Vector3)position);
                RaycastHit hit;
                if (Physics.Raycast(ray, out hit, 100, GlobalSettings.groundLayer))
                {
                    lastValidPos = hit.point;
                    // The hit point is flattened to height 0, and the search direction points from
                    // the ship stimulus toward it.
                    lastValidPos.y = 0;

                    Vector3 dir = lastValidPos - BattleController.Instance.ShipStim.transform.position;
                    dir = dir.normalized;

                    // If no free spot is found, spawnBellPosition keeps the last valid one and the
                    // placeholder stays there.
                    if (GetValidSpawnPosition(ref lastValidPos, dir))
                    {
                        hasValidPosition = true;
                        spawnBellPosition = lastValidPos;
                    }

                    if (bell_placeholder_instance != null)
                    {
                        bell_placeholder_instance.transform.position = spawnBellPosition;

                    }
                }
            }
            else if (touchID == 0 && phase == TouchPhase.Ended && hasValidPosition)
            {
                // A touch that ends before any valid position was found leaves the QTE running.
                FinishQTE();
            }
        }
    }

    private bool GetValidSpawnPosition(ref Vector3 position, Vector3 dir)
    {
        var stage = BattleController.Instance.CurrentStage;
        Rect2D bound = stage.MainZone;

        bool foundPosition = false;
        float growLenth = 1.0f;
        Vector3 pos = position;
        // The candidate is first clamped into the stage's main zone with spawnPosMargin, then
        // stepped back 1 unit at a time against the search direction.
        Rect2D.ClampVector3(ref pos, bound, spawnPosMargin);

        while (foundPosition == false)
        {
            // Gives up once the candidate is within about 2.24 units of the ship, that is, a
            // squared distance under 5.
            if (Vector3.SqrMagnitude(pos - BattleController.Instance.ShipStim.transform.position) < 5)
            {
                break;
            }
            // A candidate is accepted when no unwalkable or destructable collider overlaps a
            // sphere of bell_spawnPosition_Radius. For example, if the point 6 units out is
            // blocked, the next checks are at 5, then 4, and so on.
            if (Physics.CheckSphere(pos, bell_spawnPosition_Radius, GlobalSettings.unwalkableLayer | GlobalSettings.destructable) == false)
            {
                foundPosition = true;
                // position is written only on success, so a failed search leaves the caller's
                // vector unchanged.
                position = pos;
                break;
            }
            pos -= dir * growLenth;
        }
        return foundPosition;
    }

    protected override void FinishQTE()
    {
        base.FinishQTE();
        ui_hint_point_instance.Close();
        // The placeholder is removed as soon as the spot is confirmed.
        ClearMark();
    }

    public void SpawnBell(Vector3 position)
    {
        if (hasValidPosition == false)
        {
            // Nothing spawns unless the drag produced a valid position; the position itself comes
            // from the caller.
            return;
        }
        bell_instance = Instantiate(bell_prefab, position, bell_prefab.transform.rotation, BattleController.Instance.CurrentStage.transform);
        bell_instance.tag = GlobalSettings.tag_player;
        DecorateBell(bell_instance);
        bell_instance.GetComponent<RingLogic>().selfDamageRatioOfMaxHp = bell_selfDamageMultplier;

        // Health, level ID and owner are pushed through ExecuteEvents to whichever components on
        // the bell implement those interfaces.
        ExecuteEvents.Execute<IHealth>(bell_instance, null, (x, y) =>
        {
            x.MaxHP = Bell_Hp;
        });

        ExecuteEvents.Execute<ILevelID>(bell_instance, null, (x, y) =>
        {
            x.LevelID = BattleController.Instance.CurrentStageId;
        });

        ExecuteEvents.Execute<IHasOwner<Character>>(bell_instance, null, (x, y) =>
        {
            x.SetOwner(owner);
        });
    }

    protected virtual void DecorateBell(GameObject bell)
    {
    }

    public virtual void ActivateBell()
    {
        if (bell_instance != null)
        {
            ExecuteEvents.Execute<IActive>(bell_instance, null, (x, y) =>
            {
                x.SetActive(true);
            });
            StimulatorLogic stimulator = bell_instance.GetComponent<StimulatorLogic>();
            if (stimulator != null)
            {
                // The stimulator uses the level-scaled Bell_Radius and takes
                // bell_stimulation_interval as its broadcast interval.
                stimulator.broadcastStimulateRadius = Bell_Radius;
                stimulator.broadcastStimulateInterval = bell_stimulation_interval;
                stimulator.Activate();
            }
            var anim = bell_instance.GetComponent<BellAnimLogic>();
            if (anim != null)
            {
                // Plays the hit response as if the bell were struck at its own position, with no
                // ball.
                anim.OnBallHit(null, bell_instance.transform.position);
            }
        }
    }
}
