/*
 * Shows a skill's levels 6 to 10 as an element-themed background plus up to five piece images. It
 * plays a smash animation with particles when one piece is gained. Init checks its inputs, builds
 * a sprite name prefix from the element and loads the sprites through
 * GlobalGameController.GetIcon.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UISkillGodLevelIcon : MonoBehaviour
{
    public Image circleBackground;
    public Image shapedBackground;
    public List<Image> pieces; 
    public ParticleSystem particle;

    private ElementType elementType;
    private int skillLevel;

    public void Init(ElementType elem, int level, bool hasCircle)
    {
        // Only levels 6 to 10 are drawn; others leave the icon unchanged.
        if (level <= 5 || level > 10)
        {
            return;
        }
        // Exactly five piece images are required, one per level above 5.
        if (pieces.Count != 5)
        {
            return;
        }

        circleBackground.enabled = hasCircle;
        elementType = elem;
        skillLevel = level;

        string spritePrefix = "UI_skill_tier6_";

        // An element not listed keeps the bare prefix.
        switch (elementType)
        {
            case ElementType.Fire:
                spritePrefix += "fire_";
                break;
            case ElementType.Water:
                spritePrefix += "water_";
                break;
            case ElementType.Electricity:
                spritePrefix += "electronic_";
                break;
            case ElementType.Nature:
                spritePrefix += "natural_";
                break;
        }
        
        shapedBackground.sprite = GlobalGameController.Instance.GetIcon(spritePrefix + "bg");

        for (int i = 0; i < 5; i++)
        {
            // For example, level 8 gives 8 - 5 = 3, so pieces 0 to 2 show sprites suffixed 1 to 3
            // and the rest are hidden.
            if (i < skillLevel - 5)
            {
                pieces[i].sprite = GlobalGameController.Instance.GetIcon(spritePrefix + (i + 1) );
                pieces[i].gameObject.SetActive(true);
            }
            else
            {
                pieces[i].gameObject.SetActive(false);
            }

        }
    }

    public IEnumerator PlayUpgradeAnim(int upgradedLevel)
    {
        if (upgradedLevel > 10)
        {
            yield break;
        }
        yield return new WaitForSeconds(0.2f);

        // Level 6 maps to pieces[0] and level 10 to pieces[4]; levels below 6 index below zero and
        // throw.
        pieces[upgradedLevel - 6].GetComponent<Animator>().Play("UI_Smash");
        particle.gameObject.SetActive(true);
        yield return new WaitForSeconds(0.5f);
        particle.gameObject.SetActive(false);

    }
}
