/*
 * Each zombie activated while tracking that has a ranged attack component gets its maximum HP
 * scaled by hpMul and refilled. A per-frame coroutine then keeps it invulnerable except while it
 * is attacking or casting. The handler is attached and detached with the zombie activation event.
 */
using UnityEngine;
using System.Collections;

public class LevelChallengeSuperRanger : LevelChallengeMod
{
    AttributeModifier hpModifier;

    float hpMul = 0.05f;

    public LevelChallengeSuperRanger ()
    {
        type = Type.superRanger;
    }

    public override string GetCondition ()
    {
        try
        {
            // hpMul of 0.05 is shown as 5.
            return string.Format(m_textData.description, 100 * hpMul);
        }
        catch
        {
            return base.GetCondition();
        }
    }

    public override void StartTracking()
    {
        base.StartTracking();

        ZombieLogic.OnZombieActivated += ZombieLogic_OnZombieActivated;
    }

    public override void StopTracking()
    {
        base.StopTracking();

        ZombieLogic.OnZombieActivated -= ZombieLogic_OnZombieActivated;
    }

    void ZombieLogic_OnZombieActivated(ZombieLogic zombieLogic)
    {
        var ranger = zombieLogic.GetComponent<BasicCharacterRangeAttack>();
        if (ranger != null)
        {
            try
            {
                var zombie = zombieLogic.ZombieInstance;
                zombie.GetAttribute(CharacterAttributeName.Health).AddModifier(hpModifier);
                var hpLogic = zombieLogic.GetComponent<IHealth>();
                // With hpMul 0.05, a MaxHP of 200 becomes 10, and current HP is then set to that
                // new maximum.
                hpLogic.MaxHP = Mathf.RoundToInt(hpMul * hpLogic.MaxHP);
                hpLogic.CurrentHP = hpLogic.MaxHP;
            }
            catch {}

            zombieLogic.StartCoroutine(ProcessRangedZombie(zombieLogic, ranger));
        }
    }

    IEnumerator ProcessRangedZombie(ZombieLogic zombieLogic, BasicCharacterRangeAttack rangeAttacker)
    {
        IInvulnerable invulnerable = zombieLogic.GetComponent<IInvulnerable>();
        var spellCaster = zombieLogic.GetComponent<BasicCharacterSpellCaster>();
        var effectable = zombieLogic.GetComponent<IEffectable>();
        // The loop stops once the zombie or its ranged attack is destroyed or the zombie is
        // disabled; a zombie without an IInvulnerable component never enters it.
        while (zombieLogic != null && rangeAttacker != null && zombieLogic.isActiveAndEnabled && invulnerable != null)
        {
            if (rangeAttacker.IsAttacking || (spellCaster != null && spellCaster.isCastingSpell))
            {
                if (invulnerable.Invulnerable)
                {
                    invulnerable.ExitInvulnerable();
                }
            }
            else
            {
                if (!invulnerable.Invulnerable)
                {
                    // Outside attacks and spells, invulnerability is entered for 5 seconds
                    // whenever it is not active, and it is left as soon as an attack or cast
                    // begins.
                    invulnerable.EnterInvulnerable(5f);
                }
            }
            yield return null;
        }
    }
}
