/*
 * This buff gives its owner extra passive skills based on the elements of the other heroes in the
 * party. Each element maps to one fixed passive skill, which is equipped at the player's own level
 * for that skill. Init builds the element-to-skill map from the SkillPool. Run, during battle
 * only, records the owner, equips a skill for each other hero already present and subscribes to
 * HeroSequence.OnHeroAddedInBattle so later heroes count too. Another hero of an element already
 * covered raises that skill's level instead of adding a copy.
 */
using PlayFab;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

[CreateAssetMenu(fileName = "Buff_studio_Pirate", menuName = "Custom/Buff/Pirate")]
public class Buff_Pirate : Buff
{
    /// <summary>
    /// This many levels are added to an existing extra skill for each further hero of the same
    /// element, clamped to the skill's maximum level.
    /// </summary>
    private const int EXTRA_SKILL_LVL_SAME_ELEMENT = 2;

    private GameObject m_buffOwner;

    private SkillMetaData smd_fire;
    private SkillMetaData smd_water;
    private SkillMetaData smd_lightning;
    private SkillMetaData smd_nature;

    private Dictionary<ElementType, SkillMetaData> skills;
    /// <summary>
    /// This map holds the extra skills already granted, by element, so EquipExtraPassiveSkill
    /// upgrades a skill rather than adding it twice.
    /// </summary>
    private Dictionary<ElementType, SkillLogic> existingSkillLogics = new Dictionary<ElementType, SkillLogic>();

    public override bool Init(string data)
    {
        // Skills are looked up by the full type name of each passive skill class.
        this.smd_fire = Singleton<SkillPool>.Instance.GetSkill(typeof(PassiveSkill_ComboExplosiveCrate).ToString());
        this.smd_water = Singleton<SkillPool>.Instance.GetSkill(typeof(PassiveSkill_WaterBall).ToString());
        this.smd_lightning = Singleton<SkillPool>.Instance.GetSkill(typeof(PassiveSkill_ExecutionerFlipper).ToString());
        this.smd_nature = Singleton<SkillPool>.Instance.GetSkill(typeof(PassiveSkill_StrongBallista).ToString());
        this.skills = new Dictionary<ElementType, SkillMetaData>(4) { { ElementType.Fire, this.smd_fire },
            { ElementType.Water, this.smd_water },
            { ElementType.Electricity, this.smd_lightning },
            { ElementType.Nature, this.smd_nature }
        };

        return true;
    }

    public override string GetDescription()
    {
        TextDatabase.UIElementData uiTexts = Singleton<TextDatabase>.Instance.uielementData;

        var sb = new StringBuilder(200);
        try
        {
            sb.Append(base.GetDescription());
            sb.AppendLine();
            var counter = 0;
            foreach (var kvp in skills)
            {
                string elReadableName = ElementRelation.GetElementName(kvp.Key);
                // The colour tag uses the element's UI colour as an RGB hex string with no alpha.
                sb.AppendFormat("<color=#{0}>{1}: </color>", GetElementColorName(kvp.Key), elReadableName);
                sb.AppendFormat(uiTexts.level_format, GetSkillLevel((kvp.Value).ID));
                sb.AppendFormat(" {0}", (kvp.Value).DisplayName);

                // The separators expect exactly four entries: a comma after the first three and a
                // line break after the second, which gives two lines of two skills each.
                counter += 1;
                if (counter < 4)
                {
                    sb.Append(", ");
                }
                if (counter == 2)
                {
                    sb.AppendLine();
                }
            }

            return sb.ToString();
        }
        catch
        {
            // Any failure, such as skills still being null before Init, falls back to the plain
            // description.
            return base.GetDescription();
        }
    }

    public override void Run(GameObject buffOwner)
    {
        // Outside battle nothing is recorded or subscribed, so the unsubscribe in Stop has no
        // effect.
        if(GlobalGameController.GetGameStatus != GlobalGameStatus.battle)
        {
            return;
        }

        m_buffOwner = buffOwner;
        HeroSequence.OnHeroAddedInBattle += this.HeroSequence_OnHeroAddedInBattle;

        var heroes = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros;

        foreach (Hero hero in heroes)
        {
            // The owner's own element grants no skill to the owner.
            if (hero.MyGameObject != buffOwner)
            {
                EquipExtraPassiveSkill(hero.Element);
            }
        }
    }

