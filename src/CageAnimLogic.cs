/*
 * Drives the cage's Animator: ball hits and damage play a Bounce only while the cage is closed and
 * not dead, Open and Close play their clips and track the open state, and OnDeath stops further
 * bounces.
 */
using UnityEngine;

public class CageAnimLogic : MonoBehaviour, IBallHit, IDoorOwner, IOnAppyDamage, IDeath {
    Animator anim;

    bool isOpen = false;

    bool isDead = false;

    void Start () {
        // Found in children; Start must run before any hit or door call.
        anim = GetComponentInChildren<Animator> ();
    }

    public void OnBallHit(Collider ball, Vector3 position)
    {
        if (!isOpen && !isDead) {
            anim.Play("Bounce");
        }
    }

    public void PrepareBreakDoor()
    {
    }

    public void Open()
    {
        isOpen = true;
        anim.Play("Open");
    }

    public void Close()
    {
        isOpen = false;
        anim.Play("Close");
    }

    public void Break()
    {

    }

    public void OnDoorBroken()
    {
        
    }

    public void OnApplyDamage(CalculatedDamageData damageData, bool showDamageFx = true) {
        if (!isOpen && !isDead) {
            anim.Play("Bounce");
        }
    }

    public void OnDeath(int deadWay = 0, bool random = true) {isDead = true;}
    public void OnDisappear() {}
}
