/*
 * Fills one row of a skill's level list for a given level. The row shows the level either as a row
 * of diamonds or as a god-level icon, shows that level's description after passing it through the
 * skill card panel's two replacers, and tints its background by whether the level is odd or even.
 * The owning panel creates these rows and calls setSkill once per level.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_SkillDescriptionItem : MonoBehaviour
{

    public Text levelText;
    public Text descriptionText;
    public Image bgImage;
    public Color colorOn;
    public Color colorOff;
    public Transform levelDiamonds;

    public UISkillGodLevelIcon godLevelIcon;



    public void setSkill(SkillMetaData smd, int level)
    {
        // Levels 1 to 5 use the diamond row. Higher levels use the god-level icon, and their label
        // comes from a dictionary key built from the level, so level 7 looks up "skillLevel7".
        if (level <= 5)
        {
            levelDiamonds.gameObject.SetActive(true);
            godLevelIcon.gameObject.SetActive(false);
            setLevelDiamonds(level);
            levelText.text = string.Format("{0} {1}", Singleton<TextDatabase>.Instance.uielementData.lv, level);
        }
        else
        {
            levelDiamonds.gameObject.SetActive(false);
            godLevelIcon.gameObject.SetActive(true);
            godLevelIcon.Init(smd.Element, level, false);
            levelText.text = string.Format("{0} {1}", Singleton<TextDatabase>.Instance.uielementData.skillGodLevelPrefix, Singleton<TextDatabase>.Instance.uielementDict["skillLevel" + level]);
        }


        descriptionText.text = SingleInstance<UI_SkillCardPanel>.Instance.skillDescriptionAttributeReplacer(SingleInstance<UI_SkillCardPanel>.Instance.skillDescriptionColorReplacer(smd.Description(level)));

        // Alternating colours stripe the list: levels 2 and 4 get colorOn, and levels 1, 3 and 5
        // get colorOff.
        if (level % 2 == 0)
        {
            bgImage.color = colorOn;
        }
        else
        {
            bgImage.color = colorOff;
        }
    }



    public void setLevelDiamonds(int level)
    {
        foreach (Transform t in levelDiamonds)
        {
            // Sibling indexes start at 0, so for level 3 the children at indexes 0, 1 and 2 stay
            // visible and the rest are hidden.
            if (t.GetSiblingIndex() + 1 <= level)
            {
                t.gameObject.SetActive(true);
            }
            else
            {
                t.gameObject.SetActive(false);
            }
        }
    }


}