    public override void Stop()
    {
        m_buffOwner = null;
        HeroSequence.OnHeroAddedInBattle -= this.HeroSequence_OnHeroAddedInBattle;
    }

    private string GetElementColorName(ElementType element)
    {
        Color color = SingleInstance<UI_Global_PriceColorImage>.Instance.elementColor(element);
        string colorName = ColorUtility.ToHtmlStringRGB(color);

        return colorName;
    }

    private void EquipExtraPassiveSkill(ElementType element)
    {
        // For example, a skill at level 3 with a maximum of 5 rises to 5 for the second hero of
        // its element and stays at 5 for the third.
        if (this.existingSkillLogics.TryGetValue(element, out var exstingSkillLogic))
        {
            try
            {
                int level = exstingSkillLogic.Level + EXTRA_SKILL_LVL_SAME_ELEMENT;
                level = Mathf.Clamp(level, 1, exstingSkillLogic.SkillMeta.MaxLevel);
                exstingSkillLogic.Level = level;
                if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM))
                {
                    Debug.LogFormat("Buff Pirate: Upgrade an extra skill {0} to level {1}", exstingSkillLogic.SkillMeta.ID, exstingSkillLogic.Level);
                }
            }
            catch (System.Exception e)
            {
                if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH))
                {
                    Debug.LogErrorFormat("Buff Pirate: Failed to upgrade an extra skill. Exception: {0}", e);
                }
            }
            return;
        }

        // Elements outside the four mapped ones return null and are ignored.
        SkillMetaData skillMeta = this.GetSkillMetaOfElement(element);
        if (skillMeta != null)
        {
            try
            {
                int level = this.GetSkillLevel(skillMeta.ID);
                // The level is clamped to 1..MaxLevel in case the player's level for the skill
                // exceeds its maximum.
                level = Mathf.Clamp(level, 1, skillMeta.MaxLevel);
                var newSkillLogic = Singleton<SkillPool>.Instance.GetSkillLogicInstance(skillMeta.ID, m_buffOwner.transform, level);
                var heroLogic = m_buffOwner.GetComponent<HeroLogic>();
                newSkillLogic.SetOwner(heroLogic.MyHero);
                heroLogic.AddPassiveSkill(newSkillLogic);
                // The skill is recorded only after it is attached. If any step throws, the
                // exception is swallowed, and a later hero of that element tries to create the
                // skill again.
                this.existingSkillLogics[element] = newSkillLogic;
                if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM))
                {
                    Debug.LogFormat("Buff Pirate: Equip an extra skill {0} with level {1}", skillMeta.ID, level);
                }
            }
            catch
            {

            }
        }
    }

    private SkillMetaData GetSkillMetaOfElement(ElementType element)
    {
        SkillMetaData skillMeta = null;
        skills.TryGetValue(element, out skillMeta);
        return skillMeta;
    }

    /// <summary>
    /// A level of 0 or less is treated as 1.
    /// </summary>
    private int GetSkillLevel(string skillId)
    {
        var globalGameController = Singleton<GlobalGameController>.Instance;
        var playerProfile = globalGameController.CurrentPlayer;
        int level = playerProfile.GetSkillLevel(skillId);
        if (level <= 0)
        {
            level = 1;
        }

        return level;
    }

    private void HeroSequence_OnHeroAddedInBattle(Hero hero)
    {
        // When the owner itself joins, a skill is equipped for each other hero already recorded;
        // when any other hero joins, only that hero's element is added.
        if (hero.MyGameObject == m_buffOwner)
        {
            var heroSequence = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence;
            foreach (Hero recordedHero in heroSequence.heros)
            {
                if (recordedHero != hero)
                {
                    this.EquipExtraPassiveSkill(recordedHero.Element);
                }
            }
        }
        else
        {
            this.EquipExtraPassiveSkill(hero.Element);
        }
    }
}
