using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The window of a locked map section: the stars its door asks for and, once the player has them,
/// the button that unlocks it.
/// </summary>
public class UI_SectionUnlockLogic : MonoBehaviour
{
    public static event Action<int> OnSectionUnlockButtonClicked;

    public List<SectionDoor> SectionDoors = new List<SectionDoor>();

    public Text normalStarsText;
    public Text eliteStarsText;
    public GameObject unlockButton;

    private int sectionId;
    private Action<int> onUnlock;

    public void SetContent(int _sectionId, int normalStarsNeeded, int eliteStarsNeeded, bool canUnlock, Action<int> _onUnlock)
    {
        sectionId = _sectionId;
        onUnlock = _onUnlock;
        normalStarsText.text = normalStarsNeeded.ToString();
        eliteStarsText.text = eliteStarsNeeded.ToString();
        unlockButton.SetActive(canUnlock);
    }

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }

    public void OnUnlockButtonClicked()
    {
        SetActive(false);
        if (onUnlock != null)
        {
            onUnlock(sectionId);
        }
        if (OnSectionUnlockButtonClicked != null)
        {
            OnSectionUnlockButtonClicked(sectionId);
        }
    }
}
