    /*
     * Drives the mole's cycle between standing above ground and moving underground. Update times
     * each phase against lastDiveOrCrawlTime, using durations rolled in Awake, and calls
     * DiveUnderground or CrawlOntoGround. These start the dig animations, and animation events
     * relayed by ZombieMoleAnimCallback then call EnterUnderground, HeadOut and ExitUnderground to
     * finish each step. While underground, the mole sits below the floor and is not damagable,
     * invulnerable and without colliders; surfacing reverses this, re-enables attacking and raises
     * OnMoleExitUnderground.
     */
    using System;
    using UnityEngine;
    using UnityEngine.EventSystems;

    public class ZombieMoleLogic : ZombieLogic
    {
        [Header("Mole")]
        public GameObject hole;

        public GameObject fx_digIn_explosion;

        public GameObject fx_digOut_explosion;


        [Header("Mole_Audio")]
        public AudioSource m_AudioSource;

        public AudioSource s_Audio;

        public  AudioClip sfx_Jump;

        public AudioClip sfx_DrillIn;

        public AudioClip sfx_Flying;

        public AudioClip sfx_Digging;

        public AudioClip sfx_DigOut;

        /// <summary>
        /// Static, so every listener hears every mole that finishes surfacing.
        /// </summary>
        public static event Action<ZombieMoleLogic> OnMoleExitUnderground;

        /// <summary>
        /// Seconds the mole stays above ground after SetActive(true) before its first dive, outside
        /// survival mode.
        /// </summary>
        public float diveDelayAfterActvie = 1f;

        public float underGroundTimeMin =6f;
        public float underGroundTimeMax = 9f;
        public float ongroundTimeMin = 4f;
        public float ongroundTimeMax = 5f;
        DamagableLogic damagable;

        private float underGroundTime;
        private float ongroundTime;

        /// <summary>
        /// Two-slot buffer for OverlapSphereNonAlloc in HeadOut, so at most two destructables are
        /// found per surfacing.
        /// </summary>
        private Collider[] digoutHeap;
        /// <summary>
        /// Time of the last phase change; both phase timers measure from it.
        /// </summary>
        private float lastDiveOrCrawlTime;

        private Vector3 holeInitRotation;


        /// <summary>
        /// Seconds left in the current phase, negative once overdue; for example underGroundTime 7,
        /// last change at 10 and now 12 give 5.
        /// </summary>
        public float TimeToNextTransition
        {
            get
            {
                float time = isUnderground ? underGroundTime: ongroundTime;
                return time - (Time.time - lastDiveOrCrawlTime);
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // Rolled once per Awake, so a mole keeps the same phase lengths for every cycle.
            underGroundTime = UnityEngine.Random.Range(underGroundTimeMin, underGroundTimeMax);
            ongroundTime = UnityEngine.Random.Range(ongroundTimeMin, ongroundTimeMax);
            digoutHeap = new Collider[2];
            damagable = GetComponent<DamagableLogic>();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Marks the mole as underground until SetActive(true) brings it up.
            isUnderground = true;
            damagable.isDamagable = true;
        }

        protected override void Update()
        {
            base.Update();
            if (!isActivated)
            {
                return;
            }

            // The timers keep running while these checks are skipped, so after a faint or pause an
            // overdue transition fires on the first frame they pass.
            if (!inFaint && !IsStimulated && !SingleInstance<BattleController>.Instance.PauseZombieBehavior)
            {
                if (!isUnderground)
                {
                    if (Time.time - lastDiveOrCrawlTime >= ongroundTime)
                    {
                        // DiveUnderground resets lastDiveOrCrawlTime, which keeps this call from
                        // repeating every frame during the dig-in animation.
                        DiveUnderground();
                    }

                    if (hole != null && hole.activeSelf)
                    {
                        // Resets the hole each frame to the rotation captured when the mole
                        // surfaced, so turning the mole does not turn the hole.
                        hole.transform.rotation = Quaternion.Euler(holeInitRotation);
                    }
                }
                else
                {
                    if (Time.time - lastDiveOrCrawlTime >= underGroundTime)
                    {
                        CrawlOntoGround(null);

                    }
                }
            }
        }

        public override void SetActive(bool active)
        {

            base.SetActive(active);
            if (active)
            {
                isUnderground = false;
                if (SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.survival)
                {
                    // With -99 the above-ground time is already used up, so in survival the mole
                    // dives at its first chance.
                    lastDiveOrCrawlTime = -99;
                }
                else
                {
                    // Backdates the timer so only diveDelayAfterActvie remains; for example with
                    // ongroundTime 4.5, delay 1 and time 20, the timer becomes 16.5 and the dive
                    // comes at 21.
                    lastDiveOrCrawlTime = Time.time - ongroundTime + diveDelayAfterActvie;
                }

            }

        }

        public override void Alert(GameObject target, bool spawnAttentionFX = true)
        {
            // The target is kept even when the mole is underground, so the attack can use it after
            // surfacing; the alert itself only plays when the mole is fully above ground.
            characterAttackable.SetAttackTarget(target);
            if (isUnderground == false && isDiving == false && isCrawling == false)
            {
                base.Alert(target, spawnAttentionFX);
            }
        }

        public bool CanDive()
        {
            // Neither check is used by Update, which tests the timers itself.
            if (isUnderground || isCrawling || isDiving)
            {
                return false;
            }

            return !isUnderground && (Time.time - lastDiveOrCrawlTime) > ongroundTime && !inFaint;
        }

        public bool CanCrawl()
        {
            if (IsOnGround || isCrawling || isDiving)
            {
                return false;
            }

            return isUnderground && (Time.time - lastDiveOrCrawlTime) > underGroundTime;
        }
        
        public override void DiveUnderground(Action<ZombieLogic> onDiveUnderground = null)
        {
            delegateOnDiveUnderground = onDiveUnderground;
            // isDiving stays true until the dig-in animation calls EnterUnderground, and in that
            // time movement and attacks are blocked.
            isDiving = true;
            lastDiveOrCrawlTime = Time.time;
            ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (_target, data) =>
            {
                _target.OnAnimDigIn();
            });
            // The mole uses the highest hit defense while it dives.
            hitDefense = HitDegree.super;

            if (infoQueue != null)
            {
                infoQueue.Reset();
            }
        }
                
        public override void CrawlOntoGround(Action<ZombieLogic> onOutOfGround)
        {
            delegateOnCrawledOutOfGround = onOutOfGround;
            isCrawling = true;
            // isUnderground stays true until ExitUnderground, so this timer reset keeps Update
            // from calling CrawlOntoGround again during the dig-out animation.
            lastDiveOrCrawlTime = Time.time;
            ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (_target, data) =>
            {
                _target.OnAnimDigOut();
            });
            AudioManager.Stop(s_Audio);
            AudioManager.PlayAudio(m_AudioSource, sfx_DigOut);

            // Lifts the mole from its underground height of -5 back to floor level.
            transform.position = new Vector3(transform.position.x, 0, transform.position.z);

            hole.SetActive(true);
            // Stores the rotation that Update keeps re-applying to the hole.
            holeInitRotation = hole.transform.rotation.eulerAngles;
            ExecuteEvents.Execute<IInvulnerable>(gameObject, null, (_target, data) =>
            {
                _target.ExitInvulnerable();
            });
            ToggleCollider(true);
            m_Effectable.SetActive(true);
            hitDefense = HitDegree.mid;
            // Undoes what EnterUnderground set, so the mole can be hit again from the start of the
            // dig-out.
            damagable.isDamagable = true;

            if (fx_digOut_explosion != null)
            {
                Vector3 fx_position = transform.position;
                // The dig-out effect is spawned at floor height, not at the mole's height.
                fx_position.y = 0f;
                Instantiate(fx_digOut_explosion, fx_position, fx_digIn_explosion.transform.rotation);
            }
        }

        public void BeginEnterUnderground()
        {
            AudioManager.PlayAudio(m_AudioSource, sfx_Jump);
        }

        public void BeginAirWave()
        {
            AudioManager.PlayAudio(m_AudioSource, sfx_Flying);
        }

        public void EnterUnderground()
        {
            // Hides the mole's effects, stops it from taking damage, turns off its colliders and
            // removes all active effects before moving it below the floor.
            m_Effectable.SetActive(false);
            lastDiveOrCrawlTime = Time.time;
            isUnderground = true;
            isDiving = false;
            hole.SetActive(false);
            damagable.isDamagable = false;
            ExecuteEvents.Execute<CharacterPhysics>(gameObject, null, (_target, data) =>
            {
                _target.ToggleCollider(false);
            });

            ExecuteEvents.Execute<IInvulnerable>(gameObject, null, (_target, data) =>
            {
                // This very long duration keeps the mole invulnerable until CrawlOntoGround calls
                // ExitInvulnerable.
                _target.EnterInvulnerable(100000000f);
            });

            ExecuteEvents.Execute<IEffectable>(gameObject, null, (_target, data) =>
            {
                _target.KillAll();
            });

            // A depth of -5 puts the mole below the floor; the dig-in effect is still placed at y
            // 0 below.
            transform.position = new Vector3(transform.position.x, -5, transform.position.z);

            if (fx_digIn_explosion != null)
            {
                Vector3 fx_position = transform.position;
                fx_position.y = 0f;
                Instantiate(fx_digIn_explosion, fx_position, fx_digIn_explosion.transform.rotation);
            }

            AudioManager.PlayAudio(m_AudioSource, sfx_DrillIn);

            // The looping digging sound plays on s_Audio, and CrawlOntoGround stops it.
            AudioManager.PlayAudio(s_Audio, sfx_Digging, true);
        }


        public void ExitUnderground()
        {
            // Re-arms ZombieMoleAttack, which turns itself off after each hit or stop.
            ExecuteEvents.Execute<IAttackable>(gameObject, null, (_target, data) =>
            {
                _target.IsAttackable = true;
            });
            isUnderground = false;
            isCrawling = false;
            if (OnMoleExitUnderground != null)
            {
                // The static event fires before the crawl callback is called.
                OnMoleExitUnderground(this);
            }

            if (fx_hole != null)
            {
                fx_hole.GetComponent<TombHoleLogic>().Shrink();
                fx_hole = null;
            }

            if (delegateOnCrawledOutOfGround != null)
            {
                // The callback is called once and then cleared, so a later surfacing does not call
                // it again.
                delegateOnCrawledOutOfGround(this);
                delegateOnCrawledOutOfGround = null;
            }
        }

        public void HeadOut()
        {
            // Snaps the mole to the floor and kills the destructables found within 0.3 units of
            // the exit point, up to two because of the buffer size.
            Vector3 explosion_pos = transform.position;
            explosion_pos.y = 0;
            transform.position = new Vector3(transform.position.x, 0, transform.position.z);
            int len = Physics.OverlapSphereNonAlloc(explosion_pos, 0.3f, digoutHeap, GlobalSettings.destructable);

            for(int i = 0; i < len; ++i)
            {
                ExecuteEvents.Execute<IDeath>(digoutHeap[i].gameObject, null, (_target, data) =>
                {
                    _target.OnDeath(0, true);
                });
            }
            m_Effectable.SetActive(true);
            hitDefense = HitDegree.mid;
            damagable.isDamagable = true;
        }

        public override bool EnterFaint(float duration)
        {
            bool flag = base.EnterFaint(duration);
            // A faint that starts while crawling finishes the surfacing at once. One that starts
            // while diving clears isDiving, leaving the mole above ground.
            if (inFaint)
            {
                if (isCrawling)
                {
                    ExitUnderground();
                }
                if (isDiving)
                {
                    isDiving = false;
                }
            }
            return flag;
        }
    }
