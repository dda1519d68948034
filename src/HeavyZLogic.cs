/*
 * Handles the boss's presentation side: handlers that play sound clips, camera shake and particle
 * effects for the chain break, ground smashes, jumps and landings, plus the intro cinematic
 * started by EnterStateOne. On activation in adventure mode it registers the boss with the next
 * stage's HeavyZLevel2Logic. It also passes its character instance to each attribute-container
 * reference on the object. It overrides faint recovery and alerting, and forces tier 2 on elite
 * and solo difficulty.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class HeavyZLogic : ZombieLogic, IDeath
{
    public Transform leftHand;

    public Transform rightHand;

    public Transform head;

    public GameObject particle_fury_prefab;

    private GameObject partilce_fury_instanse;

    public GameObject tielian;

    public GameObject tielianExplosionFxPrefab;

    public Transform[] tilianFxAnchors;

    public GameObject particle_smashGround_Prefab;

    public AudioClip[] sfx_smashGround;

    public AudioClip[] sfx_gruntLight;

    public AudioClip[] sfx_gruntHeavy;

    public AudioClip sfx_breakChain;

    public AudioClip sfx_onJump;

    public AudioClip sfx_onLand;

    public float hideTielianDelay = 2.1f;

    private int currentState = 1;

    public override void SetActive(bool active)
    {
        base.SetActive(active);
        if (active)
        {
            if (SingleInstance<BattleController>.Instance != null && SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.adventure)
            {
                // Requires the next stage to carry a HeavyZLevel2Logic component.
                SingleInstance<BattleController>.Instance.NextStage.GetComponent<HeavyZLevel2Logic>().heavyZ = base.gameObject;
            }
            // Each component implementing the interface receives the same character instance from
            // GetClassInstance.
            IAttributeContainerReference<Character>[] components = gameObject.GetComponents<IAttributeContainerReference<Character>>();
            foreach (IAttributeContainerReference<Character> attributeContainerReference in components)
            {
                attributeContainerReference.SetClassInstance(GetClassInstance());
            }
        }
    }

    public void BreakTielian()
    {
        if (tielian != null)
        {
            tielian.SetActive(false);
        }
        if (m_Audio != null)
        {
            AudioManager.PlayAudio(m_Audio, sfx_grunt, false);
        }
        SingleInstance<PinballUtility>.Instance.CameraShake(1f, 0.5f, 30f, 0, false);
        // One explosion per anchor; none spawn when the prefab is unset.
        for (int i = 0; i < tilianFxAnchors.Length; i++)
        {
            Transform anchor = tilianFxAnchors[i];
            if (tielianExplosionFxPrefab != null)
            {
                UnityEngine.Object.Instantiate(tielianExplosionFxPrefab, anchor.position, tielianExplosionFxPrefab.transform.rotation);
            }
        }
    }

    public void SmashGround(bool left)
    {
        Transform hand = (!left) ? rightHand : leftHand;
        SingleInstance<PinballUtility>.Instance.CameraShake(0.2f, 0.3f, 10f, 0, false);
        if (hand != null)
        {
            // The spawn point is 0.2 below the hand and one unit sideways: -x for the left hand,
            // +x for the right. A left hand at (3, 1, 0) gives (2, 0.8, 0).
            Vector3 position = hand.position + Vector3.down * 0.2f + (float)((!left) ? (-1) : 1) * Vector3.left;
            if (particle_smashGround_Prefab != null)
            {
                // Spawned from the battle's pool rather than instantiated.
                SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(particle_smashGround_Prefab, position, particle_smashGround_Prefab.transform.rotation, null);
            }
        }
    }

    public void SmashGroundSoundEffect()
    {
        if (m_Audio != null)
        {
            AudioManager.PlayAudio(m_Audio, sfx_smashGround, false);
        }
    }

    public void HeavyGruntSoundEffect()
    {
        if (m_Audio != null)
        {
            AudioManager.PlayAudio(m_Audio, sfx_gruntHeavy, false);
        }
    }

    public void LightGruntSoundEffect()
    {
        if (m_Audio != null)
        {
            AudioManager.PlayAudio(m_Audio, sfx_gruntLight, false);
        }
    }

    public void JumpSoundEffect()
    {
        if (m_Audio != null)
        {
            AudioManager.PlayAudio(m_Audio, sfx_onJump, false);
        }
    }

    public void BreakChainSoundEffect()
    {
        if (m_Audio != null)
        {
            AudioManager.PlayAudio(m_Audio, sfx_breakChain, false);
        }
    }

    public void LandSoundEffect()
    {
        if (m_Audio != null)
        {
            AudioManager.PlayAudio(m_Audio, sfx_onLand, false);
        }
    }

    public void Struggle()
    {
        if (m_Audio != null)
        {
            AudioManager.PlayAudio(m_Audio, sfx_grunt, false);
        }
    }

    public void StepOnGround()
    {
        if (m_Audio != null)
        {
            AudioManager.PlayAudio(m_Audio, sfx_smashGround, false);
        }
    }

    /// <summary>
    /// StateOne is attached as a listener that removes itself on first call, so later focus events
    /// do not replay the smash and title.
    /// </summary>
    public void EnterStateOne()
    {
        FocusPropCinematic cinematic = GetComponent<FocusPropCinematic>();
        cinematic.OnCameraFocused.AddListener(StateOne);
        cinematic.FocusOnThisObject();
    }

    private void StateOne()
    {
        GetComponent<FocusPropCinematic>().OnCameraFocused.RemoveListener(StateOne);
        GetComponentInChildren<Animator>().Play("SmashGround");
        SingleInstance<PinballUtility>.Instance.ShowCinematicTitle(Singleton<TextDatabase>.Instance.uielementData.z_Heavy_Z_n, 4f, 0f);
    }

    /// <summary>
    /// IDeath handler; only destroys the fury particle instance when one exists.
    /// </summary>
    public void OnDeath(int _deadWay = 0, bool random = true)
    {
        if (partilce_fury_instanse != null)
        {
            UnityEngine.Object.Destroy(partilce_fury_instanse);
        }
    }

    public void OnDisappear()
    {
    }

    /// <summary>
    /// Acts only while fainted: resets the faint duration, re-constrains the rigidbody and
    /// re-enables colliders. It then either gets up from a fall or plays the unfaint animation.
    /// </summary>
    public override void ExitFaint()
    {
        if (InFaint)
        {
            InFaint = false;
            faintDuration = 0f;
            ConstraintRigidbody();
            ToggleCollider(true);
            if (isFallDown)
            {
                GetUp();
            }
            else
            {
                ExecuteEvents.Execute(base.gameObject, null, (CharacterAnim x, BaseEventData y) =>
                {
                    x.OnAnimUnfaint();

                });
            }
        }
    }

    /// <summary>
    /// Sets the attack target directly and grunts with probability sfx_grunt_rate; spawnAttentionFX
    /// has no effect here.
    /// </summary>
    public override void Alert(GameObject target, bool spawnAttentionFX = true)
    {
        this.characterAttackable.SetAttackTarget(target);
        if (m_Audio != null && UnityEngine.Random.Range(0f, 1f) < sfx_grunt_rate)
        {
            AudioManager.PlayAudio(m_Audio, sfx_grunt, false);
        }
    }

    public override void SetTier(int _tier)
    {
        // Elite and solo difficulty replace the requested tier with 2; without a BattleController
        // the requested tier is kept.
        if (SingleInstance<BattleController>.Instance != null && (SingleInstance<BattleController>.Instance.CurrentDifficulty == LevelDifficulty.elite || SingleInstance<BattleController>.Instance.CurrentDifficulty == LevelDifficulty.solo))
        {
            _tier = 2;
        }
        base.SetTier(_tier);
    }
}
