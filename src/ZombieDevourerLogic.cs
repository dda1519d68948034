/*
 * Gives the devourer zombie its own dig-down and crawl-up behaviour, an alert that only sets an
 * attack target and may grunt, and immunity to hit recovery during some actions. Diving and
 * crawling each spawn a pooled hole effect at ground level, sized by the spell caster's
 * GrowupProgress. Diving shrinks that hole and clears the field, so the next crawl spawns a fresh
 * one.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(ZombieDevourerSpellCaster))]
public class ZombieDevourerLogic : ZombieLogic {
    ZombieDevourerSpellCaster devourerSpellCaster;

    [Header("Zombie Devourer")]
    public float fx_hole_size_min = 2.5f;
    public float fx_hole_size_max = 3.5f;

    public GameObject Fx_Hole { get { return fx_hole; } }

    /// <summary>
    /// Handlers passed to ExecuteEvents on this object; each calls OnAnimDigIn on every
    /// CharacterAnim component there.
    /// </summary>
    static readonly ExecuteEvents.EventFunction<CharacterAnim> FX_HOLE_ZOOM_OUT = (characterAnim, eventData) =>
        characterAnim.OnAnimDigIn();

    static readonly ExecuteEvents.EventFunction<CharacterAnim> FX_HOLE_ZOOM_IN = (characterAnim, eventData) =>
        characterAnim.OnAnimDigOut();

    protected override void Awake() {
        base.Awake();
        devourerSpellCaster = GetComponent<ZombieDevourerSpellCaster>();
    }

    /// <summary>
    /// Makes the body kinematic so physics does not fight the manual sinking below.
    /// </summary>
    protected override IEnumerator DiveUndergroundCoroutine() {
        m_Rigidbody.isKinematic = true;
        ExecuteEvents.Execute(gameObject, null, FX_HOLE_ZOOM_OUT);
        if (fx_hole_prefab != null) {
            Vector3 fxHolePosition = transform.position;
            // Puts the hole on ground level (y = 0) under the zombie.
            fxHolePosition.y = 0f;
            fx_hole = BattleController.Instance.gameObjectPool.Spawn(fx_hole_prefab, fxHolePosition, fx_hole_prefab.transform.rotation);
            fx_hole.GetComponent<TombHoleLogic>().SetSize(transform);
            fx_hole.GetComponent<TombHoleLogic>().Expand();
            fx_hole.transform.rotation = Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);
            // Mathf.Lerp clamps its factor to 0..1; GrowupProgress 0.5 gives a scale of 3.0.
            fx_hole.transform.localScale = Vector3.one * Mathf.Lerp(fx_hole_size_min, fx_hole_size_max, devourerSpellCaster.GrowupProgress);
        }
        yield return new WaitForSeconds(diveTime - 1f);
        // Sinks 3 units per unscaled second, ignoring Time.timeScale, until y reaches -3; from y =
        // 0 that takes about one second.
        while(transform.position.y > -3f) {
            transform.Translate(Vector3.down * 3f * Time.unscaledDeltaTime);
            yield return null;
        }
        DiveUndergroundImmediatelly();

        if (fx_hole != null) {
            fx_hole.GetComponent<TombHoleLogic>().Shrink();
            fx_hole = null;
        }

        if (delegateOnDiveUnderground != null) {
            delegateOnDiveUnderground.Invoke(this);
        }
    }

    public override void CrawlOntoGround(System.Action<ZombieLogic> onOutOfGround = null) {
        Vector3 fxHolePosition = transform.position;
        fxHolePosition.y = 0f;
        // Spawns a hole only when none is already held.
        if (fx_hole_prefab != null && fx_hole == null) {
            fx_hole = BattleController.Instance.gameObjectPool.Spawn(fx_hole_prefab, fxHolePosition, fx_hole_prefab.transform.rotation);
            fx_hole.GetComponent<TombHoleLogic>().SetSize(transform);
            fx_hole.GetComponent<TombHoleLogic>().Expand();
            fx_hole.transform.rotation = Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);
            fx_hole.transform.localScale = Vector3.one * Mathf.Lerp(fx_hole_size_min, fx_hole_size_max, devourerSpellCaster.GrowupProgress);
        }

        m_Rigidbody.isKinematic = false;
        ExecuteEvents.Execute(gameObject, null, FX_HOLE_ZOOM_IN);
        delegateOnCrawledOutOfGround = onOutOfGround;
        // Stops any running crawl first, so only one crawl coroutine runs.
        if (crawlCoroutine != null) {
            StopCoroutine(crawlCoroutine);
        }
        crawlCoroutine = StartCoroutine(CrawlCoroutine());
    }

    /// <summary>
    /// Sets the target and plays a grunt with probability sfx_grunt_rate.
    /// </summary>
    public override void Alert(GameObject target, bool spawnAttentionFX = true) {
        ((IAttackTarget)characterAttackable).SetAttackTarget(target);
        if (m_Audio != null && Random.Range(0f, 1f) < sfx_grunt_rate) {
            AudioManager.PlayAudio(m_Audio, sfx_grunt);
        }
    }

    public override void EnterHitRecovery(float faintTime, HitDegree hitDegree = HitDegree.mid, HitAnimWay hitAnimWay = HitAnimWay.normal, bool pauseAnim = false) {
        // No hit recovery while attacking, approaching food, summoning or crawling.
        if (characterAttackable.IsAttacking || devourerSpellCaster.IsApproachingToFood || devourerSpellCaster.IsSummoning || isCrawling) {
            return;
        }
        base.EnterHitRecovery(faintTime, hitDegree, hitAnimWay, pauseAnim);
    }
}
