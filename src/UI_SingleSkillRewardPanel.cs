using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows one skill given as a reward in battle; its skill button opens the skill's card, where it
/// can be equipped on the hero.
/// </summary>
public class UI_SingleSkillRewardPanel : SingleInstance<UI_SingleSkillRewardPanel>
{
    public GameObject background;
    public GameObject foreground;
    public Button skillButton;
    public Image skillImage;

    private SkillMetaData skill;
    private Hero hero;

    public void setSkillHero(SkillMetaData _skill, Hero _hero)
    {
        skill = _skill;
        hero = _hero;
        skillImage.sprite = skill.Icon;
    }

    public void showPanel()
    {
        background.SetActive(true);
        foreground.SetActive(true);
    }

    public void hidePanel()
    {
        background.SetActive(false);
        foreground.SetActive(false);
    }

    public void OnSkillButtonPressed()
    {
        SingleInstance<UI_SkillCardPanel>.Instance.showPanel();
        SingleInstance<UI_SkillCardPanel>.Instance.SetHero(hero);
        SingleInstance<UI_SkillCardPanel>.Instance.loadSkill(skill, skill.Level, false);
    }
}
