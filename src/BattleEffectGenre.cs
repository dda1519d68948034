using System;

/// <summary>
/// Powers of two so genres combine. Example: dot | debuff is 48. Bit 1 is unused.
/// </summary>
[Flags]
public enum BattleEffectGenre
{
    none = 0,
    dance = 2,  //动能
    faint = 4, //冰冻
    speedMod = 8, //速度修饰
    dot = 16, //持续伤害
    debuff = 32, //减益
    blind = 64, //致盲
    physics = 128, //物理效果
    ignoreImmunity = 256, //忽略免疫
}
