/*
 * Health pickup that, when dropped, heals the living, injured hero with the lowest current HP at
 * the healingLevel set beforehand.
 */
using UnityEngine;

public class CollectiveHP : CollectiveItem {

	private HealingLevel healingLevel = HealingLevel.Low;

	public void SetHealingLevel(HealingLevel l)
	{
		healingLevel = l;
	}

	#region IDroppable implementation

	public override void OnDrop(int _amount)
	{
		base.OnDrop(_amount); //设置数值并禁止拾取

        Hero targetPlayer = null; //声明回血的目标

        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.Count > 0) //英雄列表里有角色的情况
        {
            foreach (Hero hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
            {
				// E.g. heroes at 0, 50/100, 30/80 and 80/80 HP: the dead and full ones are skipped
				// and 30 is chosen; on equal HP the earlier hero stays.
				if (getHealth(hero) <= 0 || getHealth(hero) == getMaxHealth(hero)) //hero是死掉的或满血的，直接试下个元素
                {
                    continue;
                }

                if (targetPlayer == null) //如果目标为空，取当前hero
                {
                    targetPlayer = hero;
                    continue;
                }

                if (getHealth(hero) < getHealth(targetPlayer))
                {
                    targetPlayer = hero;
                    continue;
                }
            }

            if (targetPlayer == null) //没有合适的目标时，直接回当前英雄
                targetPlayer = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.CurrentHero;
        }

        targetPlayer.MyGameObject.ExecuteEvents<IHealth>(x => x.OnHealed(amount, healingLevel)); //回血控制，实现IHealth接口

        // Reset after each drop, so SetHealingLevel has to be called before every OnDrop that
        // needs a higher level.
        healingLevel = HealingLevel.Low; //最后重置为低级回血
    }

    #endregion

    protected float getHealth(Hero hero)
	{
		return hero.MyGameObject.GetComponent<IHealth>().CurrentHP;
	}

	protected float getMaxHealth(Hero hero)
	{
		return hero.MyGameObject.GetComponent<IHealth>().MaxHP;
	}
}
