using UnityEngine;

/// <summary>
/// A building of the survival stage whose door the zombies of a spawner break out of: before the
/// first wave the door is readied to break (PrepareBreakDoor), then it breaks and stays open.
/// </summary>
public class CityBuildingLogic : MonoBehaviour, IDoorOwner
{
    [Tooltip("Seconds between readying the door and its breaking")]
    public float breakDoorDelay = 5f;

    Animator anim;
    bool isOpen;
    bool isBroken;

    void Awake()
    {
        anim = GetComponentInChildren<Animator>();
    }

    public void Open()
    {
        isOpen = true;
        Play("Open");
    }

    public void Close()
    {
        if (isBroken)
        {
            return;
        }
        isOpen = false;
        Play("Close");
    }

    public void PrepareBreakDoor()
    {
        if (isBroken)
        {
            return;
        }
        Play("Shake");
        Invoke("Break", breakDoorDelay);
    }

    public void Break()
    {
        if (isBroken)
        {
            return;
        }
        isBroken = true;
        isOpen = true;
        Play("Break");
        OnDoorBroken();
    }

    public void OnDoorBroken()
    {
    }

    void Play(string state)
    {
        if (anim != null)
        {
            anim.Play(state, -1, 0f);
        }
    }
}
