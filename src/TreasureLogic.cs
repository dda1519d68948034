using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A treasure chest. Open plays its opening, then drops its item (the death drop of its
/// DropItemLogic) and tells delgateOnTreasureOpened and OnTreasureOpened, with the chest and the
/// dropped item. A chest opens once.
/// </summary>
public class TreasureLogic : MonoBehaviour
{
    public static event Action<GameObject, GameObject> OnTreasureOpened;

    public Action<GameObject, GameObject> delgateOnTreasureOpened;

    bool isOpened;
    Animator anim;

    public bool IsOpened
    {
        get { return isOpened; }
    }

    void Awake()
    {
        anim = GetComponentInChildren<Animator>();
    }

    /// <summary>
    /// Plays the landing of a chest dropped onto the stage.
    /// </summary>
    public void OnLand()
    {
        if (anim != null)
        {
            anim.Play("Land", -1, 0f);
        }
    }

    /// <summary>
    /// Opens the chest; its item drops after delay seconds.
    /// </summary>
    public void Open(float delay)
    {
        if (isOpened)
        {
            return;
        }
        isOpened = true;
        StartCoroutine(OpenCoroutine(delay));
    }

    IEnumerator OpenCoroutine(float delay)
    {
        if (anim != null)
        {
            anim.Play("Open", -1, 0f);
        }
        yield return new WaitForSeconds(delay);
        DropItemLogic dropLogic = GetComponent<DropItemLogic>();
        GameObject item = dropLogic != null ? dropLogic.DropItemOnDeath() : null;
        if (delgateOnTreasureOpened != null)
        {
            delgateOnTreasureOpened(gameObject, item);
        }
        if (OnTreasureOpened != null)
        {
            OnTreasureOpened(gameObject, item);
        }
    }
}
