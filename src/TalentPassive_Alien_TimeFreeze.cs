/*
 * Gives ships a dodgeChance of taking no damage. Start hooks DamagableShip.beforeSufferDamage, and
 * each incoming hit rolls a random number; a dodge zeroes the damage through the ref parameter.
 * When the attacker is on the enemy layer and accepts effects, it also gets a pooled timestop
 * effect with duration 10. End and Clear both unhook the handler.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Globalization;

public class TalentPassive_Alien_TimeFreeze : TalentPassive
{
    float dodgeChance = 0.2f;

    private BattleEffect.BasicParam timestopParam;


    public TalentPassive_Alien_TimeFreeze(Talent.SerializedData _data)
    {
        data = _data;
        if (!float.TryParse(_data.param_1, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out dodgeChance))
        {
            dodgeChance = 0.2f;
        }
        // Built once in the constructor and reused for every timestop this talent requests.
        timestopParam = new BattleEffect.BasicParam()
        {
            duration = 10,
        };
    }

    public override string GetDescription()
    {
        try
        {
            // Shown as a percentage: 0.2 becomes 20.
            return string.Format(Singleton<TextDatabase>.Instance.uielementDict[data.className + "_d"], dodgeChance * 100);
        }
        catch (System.Exception)
        {

            // Any exception falls back to the base description, not only a format error.
            return base.GetDescription();
        }
    }

    public override void Start(Hero hero)
    {
        base.Start(hero);
        if (SingleInstance<BattleController>.Instance != null)
        {
            DamagableShip.beforeSufferDamage += BeforeShipSufferDamage;
        }

    }


    public override void End(Hero hero)
    {

        base.End(hero);
        if (SingleInstance<BattleController>.Instance != null)
        {
            DamagableShip.beforeSufferDamage -= BeforeShipSufferDamage;
        }
    }

    public override void Clear()
    {
        base.Clear();
        if (SingleInstance<BattleController>.Instance != null)
        {
            DamagableShip.beforeSufferDamage -= BeforeShipSufferDamage;
        }
    }

    private void BeforeShipSufferDamage(DamagableShip ship, ref CalculatedDamageData damageData)
    {
        // Random.Range with floats includes both ends, so dodgeChance 0.2 dodges rolls from 0 to
        // 0.2, about one hit in five, and a value of 1 or more dodges every hit.
        float chance = UnityEngine.Random.Range(0f, 1f);
        if (chance <= dodgeChance)
        {
            if (damageData.source != null && damageData.source.HasLayer(GlobalSettings.enemyLayer))
            {
                if (ExecuteEvents.CanHandleEvent<IEffectable>(damageData.source))
                {
                    var timestop = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.timestop, timestopParam, Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);
                    if (timestop != null)
                    {
                        ExecuteEvents.Execute<IEffectable>(damageData.source, null,
                        (x, y) =>
                        {
                            x.Add(timestop);
                        }
                        );
                    }

                }

            }
            // Zeroed on every dodge, whether or not the source received the timestop.
            damageData.damage = 0;
        }
    }




}
