using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The button that recruits a rescued hero in battle; pressing it tells the listeners and removes
/// the button.
/// </summary>
public class UIReruitButton : MonoBehaviour
{
    public static event Action OnRecruitButtonClicked;

    public Image heroImage;

    private Hero hero;

    public void SetHero(Hero _hero)
    {
        hero = _hero;
        heroImage.sprite = hero.DialogIcon;
    }

    public void OnButtonClicked()
    {
        if (OnRecruitButtonClicked != null)
        {
            OnRecruitButtonClicked();
        }
        Destroy(gameObject);
    }
}
