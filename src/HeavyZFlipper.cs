/*
 * Each flipper kicks when it collides with a ball-layer object tagged zombie while the parent
 * HeavyZSpellCaster is not casting, at most once per kickInterval seconds.
 */
using UnityEngine;

public class HeavyZFlipper : MonoBehaviour
{
    /// <summary>
    /// Static, so the cooldown is shared by every flipper; the initial -99 lets the first kick
    /// through.
    /// </summary>
    public static float lastKickTime = -99f;

    private HeavyZSpellCaster heavyzSpellCaster;

    public float kickInterval = 0.5f;

    void Awake()
    {
        heavyzSpellCaster = GetComponentInParent<HeavyZSpellCaster>();
    }

    private void OnCollisionEnter(Collision col)
    {
        if (heavyzSpellCaster != null && !heavyzSpellCaster.isCastingSpell && col.collider.gameObject.HasLayer(GlobalSettings.ballLayer) && Time.time - lastKickTime > kickInterval && col.gameObject.CompareTag(GlobalSettings.tag_zombie))
        {
            lastKickTime = Time.time;
            heavyzSpellCaster.StartKickBall();
        }
    }
}
