/*
 * Lets the player drag a ground point during a slowed-down QTE and drops a pooled balloon there on
 * release. CastSkillBegan slows time, resets the point and shows a ground mark and a floating
 * placeholder. SkillCoroutine then polls InputController each frame through CheckPlayerInput,
 * which moves both markers. Releasing touch 0 after a ground hit calls SpawnBalloon and FinishQTE,
 * which removes markers and hint and ends the cast.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class UltimateSkill_Balloon : UltimateSkill
{
	[Header("Balloon")]

    public GameObject balloon_prefab;
    public GameObject balloon_groundMark_prefab;
    public GameObject balloon_placeholder_prefab;

    public GameObject ui_hint_prefab;

    /// <summary>
    /// Kept at y 0.1; hasValidPosition stays false until a raycast hits the ground, so an early
    /// release spawns nothing.
    /// </summary>
    Vector3 spawnPosition;
    bool hasValidPosition;
    GameObject balloon_groundMark_instance;
    UISkillHintPointView ui_hint_point_instance;
    GameObject balloon_placeholder;

    public override void CastSkillBegan(GameObject target, Vector3 position)
    {
        if (isActive)
        {
            return;
        }

        base.CastSkillBegan(target, position);

        SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0.05f);
		
		hasValidPosition = false;
		// The default point sits 10 units along -z from the stage origin and is only shown by the
		// markers, since spawning needs a real ground hit.
		spawnPosition = SingleInstance<BattleController>.Instance.CurrentStage.transform.position + Vector3.back * 10.0f;
		spawnPosition.y = 0.1f;

        // Created only when missing; FinishQTE destroys it, after which Unity's == null reports
        // true, so the next cast makes a fresh mark.
        if (balloon_groundMark_instance == null)
        {
            balloon_groundMark_instance = Instantiate(balloon_groundMark_prefab, spawnPosition, balloon_groundMark_prefab.transform.rotation);
        }

        balloon_placeholder = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(balloon_placeholder_prefab, spawnPosition + Vector3.up * 4.5f, balloon_placeholder_prefab.transform.rotation);
    }

    protected override IEnumerator SkillCoroutine()
    {
        yield return null;

        inQte = true;

        spellHintCoroutine = SingleInstance<BattleController>.Instance.StartCoroutine(SkillHintCoroutine());

        yield return null;

        // Polls input once per frame until inQte is false; the predicate itself drives
        // CheckPlayerInput.
        yield return new WaitUntil(() =>
        {
            if (!inQte)
            {
                return true; //Exit QTE if there is no longer in QTE
            }

            CheckPlayerInput(SingleInstance<InputController>.Instance.CurPressingPosition, SingleInstance<InputController>.Instance.CurrentTouchID, SingleInstance<InputController>.Instance.CurTouchPhase);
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
                if (!SingleInstance<BattleController>.Instance.isDisableSkillHint)
                {
                    yield return new WaitUntil(() => { return !SingleInstance<BattleController>.Instance.InCinematic; });

                    if (ui_hint_point_instance.HasPlayerPassedSkillTutorial)
                    {
                        // A realtime wait, so the 2.5 s delay is not stretched by a slowed
                        // Time.timeScale.
                        yield return new WaitForSecondsRealtime(2.5f);
                    }

                    ui_hint_point_instance.ShowUIHint();
                }
            }
        }

        yield return null;
    }

    public override void CastSkillOver()
    {
        if (isActive)
        {
            base.CastSkillOver();
            SingleInstance<PinballUtility>.Instance.StopSlowMotion();
        }
    }

	void CheckPlayerInput(Vector2 position, int touchID, TouchPhase phase)
	{
		if (!inQte)
		{
			return; //exit if not in qte
		}

		// Only the first touch steers; Began and Moved both re-aim, so a plain tap already gives a
		// position.
		if (touchID == 0 && (phase == TouchPhase.Moved || phase == TouchPhase.Began))
		{
			RaycastHit hit;
			Ray ray = Camera.main.ScreenPointToRay(position);

			// The ray reaches 100 units and hits only the ground layer; a miss keeps the previous
			// point.
			if (Physics.Raycast(ray, out hit, 100, GlobalSettings.groundLayer))
			{
				hasValidPosition = true;
				spawnPosition = hit.point;
				spawnPosition.y = 0.1f;

				Rect2D.ClampVector3(ref spawnPosition, SingleInstance<BattleController>.Instance.CurrentStage.MainZone, 0.5f);

				if (balloon_groundMark_instance != null)
				{
                    balloon_groundMark_instance.transform.position = spawnPosition;
				}

                if (balloon_placeholder != null)
                {
                    var pos = spawnPosition;
                    // The placeholder keeps its own height, 4.5 above the mark when spawned, and
                    // only follows in x and z.
                    pos.y = balloon_placeholder.transform.position.y;
                    balloon_placeholder.transform.position = pos;
                }
            }
		}
		else if (touchID == 0 && phase == TouchPhase.Ended && hasValidPosition)
		{
            SpawnBalloon(spawnPosition);

            FinishQTE();
		}
	}
	
	protected override void FinishQTE()
	{
		// Makes a second call a no-op, so cleanup and CastSkillOver run once.
		if (!inQte)
		{
			return;
		}
		
		base.FinishQTE();
		
		if (balloon_groundMark_instance != null)
		{
			Destroy(balloon_groundMark_instance);
		}

        if (balloon_placeholder != null)
        {
            SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(balloon_placeholder);
        }

        if (ui_hint_point_instance != null)
        {
            ui_hint_point_instance.Close();
        }
        CastSkillOver();
	}

    void SpawnBalloon(Vector3 pos)
    {
        if (balloon_prefab == null)
        {
            return;
        }
		
		var orgPos = balloon_prefab.transform.position;
		// The height comes from the prefab itself, not the 0.1 ground height, so only x and z of
		// the chosen point are used.
		pos.y = orgPos.y;
		
        var balloonGO = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(balloon_prefab, pos, balloon_prefab.transform.rotation);
        var balloonLogic = balloonGO.GetComponent<Balloon>();

        // Level and owner are set before SetActive(true) reaches the balloon.
        balloonLogic.SetLevel(level);

        ExecuteEvents.Execute<IHasOwner<Character>>(balloonGO, null, (x, y) => x.SetOwner(owner));
        ExecuteEvents.Execute<IActive>(balloonGO, null, (x, y) => x.SetActive(true));
    }
}
