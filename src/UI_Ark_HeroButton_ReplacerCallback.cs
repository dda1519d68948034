/*
 * Called at the end of the replacer animation to redraw the hero button and hide its overlay.
 */
using UnityEngine;

public class UI_Ark_HeroButton_ReplacerCallback : MonoBehaviour
{
    public UI_Ark_HeroButton myButton;

    public void CompleteAnimation()
    {
        myButton.loadHero();
        myButton.replacerObject.SetActive(false);
    }
}
