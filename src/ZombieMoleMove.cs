    /*
     * Moves the mole underground between the stage points marked for moles. Every 0.5 seconds
     * Update checks whether the mole is standing on a killEnemy cell and kills it there. Otherwise
     * it runs MoveUndergroundCoroutine only while the mole is fully underground and free to act,
     * and stops movement and clears the destination in every other case. Destinations come from a
     * shuffled list of mole slots: the first free, unlocked slot that can be reached before the
     * current phase ends is chosen. The occupier claims that slot and releases the previous one,
     * while an indicator effect follows the mole along the floor.
     */
    using System.Collections.Generic;
    using System.Collections;
    using UnityEngine;
    using UnityEngine.EventSystems;

    public class ZombieMoleMove : BasicCharacterMove, IDeath
    {
        public GameObject moveIndicatorFxPrefab;

        ZombieMoleLogic moleLogic;

        List<StageCoordinatePoint> validSlots;

        GameObject moveIndicatorFxInstance;

        StageCoordinatePoint lastSlot;

        StageCoordinateOccupier coordinateOccupier;

        public override float CurrentMovementSpeed
        {
            get
            {
                // The base speed is capped at 6 and the final speed at 12; for example base 8 with
                // multiplier 1.5 gives 9, and with multiplier 3 gives 12. Without the attribute,
                // the last currentMoveSpeed is used.
                if (Attribute_MovementSpeed != null)
                {
                    currentMoveSpeed = Mathf.Min(Attribute_MovementSpeed.BaseValue, 6f);
                }
                return Mathf.Min(currentMoveSpeed * movementSpeedMultiplier, 12f);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Forgets the claimed slot when the component is disabled.
            lastSlot = null;
        }

        protected override void Awake()
        {
            base.Awake();
            moleLogic = GetComponent<ZombieMoleLogic>();
            coordinateOccupier = GetComponent<StageCoordinateOccupier>();

            if (obstacleDetector != null)
            {
                obstacleDetector.enabled = false;
            }
        }

        private void Update() 
        {
            if (!isActivated)
            {

                isMoving = false;
                obstacleDetector.enabled = false;
                ClearDestination();
                return;
            }

            // monitor the target coordinate to die if it in killEnemy mode
            if (Time.time - lastUpdateCoordinateTime > 0.5f)
            {
                // Without a stage area the coordinate keeps its previous value.
                if (SingleInstance<BattleController>.Instance.CurrentStage.MyStageArea != null)
                {
                    SingleInstance<BattleController>.Instance.CurrentStage.MyStageArea.GetCoordinatePointOfWorldPosition(transform.position, out coordinate);
                }
                lastUpdateCoordinateTime = Time.time;
                StageArea stage = SingleInstance<BattleController>.Instance.CurrentStage.MyStageArea;
                if (stage != null)
                {
                    StageCoordinatePoint point = stage.GetCoordinatePoint(coordinate);

                    if (point != null && point.HasMode(StageModeMask.killEnemy))
                    {
                        ExecuteEvents.Execute<IInvulnerable>(gameObject, null, (_target, data) =>
                        {
                            _target.ExitInvulnerable();
                        });
                        ExecuteEvents.Execute<IDeath>(gameObject, null, (_target, data) =>
                        {
                            _target.OnDeath(0, true);
                        });
                        // Returns after the death call, so the mole does not move this frame.
                        return;
                    }
                }
            }

            if (!IsMovable || faintable.InFaint || stimulatable.IsStimulated || SingleInstance<BattleController>.Instance.PauseZombieBehavior || crawl.isCrawling || moleLogic.isDiving || !moleLogic.IsUnderground)
            {
                isMoving = false;
                obstacleDetector.enabled = false;
                ClearDestination();
            }
            else if (!isMoving)
            {
                // The coroutine sets isMoving at once, so only one instance runs at a time.
                StartCoroutine(MoveUndergroundCoroutine());
            }
        }

        IEnumerator MoveUndergroundCoroutine()
        {
            isMoving = true;
            Vector3 vec_toDestination = Vector3.zero;
            Vector3 fx_pos = Vector3.zero;
            if (!hasDestination)
            {
                SetRandomPositionAsDestination();
            }

            // The loop ends when Update sets isMoving to false.
            while (isMoving)
            {
                vec_toDestination = destination - transform.position;
                // Compares squared lengths; reaching the destination immediately picks the next
                // slot.
                if (vec_toDestination.sqrMagnitude <= reachDestinationDistance * reachDestinationDistance)
                {
                    SetRandomPositionAsDestination();
                }
                else
                {
                    Move(vec_toDestination.normalized);
                }

                if (moveIndicatorFxInstance != null)
                {
                    if (!moveIndicatorFxInstance.activeSelf)
                    {
                        moveIndicatorFxInstance.SetActive(true);
                    }
                    fx_pos = moveIndicatorFxInstance.transform.position;
                    // Lifts the indicator slightly above the floor height that Move gives it.
                    fx_pos.y = 0.05f;
                    moveIndicatorFxInstance.transform.position = fx_pos;
                }

                yield return null;
            }

            if (moveIndicatorFxInstance != null && moveIndicatorFxInstance.activeSelf)
            {
                moveIndicatorFxInstance.SetActive(false);
            }

            isMoving = false;
        }

        public override void SetActive(bool active)
        {
            base.SetActive(active);
            if (!active)
            {
                // Gives up the claimed slot when the mole is deactivated.
                coordinateOccupier.Lose(lastSlot);
            }
            else
            {
                StageArea stage = SingleInstance<BattleController>.Instance.CurrentStage.MyStageArea;
                if (stage != null)
                {
                    // The mole-capable points are collected again on each activation and shuffled
                    // in place when a destination is picked.
                    validSlots = stage.pointList.FindAll(p => ((StageModeMask.mole & p.supportedMode) > 0));
                }
            }
        }

        public override void SetDestination(Vector3 _destination)
        {
            base.SetDestination(_destination);
            // Destinations sit at y -3, so a mole entering at -5 also drifts upward as it travels,
            // since Move follows the full 3D direction.
            destination.y = -3;
        }

        // how much time he takes to get to another
        public StageCoordinatePoint GetRandomAvailableZombieSlot(List<StageCoordinatePoint> slots, Vector3 pos, float speed, float restTime)
        {
            if (validSlots.Count == 0)
            {
                return null;
            }
            for(int i = 0; i < validSlots.Count; ++i)
            {
                var slot = slots[ i];
                if (slot != null && slot.isUnlocked && slot.currentState == StageCoordinatePoint.State.empty)
                {
                    float dis = Vector3.Distance(slot.position, pos);
                    // Travel time to the slot; for example 12 units at speed 6 take 2 seconds, so
                    // the slot is accepted only if at least 2 seconds of the phase remain.
                    float restNeeded = dis / speed;
                    if (restNeeded <= restTime)
                    {
                        return slot;
                    }
                }
            }
            return null;
        }

        public override void SetRandomPositionAsDestination()
        {
            if (validSlots != null)
            {
                // Shuffling first is what makes the first-match search below pick a random slot.
                CustomMethods.ShuffleList(validSlots);

                StageCoordinatePoint slot = GetRandomAvailableZombieSlot(validSlots, transform.position, CurrentMovementSpeed, moleLogic.TimeToNextTransition);
                if (slot != null)
                {
                    coordinateOccupier.Lose(lastSlot);
                    SetDestination(slot.position);
                    // The old slot is released before the new one is claimed, so the mole holds at
                    // most one slot.
                    coordinateOccupier.Occupy(slot);
                    lastSlot = slot;
                }
                else
                {
                    ClearDestination();
                }
            }
        }

        public override void Move(Vector3 direction, float movespeedMultiplier = 1)
        {
            if (moveIndicatorFxInstance == null && moveIndicatorFxPrefab != null)
            {
                moveIndicatorFxInstance = Instantiate(moveIndicatorFxPrefab);
                // The indicator is parented to the mole's parent, so it does not follow the mole's
                // transform; its position is set by hand each frame.
                moveIndicatorFxInstance.transform.SetParent(transform.parent);
            }
            if (moveIndicatorFxInstance != null)
            {
                if (!moveIndicatorFxInstance.activeSelf)
                {
                    moveIndicatorFxInstance.SetActive(true);
                }
                moveIndicatorFxInstance.transform.position = new Vector3(transform.position.x, 0.0f, transform.position.z);
            }
            // Moves in world space, so the mole's own rotation does not bend the path.
            transform.Translate(direction * CurrentMovementSpeed * movespeedMultiplier * Time.deltaTime, Space.World);
        }

        public void OnDeath(int _deadWay = 0, bool random = true)
        {
        }

        public void OnDisappear()
        {
            // The indicator is not a child of the mole, so it has to be destroyed separately here.
            if (moveIndicatorFxInstance != null)
            {
                Destroy(moveIndicatorFxInstance);
            }
        }
    }
