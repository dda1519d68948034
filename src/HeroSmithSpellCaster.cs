/*
 * Drives the smith hero's ultimate cast, in which the skill executes under slow motion after the
 * charge phase. For the bell skill, execution spends the energy and begins the cast. When the
 * bell's QTE finishes, the hero jumps to the bell spawn point, grows, and plays the build
 * animation. Animation events then raise the bell from below, end the build effect, and jump the
 * hero back to its stand point, which marks the final animation finished. That flag, together with
 * the end of any QTE, lets the cast finish and activate the bell.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class HeroSmithSpellCaster : HeroSpellCaster
{
    private enum SpellAnimWay
    {
        buildBell,
        mage
    }

    /// <summary>
    /// Set only when the caster is activated with a bell skill; the bell steps rely on it.
    /// </summary>
    private Ultimate_Bell skillBlackSmith;

    public GameObject fx_land;
    public GameObject fx_smith_building;
    private GameObject fx_smith_building_instance;
    public AudioClip sfx_building;
    public AudioClip sfx_yeah;

    private Vector3 spawnPos;
    public float jumpDuration = 0.2f;

    public override void SetActive(bool active)
    {
        base.SetActive(active);

        if(active && skill is Ultimate_Bell)
        {
            skillBlackSmith = (Ultimate_Bell)skill;
        }
    }

    protected override IEnumerator CastSpellCouroutine()
    {
        damagable.isDamagable = false;
        yield return new WaitUntil(() => isActivated);
        SingleInstance<BattleController>.Instance.Ship.heroSpotLight.enabled = true;
        Vector3 spellFX_pos = SingleInstance<BattleController>.Instance.Ship.heroStandPoint.position;
        if (spellAuraFX != null)
        {
            Instantiate(spellAuraFX, spellFX_pos, spellAuraFX.transform.rotation);
        }
        if (spellFocusFx != null)
        {
            Instantiate(spellFocusFx, spellFX_pos + Vector3.up * 0.5f, spellFocusFx.transform.rotation);
        }
        // WaitForSeconds uses scaled time, so multiplying by timeScale keeps the real charge wait
        // near chargeTime.
        yield return new WaitForSeconds(chargeTime * Time.timeScale);
        
        SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0f, 10000000000000);
        ExecuteSkill();
    }

    public void LandOnDestination()
    {
    }

    public IEnumerator Start_Build()
    {
        if (!(skill is Ultimate_Bell))
        {
            yield break;
        }

        //start building (visual effect)
        if (fx_smith_building != null)
        {
            fx_smith_building_instance = Instantiate(fx_smith_building, transform.position, fx_smith_building.transform.rotation);
        }

        // The bell starts 6 units below its spawn point and rises to it.
        Vector3 startPos = skillBlackSmith.SpawnBellPosition + Vector3.down * 6;
        Vector3 endPos = skillBlackSmith.SpawnBellPosition;

        skillBlackSmith.SpawnBell(startPos);

        float timer = 3f;
        
        // Runs each frame on unscaled time, so slow motion does not slow the rise. After 1.5 real
        // seconds, timer is 1.5, t is 0.5 and the bell is 3 units below its spot. The last frame
        // snaps it exactly there.
        yield return new WaitUntil(delegate() {

            if (timer > 0f)
            {
                timer -= Time.unscaledDeltaTime;
                skillBlackSmith.BellInstance.transform.position = Vector3.Lerp(startPos, endPos, 1 - timer / 3f);
                return false;
            }
            else
            {
                skillBlackSmith.BellInstance.transform.position = endPos;
                return true;
            }
        });


    }


    public void BuildFinished(int progress)
    {
        // Only progress 2 ends the build: the cheer plays and the building effect is removed.
        if(progress == 2 && fx_smith_building_instance != null)
        {
            AudioManager.PlayAudio(m_Audio, sfx_yeah, false);
            Destroy(fx_smith_building_instance);
        }
    }

    public void Prepare_JumpBack()
    {
        // Landing back on the stand point sets isFinalAnimationFinished, which
        // DelayedFinishCastSpell waits for on QTE skills.
        StartCoroutine(JumpToPositionCoroutine(SingleInstance<BattleController>.Instance.Ship.heroStandPoint.position, jumpDuration,
            delegate()
            {
                isFinalAnimationFinished = true;
            }));
        SingleInstance<BattleController>.Instance.Ship.ResetSpotLightPosition();
        //resume scale
        ScaleToAnimation myScaleAnim = transform.GetComponent<ScaleToAnimation>();
        if (myScaleAnim == null)
        {
            myScaleAnim = gameObject.AddComponent<ScaleToAnimation>();
        }
        // Returns the scale, raised to 100 for the jump out, back to 80 over the same duration.
        myScaleAnim.ScaleTo(Vector3.one * 80f, jumpDuration, EaseType.none);
    }

    public override void FinishCastSpell()
    {
        // Guarded by isCastingSkill, so repeated calls after the cast has ended do nothing.
        if (isCastingSkill)
        {
            base.FinishCastSpell();

            if (skillBlackSmith == null)
            {
                return;
            }
            
            skillBlackSmith.ActivateBell();
            skillBlackSmith.CastSkillOver();
        }
    }

    //  for black smith
    public override void ExecuteSkill()
    {        
        // Other skills use the base execution and count as having no final animation to wait for.
        if(!(skill is Ultimate_Bell))
        {
            base.ExecuteSkill();
            isFinalAnimationFinished = true;
            StartCoroutine(DelayedFinishCastSpell());
            return;
        }
        else if (skillBlackSmith != null)
        {            
            // The bell path spends the energy cost here itself instead of calling the base
            // execution.
            Singleton<GlobalGameController>.Instance.CurrentPlayer.LoseEnergy(skill.EnergyCost);
            skillBlackSmith.CastSkillBegan(null, transform.position);
        }
        StartCoroutine(DelayedFinishCastSpell());
    }

    private IEnumerator DelayedFinishCastSpell()
    {
        if (skill.hasQte)
        {
            yield return new WaitUntil(() => isFinalAnimationFinished && !skill.InQTE);
        }
        
        SingleInstance<PinballUtility>.Instance.StopSlowMotion();

        anim.speed = 1f;        
        FinishCastSpell();
    }

    protected override void OnQTEFinished(UltimateSkill _skill)
    {
        if (_skill is Ultimate_Bell)
        {            
            AudioManager.PlayAudio(m_Audio, sfx_building, false);

            ExecuteEvents.Execute<CharacterAnim>(gameObject, null, delegate (CharacterAnim x, BaseEventData y)
            {
                x.OnAnimSpell(skill.spellAnimId, 1f, true);
            });

            spawnPos = skillBlackSmith.SpawnBellPosition;
            StartCoroutine(JumpToPositionCoroutine(spawnPos, jumpDuration, null));
            ScaleToAnimation myScaleAnim = transform.GetComponent<ScaleToAnimation>();
            if (myScaleAnim == null)
            {
                myScaleAnim = gameObject.AddComponent<ScaleToAnimation>();
            }
            myScaleAnim.ScaleTo(Vector3.one * 100f, jumpDuration, EaseType.none);
        }
        else
        {
            base.OnQTEFinished(_skill);
        }
    }

    private IEnumerator JumpToPositionCoroutine(Vector3 pos, float time, System.Action onJumpFinished)
    {
        Vector3 initPos = transform.position;
        // A quadratic Bezier arc whose control point is the midpoint lifted 5 units.
        Vector3 midPos = (initPos + pos) / 2f + Vector3.up * 5f;
        float progress = 0f;
        while (progress < 1f)
        {
            transform.position = BezierCurve.GetPoint(initPos, midPos, pos, progress);
            // Advances on unscaled time, so with a time of 0.2 the jump lasts about 0.2 real
            // seconds, roughly 12 frames at 60 fps, regardless of slow motion.
            progress += Time.unscaledDeltaTime / time;
            yield return null;
        }
        transform.position = pos;

        // The spot light follows the hero's landing spot in x and z and keeps its height.
        Transform spotLight = SingleInstance<BattleController>.Instance.Ship.heroSpotLight.transform;
        Vector3 lightPos = spotLight.position;
        lightPos.x = transform.position.x;
        lightPos.z = transform.position.z;
        spotLight.position = lightPos;

        if (onJumpFinished != null)
        {
            onJumpFinished();
        }
    }
}
