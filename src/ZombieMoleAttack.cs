    /*
     * Ranged attack for the mole that only fires while the mole is above ground and not diving.
     * Update picks a target and starts RangeAttackCoroutine whenever the base class allows a
     * ranged attack. The coroutine turns the mole toward the target, triggers the attack animation
     * once, and keeps the charge effect in front of the hand. isAttackable is cleared on enable,
     * after each hit and on stop, and ZombieMoleLogic.ExitUnderground sets it back to true through
     * IAttackable when the mole surfaces.
     */
    using UnityEngine;
    using UnityEngine.EventSystems;
    using System.Collections;

    public class ZombieMoleAttack : BasicCharacterRangeAttack
    {
        private ZombieMoleLogic moleLogic;

        protected override Vector3 chargeFxPosition
        {
            get
            {
                // Places the charge effect 1.5 units from the left hand toward the camera, for
                // example hand (0,1,0) and camera (0,1,-10) give (0,1,-1.5).
                return leftHand.position + 1.5f * ((Camera.main.transform.position - leftHand.position)).normalized;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Starts unable to attack, because the mole is enabled underground.
            isAttackable = false;
            moleLogic = GetComponent<ZombieMoleLogic>();

        }

        protected override void Update()
        {
            if (!IsAttackable)
            {
                // An attack already running is cut off as soon as the mole dives or is
                // underground.
                if (isAttacking)
                {
                    StopAttack();
                }
                return;
            }

            if (!IsTargetAttackable(attackTarget))
            {
                // From stage phase 2 on, a mole without a valid target turns on the ship; before
                // that it simply drops its target.
                if (SingleInstance<BattleController>.Instance.CurrentStage.CurrentPhase >= 2)
                {
                    SetAttackTarget(SingleInstance<BattleController>.Instance.ShipStim);
                }
                else
                {
                    SetAttackTarget(null);
                }
            }
            else
            {
                CalculateDistance(AttackTarget);
                if (CanRangeAttacK())
                {
                    StartCoroutine(RangeAttackCoroutine());
                }
            }
        }

        protected override IEnumerator RangeAttackCoroutine()
        {
            // This guard keeps repeated Update calls from starting a second parallel attack while
            // one is in progress.
            if (!isAttacking)
            {
                isAttacking = true;
                currentDamageMultiplier = 1;
                leftHandToCameraDirection = (Camera.main.transform.position - leftHand.position).normalized;
                curAttackWay = 0;
                lastAttackTime = Time.time;
                // The wait ends only when the attack is stopped, the mole stops being attackable
                // or the target is gone; until RotateTo returns true the mole just keeps turning.
                yield return new WaitUntil(() =>
                {
                    if (!isAttacking || !IsAttackable || attackTarget == null)
                    {
                        return true;
                    }

                    if (!movable.RotateTo(attackTarget.transform.position, 2f))
                    {
                        return false;
                    }

                    // isPlayingAttackAnim makes the attack animation fire only once per attack,
                    // even though this lambda runs every frame.
                    if (!isPlayingAttackAnim && movable.RotateTo(attackTarget.transform.position, 2f))
                    {
                        isPlayingAttackAnim = true;
                        ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (_target, data) =>
                        {
                            _target.OnAnimAttack(0, AttackInterval);
                        });
                    }

                    if (chargingFx != null && chargingFx.activeInHierarchy)
                    {
                        chargingFx.transform.position = chargeFxPosition;
                    }

                    return false;
                });
            }
        }

        public override bool IsAttackable
        {
            get
            {
                // Adds the mole's own rule to the base check: no attacking while diving or
                // underground.
                return base.IsAttackable && !moleLogic.isDiving && !moleLogic.IsUnderground;
            }
            set
            {
                isAttackable = value;
            }
        }

        public override void OnAttackAnimHit()
        {
		    base.OnAttackAnimHit();
            // After each hit the mole is disarmed until ExitUnderground enables it again.
            isAttackable = false;
        }

        public override void StopAttack()
        {
            base.StopAttack();
            isAttackable = false;
        }
    }
