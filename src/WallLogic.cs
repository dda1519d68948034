using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Normal castle gate logic which can be destroy by bosses
/// </summary>
public class WallLogic : MonoBehaviour, ILevelID
{
    protected Animator anim;
    protected Collider m_Collider;
    protected AudioSource m_Audio;
    public GameObject particleCastleWallHitByShip;
    public AudioClip[] sfx_onDestroyed;
    public AudioClip[] sfx_onDestroyedSecondary;

    private BreakableWallComponent[] breakableComponents;

    /// <summary>
	/// Awake this instance.
	/// </summary>
	protected virtual void Awake()
    {
        anim = GetComponentInChildren<Animator>();
        m_Audio = GetComponent<AudioSource>();
        m_Collider = GetComponent<Collider>();
        breakableComponents = GetComponentsInChildren<BreakableWallComponent>();
    }

    public int LevelID { get; set; }

    /// <summary>
    /// Actions done when a level needs to be opened
    /// </summary>
    public virtual void OnOpenGate()
    {
        if (anim != null)
            anim.SetTrigger("trigOpen");
    }

    public virtual void InitNextStage()
    {
        SingleInstance<BattleController>.Instance.InitStage();
    }

    public virtual void OnDestroyCastleWall()
    {
        if (particleCastleWallHitByShip != null)
            SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(particleCastleWallHitByShip, transform.position, particleCastleWallHitByShip.transform.rotation);

        //disable the collider
        if (m_Collider != null)
            m_Collider.enabled = false;


        if (anim != null)
        {
            anim.SetTrigger("trigBreak");
        }

        // make all "BreakableWallComponent"s break
        if (breakableComponents != null)
        {
            for (int i = 0; i < breakableComponents.Length; i++)
            {
                breakableComponents[i].Break();
            }
        }

        //choose a random sfx we play on hit
        if (m_Audio != null)
        {
            // Both clip arrays are played on the same source, so the primary and secondary
            // destruction sounds can layer.
            AudioManager.PlayAudio(m_Audio, sfx_onDestroyed);
            AudioManager.PlayAudio(m_Audio, sfx_onDestroyedSecondary);
        }
    }
}
