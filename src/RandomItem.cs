/*
 * Random box item whose real content is encoded in its item type name. createRandomItem builds one
 * from a type name and copies the store and flag fields of another item. GetDisplayName returns
 * the shared random box text, and GetDescription picks a localized template by type name. For
 * ranged kinds the name carries two numbers after underscores, which getDetails extracts so the
 * text can state one value or a choice of two.
 */
using UnityEngine;
using System;
using ZombieRollerz;

[Serializable]
public class RandomItem : Item
{
    public RandomItem()
    {
        
    }

    /// <summary>
    /// Enum.Parse is case-sensitive here and throws ArgumentException when name is not an ItemType
    /// member, so the caller must pass an exact enum name. The fields of convertedItem are read
    /// without a null check.
    /// </summary>
    public static RandomItem createRandomItem(string name, string imageURL, Item convertedItem)
    {
        RandomItem target = new RandomItem();
        target.Type = (ItemType)Enum.Parse(typeof(ItemType), name);
        target.ItemId = "RandomBox_" + target.Type;
        target.ItemImageUrl = imageURL;
        // GetDisplayName ignores DisplayName, and GetDescription never falls back to Description,
        // so these fixed texts reach only other readers of the fields.
        target.DisplayName = "Random Box";
        target.Description = "Random Box Description";
        target.VirtualCurrencyPrices = convertedItem.VirtualCurrencyPrices;
        target.RealCurrencyPrices = convertedItem.RealCurrencyPrices;
        target.Tags = convertedItem.Tags;
        target.CustomData = convertedItem.CustomData;
        target.Consumable = convertedItem.Consumable;
        target.Container = convertedItem.Container;
        target.Bundle = convertedItem.Bundle;
        target.CanBecomeCharacter = convertedItem.CanBecomeCharacter;
        target.IsStackable = convertedItem.IsStackable;
        target.IsTradable = convertedItem.IsTradable;
        return target;
    }

    public override string GetDisplayName()
    {
        return Singleton<TextDatabase>.Instance.uielementData.RandomBox;
    }

