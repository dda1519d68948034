/*
 * Adds nothing to SkillLogic; the passive skills here extend it.
 */
using UnityEngine;

public class PassiveSkill : SkillLogic
{
}
