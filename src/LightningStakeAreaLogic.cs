/*
 * Turns a triangle marked by the first three MultistageObject children into a damage zone: once
 * Toggle is called, it repeatedly hits every alive zombie inside that triangle for a set number of
 * ticks. Start builds a hidden triangle mesh and collider from the child positions, and Toggle
 * schedules dealDamage and starts meshFlash. The counter field links the two. dealDamage counts it
 * down and cancels itself at zero, and meshFlash blinks the renderer only while it stays above
 * zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class LightningStakeAreaLogic : MonoBehaviour, IControlableBySwitch
{
    [Header("Effects")] public BattleEffectName additionalEffect;
    public BattleEffect.BasicParam effectParam;
    public CalculatedDamageData defaultDamageData;

    public LayerMask damagableLayer;

    public float ticksPerSecond = 1;
    public float duration = 5;
    private float counter;

    public float meshFlashRate;
    private Vector3[] points;
    private MeshFilter myMesh;

    private List<GameObject> zombiesInTriangle;

    public void Start()
    {
        MultistageObject[] sorted = GetComponentsInChildren<MultistageObject>();

        // Only indices 0 to 2 are used, here and in isPointInsideTriangle, so at least three
        // children are needed.
        points = new Vector3[sorted.Length];
        int i = 0;
        foreach (MultistageObject s in sorted)
        {
            points[i] = s.transform.position;
            i++;
        }

        myMesh = GetComponent<MeshFilter>();
        Mesh mesh = new Mesh();
        mesh.vertices = points;
        mesh.uv = new Vector2[] {new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1)};
        mesh.triangles = new int[] {0, 1, 2};
        myMesh.mesh = mesh;

        GetComponent<MeshCollider>().sharedMesh = mesh;

        GetComponent<MeshRenderer>().enabled = false;
    }

    public void Toggle()
    {
        // Example: duration 5 and ticksPerSecond 2 give counter 10 and a 0.5 second interval, so
        // ten ticks. A product such as 2.5 still gives three ticks, since counting stops only at
        // zero or below.
        counter = duration * ticksPerSecond;
        if (ticksPerSecond <= 0)
        {
            ticksPerSecond = 1;
        }

        InvokeRepeating("dealDamage", 0, 1 / ticksPerSecond);
        StartCoroutine(meshFlash());
    }

    private IEnumerator meshFlash()
    {
        float flashRate = 1 / meshFlashRate;
        float flashCounter = 0; 
        while (counter > 0)
        {
            // The frame that flips the renderer resets the accumulator without adding its own
            // deltaTime, so each on or off phase lasts slightly over 1/meshFlashRate seconds.
            if (flashCounter > flashRate)
            {
                flashCounter = 0;
                GetComponent<MeshRenderer>().enabled = !GetComponent<MeshRenderer>().enabled;
            }
            else
            {
                flashCounter += Time.deltaTime;
            }
            
            yield return null;
        }
        GetComponent<MeshRenderer>().enabled = false;
    }

    private void dealDamage()
    {
        // Matching zombies are gathered first, so the damage pass below iterates this fresh list
        // rather than alivedZombies itself.
        zombiesInTriangle = new List<GameObject>();
        foreach (GameObject zombie in SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies)
        {
            if (isPointInsideTriangle(zombie.transform.position))
            {
                zombiesInTriangle.Add(zombie);
            }
        }

        foreach (GameObject zombie in zombiesInTriangle)
        {
            if (ExecuteEvents.CanHandleEvent<IEffectable>(zombie.gameObject))
            {
                // The optional effect goes only to zombies that handle IEffectable, while the
                // damage below is sent to every zombie in the triangle.
                if (additionalEffect != BattleEffectName.none)
                {
                    var effect = Singleton<BattleEffectPool>.Instance.Get(additionalEffect, effectParam,
                        Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);

                    if (effect != null)
                    {
                        ExecuteEvents.Execute<IEffectable>(zombie.gameObject, null, (x, y) => x.Add(effect));
                    }
                }
            }

            ExecuteEvents.Execute<IOnAppyDamage>(zombie.gameObject, null, (x, y) => x.OnApplyDamage(defaultDamageData));
        }

        // Decremented after the damage pass, so the tick that brings counter to zero still deals
        // damage.
        counter--;
        if (counter <= 0)
        {
            CancelInvoke("dealDamage");
        }
    }

    /// <summary>
    /// The test works on the XZ plane and ignores height. S is inside when it lies between rays AB
    /// and AC (those two cross products differ in sign) and on the same side of BC as of AB,
    /// whatever the winding. Example with (x, z) pairs a=(0,0), b=(1,0), c=(0,1): S=(0.2,0.2) gives
    /// t1_2=0.2, u1_2=-0.2 and t3=0.6, so true. S=(1,1) gives t3=-1, so false.
    /// </summary>
    private bool isPointInsideTriangle(Vector3 s)
    {
        Vector3 a = points[0];
        Vector3 b = points[1];
        Vector3 c = points[2];

        var AS_x = s.x - a.x;
        var AS_z = s.z - a.z;

        var AB_x = b.x - a.x;
        var AB_z = b.z - a.z;

        var t1_2 = (AB_x * AS_z - AB_z * AS_x);

        var CA_x = c.x - a.x;
        var CA_z = c.z - a.z;

        var u1_2 = (CA_x * AS_z - CA_z * AS_x);

        bool AB_center_pos = t1_2 > 0;

        if (u1_2 > 0 == AB_center_pos)
        {
            return false;
        }

        var CB_x = c.x - b.x;
        var CB_z = c.z - b.z;

        var BS_x = s.x - b.x;
        var BS_z = s.z - b.z;

        var t3 = (CB_x * BS_z - CB_z * BS_x);

        if (t3 > 0 != AB_center_pos)
        {
            return false;
        }

        return true;
    }


    void OnDrawGizmos()
    {
        // This is an editor-only preview while not playing, drawn half a unit above the child
        // positions.
        if (Application.isPlaying == false)
        {
            MultistageObject[] sorted = GetComponentsInChildren<MultistageObject>();

            Vector3[] points = new Vector3[sorted.Length];
            int i = 0;
            foreach (MultistageObject s in sorted)
            {
                points[i] = s.transform.position + Vector3.up * 0.5f;
                i++;
            }

            Gizmos.color = Color.red;
            Gizmos.DrawLine(points[0], points[1]);
            Gizmos.DrawLine(points[1], points[2]);
            Gizmos.DrawLine(points[2], points[0]);
        }
    }
}