    public override string GetDescription {
        get {
            // The exact hero stone kinds are tested first. The remaining branches match substrings
            // of the type name, so a name like "randomPUStone_3_5" reaches the PU stone branch.
            string strKey = base.Type.ToString();
            if (this.Type == ItemType.randomHeroStone)
            {
                return Singleton<TextDatabase>.Instance.uielementData.rewardRandomHeroStone;
            }
            else if (this.Type == ItemType.randomHeroStone_Owned)
            {
                return Singleton<TextDatabase>.Instance.uielementData.rewardRandomHeroStone_Owned;
            }
            else if (this.Type == ItemType.randomHeroStone_Upgradeable)
            {
                return Singleton<TextDatabase>.Instance.uielementData.rewardRandomHeroStone_Upgradeable;
            }
            else if (strKey.Contains("randomPUStone"))
            {
                //Normal format: randomPUStone_x_y
                int x = 0;
                int y = 0;
                if (this.getDetails(strKey, out x, out y))
                {
                    // Formatting happens in two stages. The single or "or" phrase is first
                    // inserted into the template, and the numbers are then filled into the result,
                    // so those phrases must carry the number placeholders. For "randomPUStone_4_4"
                    // only 4 is passed; for "randomPUStone_3_5" both 3 and 5 are.
                    if (x == y)
                    {
                        string strFormat = string.Format(Singleton<TextDatabase>.Instance.uielementData.rewardRandomPUStone, Singleton<TextDatabase>.Instance.uielementData.rewardRandomSingle);
                        return string.Format(strFormat, x);
                    } else
                    {
                        string strFormat = string.Format(Singleton<TextDatabase>.Instance.uielementData.rewardRandomPUStone, Singleton<TextDatabase>.Instance.uielementData.rewardRandomOr);
                        return string.Format(strFormat, x, y);
                    }
                } else
                {
                    // Reached when the type name lacks two integer parts, such as a bare
                    // "randomPUStone".
                    return "Obtain a random PU Stone";
                }
                
            } else if (strKey.Contains("randomHeroPUStone"))
            {
                //Normal format: randomHeroPUStone_x_y
                int x = 0;
                int y = 0;
                if (this.getDetails(strKey, out x, out y))
                {
                    if (x == y)
                    {
                        string strFormat = string.Format(Singleton<TextDatabase>.Instance.uielementData.rewardRandomHeroPUStone, Singleton<TextDatabase>.Instance.uielementData.rewardRandomSingle);
                        return string.Format(strFormat, x);
                    }
                    else
                    {
                        string strFormat = string.Format(Singleton<TextDatabase>.Instance.uielementData.rewardRandomHeroPUStone, Singleton<TextDatabase>.Instance.uielementData.rewardRandomOr);
                        return string.Format(strFormat, x, y);
                    }
                }
                else
                {
                    return "Obtain a random Hero stone or PU Stone";
                }
            }
            else if (strKey.Contains("randomOwnedPUStone"))
            {
                //Normal format: randomOwnedPUStone_x_y
                int x = 0;
                int y = 0;
                // This uses the same parsing and two-stage formatting with the owned-stone
                // template. A failed parse falls back to the shared hero-or-PU stone text.
                if (this.getDetails(strKey, out x, out y))
                {
                    if (x == y)
                    {
                        string strFormat = string.Format(Singleton<TextDatabase>.Instance.uielementData.rewardRandomOwnedPUStone, Singleton<TextDatabase>.Instance.uielementData.rewardRandomSingle);
                        return string.Format(strFormat, x);
                    }
                    else
                    {
                        string strFormat = string.Format(Singleton<TextDatabase>.Instance.uielementData.rewardRandomOwnedPUStone, Singleton<TextDatabase>.Instance.uielementData.rewardRandomOr);
                        return string.Format(strFormat, x, y);
                    }
                }
                else
                {
                    return "Obtain a random Hero stone or PU Stone";
                }
            }
            else if (strKey.Contains("randomUpgradeablePUStone"))
            {
                //Normal format: randomUpgradeablePUStone_x_y
                int x = 0;
                int y = 0;
                // Same pattern again, with the upgradeable-stone template.
                if (this.getDetails(strKey, out x, out y))
                {
                    if (x == y)
                    {
                        string strFormat = string.Format(Singleton<TextDatabase>.Instance.uielementData.rewardRandomUpgradeablePUStone, Singleton<TextDatabase>.Instance.uielementData.rewardRandomSingle);
                        return string.Format(strFormat, x);
                    }
                    else
                    {
                        string strFormat = string.Format(Singleton<TextDatabase>.Instance.uielementData.rewardRandomUpgradeablePUStone, Singleton<TextDatabase>.Instance.uielementData.rewardRandomOr);
                        return string.Format(strFormat, x, y);
                    }
                }
                else
                {
                    return "Obtain a random Hero stone or PU Stone";
                }
            }
            else if (strKey.Contains("randomHeroCharacter"))
            {
                //Normal format: randomHeroCharacter_x_y
                int x = 0;
                int y = 0;
                if (this.getDetails(strKey, out x, out y))
                {
                    // Unlike the stone branches, the single case formats the hero template
                    // directly with x and inserts no single phrase; the ranged case still inserts
                    // the "or" phrase first.
                    if(x == y)
                    {
                        return string.Format(Singleton<TextDatabase>.Instance.uielementData.rewardRandomHeroCharacter, x);
                    } else
                    {
                        string strFormat = string.Format(Singleton<TextDatabase>.Instance.uielementData.rewardRandomHeroCharacter, Singleton<TextDatabase>.Instance.uielementData.rewardRandomOr);
                        return string.Format(strFormat, x, y);
                    }
                }
                else
                {
                    return "Obtain a random Hero";
                }
            } 

            // A type whose name matches no branch gets an empty description.
            return string.Empty;

        }
    }

    /// <summary>
    /// Accepts only names with exactly two underscores whose second and third parts are integers.
    /// "randomHeroCharacter_2_4" gives x 2, y 4 and true, while "randomHeroCharacter_2" or
    /// "a_b_c_d" give false. x and y are set to 0 first, but after a failed second parse x may
    /// already hold a number, so callers check the result before using them.
    /// </summary>
    public bool getDetails(string input, out int x, out int y)
    {
        x = 0;
        y = 0;
        string[] strSplit = input.Split(new char[] { '_' });
        if(strSplit.Length != 3)
        {
            return false;
        }

        if (!int.TryParse(strSplit[1], out x))
        {
            return false;
        }

        if (!int.TryParse(strSplit[2], out y))
        {
            return false;
        }

        return true;

    }

}
