/*
 * Each frame, if any blocking condition holds, stops movement and disables obstacle detection.
 * Otherwise it starts one movement coroutine: path following, else moving to the destination, else
 * wandering.
 */
using UnityEngine;

public class ZombiePoisonCannoneerMove : BasicCharacterMove
{
    void Update()
    {
        if (!isActivated || !IsMovable || faintable.InFaint || stimulatable.IsStimulated
            || SingleInstance<BattleController>.Instance.PauseZombieBehavior || crawl.isCrawling
            || spellCaster.isCastingSpell)
        {
            isMoving = false;
            obstacleDetector.enabled = false;
            return;
        }
        obstacleDetector.enabled = true;

        if (currentPath != null)
        {
            // A new coroutine starts only while isMoving is false.
            if (!isMoving)
            {
                StartCoroutine(MoveAlongPathCoroutine());
            }
        }
        else if (hasDestination)
        {
            if (!isMoving)
            {
                StartCoroutine(MoveCoroutine());
            }
        }
        else
        {
            if (!isMoving)
            {
                StartCoroutine(WanderCoroutine());
            }
        }
    }
}
