/*
 * Adds a stab animation to the touch zone's hit FX. After the base FX spawns, the code picks the
 * two children of modelGroup closest to the target and runs extendThorn on each. That coroutine
 * stretches a thorn over 0.1 s, plays the stab sound, then shrinks it back to unit scale.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class DamagableOnTouch_ThornWall : DamagableOnTouch_Ext
{
    public AudioClip audio_thornStab;
    public Transform modelGroup;
    Transform nearestChild;
    Transform secondNearestChild;

    protected override void spawnFX(GameObject target)
    {
        base.spawnFX(target);
        nearestChild = null;
        secondNearestChild = null;
        // modelGroup의 자식들 중에서 가장 가까운 위치를 찾아서 설정
        foreach (Transform child in modelGroup)
        {
            if (nearestChild == null)
            {
                nearestChild = child;
            }
            else
            {
                var dist = target.transform.position - nearestChild.transform.position;
                // Because of >=, a later child at equal distance replaces the current pick.
                if (dist.magnitude >= (target.transform.position - child.transform.position).magnitude)
                    nearestChild = child;
            }
        }

        // modelGroup의 자식들 중에서 두 번째로 가까운 위치를 찾아서 설정
        foreach (Transform child in modelGroup)
        {
            // Skipping the nearest child keeps the second pick distinct. With a single child,
            // secondNearestChild stays null, and with no children neither thorn animates.
            if (child == nearestChild)
                continue;

            if (secondNearestChild == null)
            {
                secondNearestChild = child;
            }
            else
            {
                Vector3 dist = target.transform.position - secondNearestChild.transform.position;
                if (dist.magnitude >= (target.transform.position - child.transform.position).magnitude)
                    secondNearestChild = child;
            }
        }

        // 코루틴을 호출할 대상이 nearestChild가 null이 아닌 경우에만 호출
        if (nearestChild != null)
        {
            StartCoroutine(extendThorn(nearestChild.gameObject));
        }

        // 코루틴을 호출할 대상이 secondNearestChild가 null이 아닌 경우에만 호출
        if (secondNearestChild != null)
        {
            StartCoroutine(extendThorn(secondNearestChild.gameObject));
        }
    }

    IEnumerator extendThorn(GameObject thorn)
    {
        float extendTime = 0.1f;
        float retractTime = 0.1f;
        float extendDistance = 5f;
        float timer = 0;
        var newScale = new Vector3(0.85f, extendDistance, 0.85f);

        while (timer < extendTime)
        {
            // Halfway through, with timer/extendTime = 0.5, the scale is (0.925, 3, 0.925).
            thorn.transform.localScale = Vector3.Lerp(Vector3.one, newScale, timer / extendTime);
            timer += Time.deltaTime;
            yield return null;
        }

        //찌르기소리
        AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_FX, audio_thornStab, false);
        timer = 0;

        while (timer < retractTime)
        {
            thorn.transform.localScale = Vector3.Lerp(newScale, Vector3.one, timer / extendTime);
            timer += Time.deltaTime;
            yield return null;
        }

        // The loops stop before the lerp factor reaches its end, so the scale is set explicitly to
        // finish exactly at one.
        thorn.transform.localScale = Vector3.one;
    }
}
