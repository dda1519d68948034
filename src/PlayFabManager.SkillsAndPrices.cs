/*
 * Links the game's skill and store data to PlayFab. Cloud script calls mark changed skills as new
 * and upgrade skills, and title data is fetched again to rebuild special weeks and survival
 * challenges. Store and catalog prices are read from each item's virtual currency price map, and
 * those prices feed three choices: which currency code an item uses, how its price label and icon
 * look, and whether the player's bank covers the cost. The network methods return at once. Their
 * effects happen later in the success or error callbacks, which write into the current player held
 * by GlobalGameController rather than return values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;
using UnityEngine;
using UnityEngine.UI;

public partial class PlayFabManager : Singleton<PlayFabManager>
{
    /// <summary>
    /// Sends the pending changed skill ids to the UpdateSkillIsNew cloud script. Then, for each
    /// owned skill whose id is pending, it sets the skill's new flag and removes that id from the
    /// pending collection. The error path runs the same local update, so a network failure still
    /// clears the matching ids. Ids that match no owned skill stay pending for a later call.
    /// </summary>
    public void UpdateSkillIsNew()
    {
        // The anonymous object takes its member name from the field, so the script receives a
        // single parameter called changedIDs.
        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest()
        {
            FunctionName = "UpdateSkillIsNew",
            FunctionParameter = new { SkillMetaData.ProgressData.changedIDs },
            GeneratePlayStreamEvent = true
        };

        PlayFabClientAPI.ExecuteCloudScript(request, result =>
        {
            JsonObject jsonResult = (JsonObject)result.FunctionResult;
            try
            {
                // Both fields must be present and code must parse as an integer. A missing field
                // or unparsable code lands in the empty catch, so nothing is flagged and no
                // pending id is removed.
                int Code = int.Parse(jsonResult["code"].ToString());
                string message = jsonResult["msg"].ToString();

                // update success
                if (Code == 101 || Code == 201)
                {
                    // The loop walks ownedSkills by index and only removes from changedIDs, never
                    // from ownedSkills, so the index stays valid while ids are removed.
                    for (int i = 0; i < Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.skillData.ownedSkills.Count; i++)
                    {
                        if (SkillMetaData.ProgressData.changedIDs.Contains(Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.skillData.ownedSkills[i].id))
                        {
                            Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.skillData.ownedSkills[i].isNew = true;
                            SkillMetaData.ProgressData.changedIDs.Remove(Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.skillData.ownedSkills[i].id);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        },
        error =>
        {
            // network issue, consider the update successeful
            for (int i = 0; i < Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.skillData.ownedSkills.Count; i++)
            {
                // Mirrors the success branch exactly, so local state ends up the same whether the
                // server accepted the update or could not be reached.
                if (SkillMetaData.ProgressData.changedIDs.Contains(Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.skillData.ownedSkills[i].id))
                {
                    Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.skillData.ownedSkills[i].isNew = true;
                    SkillMetaData.ProgressData.changedIDs.Remove(Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.skillData.ownedSkills[i].id);
                }
            }
        });
    }

    /// <summary>
    /// Upgrade the skill to next level. The callback will always be invoked.
    /// </summary>
    /// <param name="callback">Whether the upgrade was successed.</param> 
    public void UpgradeSkill(string skillId, OnUpgradeSkillDust callback = null)
    {
        // The skill id is checked locally first, so an unknown id fails without a network call.
        // Every failure path reports level 0 to the callback.
        SkillMetaData skill = Singleton<SkillPool>.Instance.GetSkill(skillId);
        if (skill == null)
        {
            Debug.LogErrorFormat("Failed to upgrade skill <{0}>. The skill id is invalid", skillId);
            if (callback != null)
            {
                callback(false, skillId, 0);
            }

            return;
        }

        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest()
        {
            FunctionName = "UpgradeSkill",
            FunctionParameter = new { skillId },
            GeneratePlayStreamEvent = true
        };

        PlayFabClientAPI.ExecuteCloudScript(request, result =>
        {
            try
            {
                var currentPlayer = Singleton<GlobalGameController>.Instance.CurrentPlayer;
                // The function result is turned back into a string and parsed with Unity's
                // JsonUtility. A null result or malformed JSON throws inside the try and is
                // reported as a failure.
                UpgradeSkillResponse response = JsonUtility.FromJson<UpgradeSkillResponse>(result.FunctionResult.ToString());

                // Only code 1 counts as success. A returned level of 5 or lower sets the skill
                // dust bank to response.balance. A level of 6 or above instead updates the item
                // response.superdustInstanceID to response.superdustBalance. For example, a reply
                // with level 3 touches only the dust bank, and one with level 7 touches only the
                // super dust item.
                if (response.code == 1)
                {
                    // successed                   
                    if (response.level <= 5)
                    {
                        // normal dust
                        currentPlayer.setBank(ItemType.skillDust, response.balance);
                    }
                    else
                    {
                        // super dust
                        currentPlayer.UpdateLocalItem(response.superdustInstanceID, response.superdustBalance);
                    }

                    // The skill is stored at the level the server returned before the callback
                    // runs, so a callback that reads the player's skills already sees the new
                    // level. The try also covers setBank, AddSkill and the callback itself, so an
                    // exception from any of them ends in the catch, which calls the callback with
                    // false.
                    currentPlayer.AddSkill(skillId, response.level);
                    if (callback != null)
                    {
                        callback(true, skillId, response.level);
                    }
                }
                else
                {
                    // failed
                    if (callback != null)
                    {
                        callback(false, skillId, 0);
                    }
                }
            }
            catch (Exception)
            {
                if (callback != null)
                {
                    callback(false, skillId, 0);
                }
            }
        }, error =>
        {
            // network issue
            if (callback != null)
            {
                callback(false, skillId, 0);
            }
        });
    }

    /// <summary>
    /// Rebuilds SpecialWeeks from the cached SpecialWeek entry. If the cache is null or the key is
    /// absent, SpecialWeeks keeps whatever it held before.
    /// </summary>
    void InitSpeicalWeeks()
    {
        string data = string.Empty;
        if (playfabTitleData != null && playfabTitleData.TryGetValue("SpecialWeek", out data))
        {
            SpecialWeeks.Init(data);
        }
    }

    /// <summary>
    /// Get the title data again using certain keys.
    /// </summary>
    /// <param name="keys">The key of data you want to repull.</param>
    /// <param name="callback">Always be invoked</param>
    public void RepullTitleData(List<string> keys, Action<GetTitleDataResult> callback = null, Action<PlayFabError> errorCallback = null)
    {
        // With no cached title data the method returns at once and neither callback runs. This
        // also means the cache is never created here.
        if (playfabTitleData == null)
        {
            return;
        }

        GetTitleDataRequest request = new GetTitleDataRequest
        {
            Keys = keys
        };

        PlayFabClientAPI.GetTitleData(request, result =>
        {
            string data;
            // Only the requested keys are copied into the cache, and only when the reply contains
            // them. A requested key missing from the reply keeps its old cached value rather than
            // being removed.
            foreach (var key in keys)
            {
                data = string.Empty;
                if (result.Data.TryGetValue(key, out data))
                {
                    if (playfabTitleData.ContainsKey(key))
                    {
                        playfabTitleData[key] = data;
                    }
                    else
                    {
                        playfabTitleData.Add(key, data);
                    }
                }
            }

            // Runs after the cache update, so InitSpeicalWeeks reads the new SpecialWeek value
            // whenever the reply included it.
            if (keys.Contains("SpecialWeek"))
            {
                InitSpeicalWeeks();
            }

            string SurvivalChallengesOfWeek = string.Empty;
            // Survival challenges are set up again whenever the reply holds
            // SurvivalChallengesOfWeek, even if that key was not requested. The reset data comes
            // from combinedPlayerInfo.TitleData, not from this reply or the refreshed cache. If
            // that key is absent, TryGetValue leaves resetTimeKey null.
            if (result.Data.TryGetValue("SurvivalChallengesOfWeek", out SurvivalChallengesOfWeek))
            {
                string resetTimeKey = string.Empty;
                combinedPlayerInfo.TitleData.TryGetValue("SurvivalModeWeeklyResetData", out resetTimeKey);
                Singleton<GlobalGameController>.Instance.CurrentSurvivalLevelManager.Init(SurvivalChallengesOfWeek, resetTimeKey);
            }

            if (callback != null)
            {
                callback(result);
            }
        },
        error =>
        {
            // On failure the error is logged and passed only to errorCallback. The success
            // callback is not called and the cache is unchanged.
            Debug.LogError("Cannot get the Title Data of special weeks." + error.ErrorDetails);
            if (errorCallback != null)
            {
                errorCallback(error);
            }
        });
    }
    /// <summary>
    /// Upper-cases only the first character, using the current culture, and keeps the rest as it
    /// is. For example, "zombie roller" becomes "Zombie roller". Null or empty input is returned
    /// unchanged.
    /// </summary>
    public static string firstLetterUpper(string inputString)
    {
        if (inputString != null && inputString.Length > 0)
        {
            return inputString[0].ToString().ToUpper() + inputString.Substring(1);
        }
        else
        {
            return inputString;
        }
    }

    /// <summary>
    /// The string is lower-cased first because TextInfo.ToTitleCase leaves words that are entirely
    /// upper case untouched. With this step, "ZOMBIE ROLLER" becomes "Zombie Roller". The current
    /// thread culture decides the casing rules, and a null str throws.
    /// </summary>
    public static string ToTitleCase(string str)
    {
        System.Globalization.CultureInfo cultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
        System.Globalization.TextInfo textInfo = cultureInfo.TextInfo;
        return textInfo.ToTitleCase(str.ToLower());
    }

    //sets text and color and image sprite for prices text
    public bool setTextPrice(Text theText, Image theImage, StoreItem item)
    {
        // Currencies are tried in the order gems, then gold, then real money. Each currency with a
        // nonzero price overwrites the label, colour and icon. The method returns true as soon as
        // the player's bank covers that price, and otherwise moves on to the next currency. So an
        // item priced in gems and gold that the player cannot afford in gems ends up showing its
        // gold price. If no currency is priced, the label and icon are not touched.
        if (getCodePrice(item, gemCode) != 0)
        {
            theText.text = Convert.ToString(getCodePrice(item, gemCode));
            theText.color = SingleInstance<UI_Global_PriceColorImage>.Instance.getColorFromCodePrice(gemCode, (int)getCodePrice(item, gemCode));
            theImage.sprite = SingleInstance<UI_Global_PriceColorImage>.Instance.gemImage;

            if ((int)getCodePrice(item, gemCode) <= Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.gems]) //check player has enough
            {
                return true;
            }
        }

        if (getCodePrice(item, goldCode) != 0)
        {
            theText.text = Convert.ToString(getCodePrice(item, goldCode));
            theText.color = SingleInstance<UI_Global_PriceColorImage>.Instance.getColorFromCodePrice(goldCode, (int)getCodePrice(item, goldCode));
            theImage.sprite = SingleInstance<UI_Global_PriceColorImage>.Instance.coinImage;

            if ((int)getCodePrice(item, goldCode) <= Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.gold]) //check player has enough
            {
                return true;
            }
        }

        if (getCodePrice(item, realMoneyCode) != 0)
        {
            // Real money prices are in cents and are formatted with the current culture's number
            // format. For example, 199 shows as "$1.99" and 250 shows as "$2.5".
            theText.text = "$" + Convert.ToString((float)getCodePrice(item, realMoneyCode) / 100f);
            theText.color = SingleInstance<UI_Global_PriceColorImage>.Instance.getColorFromCodePrice(goldCode, (int)getCodePrice(item, realMoneyCode));
            theImage.sprite = SingleInstance<UI_Global_PriceColorImage>.Instance.realImage;

            // The icon is made fully transparent for real money prices. No path in these methods
            // sets the colour back, so an Image reused later for a gem or gold price stays
            // invisible.
            theImage.color = new Color(0,0,0,0);

            if ((int)getCodePrice(item, gemCode) <= Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.realMoney]) //check player has enough
            {
                return true;
            }
        }

        //this returns false in cases where there is no price to display or the player can't afford the item.
        return false;
    }

    //sets text and color and image sprite for prices tmp text
    public bool setTextPrice(TMPro.TextMeshProUGUI theText, Image theImage, StoreItem item)
    {

        // Any item whose id contains "_free" shows 0 with the gem icon and counts as affordable
        // without checking the bank. All other items follow the same steps as the Text overload
        // above.
        if (item.ItemId.Contains("_free"))
        {
            theText.text = Convert.ToString("0");
            theText.color = SingleInstance<UI_Global_PriceColorImage>.Instance.getColorFromCodePrice(gemCode, (int)getCodePrice(item, gemCode));
            theImage.sprite = SingleInstance<UI_Global_PriceColorImage>.Instance.gemImage;
            return true;
        }

        if (getCodePrice(item, gemCode) != 0)
        {
            theText.text = Convert.ToString(getCodePrice(item, gemCode));
            theText.color = SingleInstance<UI_Global_PriceColorImage>.Instance.getColorFromCodePrice(gemCode, (int)getCodePrice(item, gemCode));
            theImage.sprite = SingleInstance<UI_Global_PriceColorImage>.Instance.gemImage;

            if ((int)getCodePrice(item, gemCode) <= Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.gems]) //check player has enough
            {
                return true;
            }
        }

        if (getCodePrice(item, goldCode) != 0)
        {
            theText.text = Convert.ToString(getCodePrice(item, goldCode));
            theText.color = SingleInstance<UI_Global_PriceColorImage>.Instance.getColorFromCodePrice(goldCode, (int)getCodePrice(item, goldCode));
            theImage.sprite = SingleInstance<UI_Global_PriceColorImage>.Instance.coinImage;

            if ((int)getCodePrice(item, goldCode) <= Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.gold]) //check player has enough
            {
                return true;
            }
        }

        if (getCodePrice(item, realMoneyCode) != 0)
        {
            theText.text = "$" + Convert.ToString((float)getCodePrice(item, realMoneyCode) / 100f);
            theText.color = SingleInstance<UI_Global_PriceColorImage>.Instance.getColorFromCodePrice(goldCode, (int)getCodePrice(item, realMoneyCode));
            theImage.sprite = SingleInstance<UI_Global_PriceColorImage>.Instance.realImage;

            theImage.color = new Color(0, 0, 0, 0);

            if ((int)getCodePrice(item, gemCode) <= Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.realMoney]) //check player has enough
            {
                return true;
            }
        }

        //this returns false in cases where there is no price to display or the player can't afford the item.
        return false;
    }

    //used for sge energy bar
    public bool setTextPrice(Text theText, Image theImage, int thePrice, string theCode)
    {
        // Here the caller supplies the currency instead of having it looked up, and the label gets
        // the plain number before branching. For real money that number is then replaced with the
        // dollar form. Affordability is a direct comparison with the matching bank entry: a gold
        // price of 300 with 250 gold returns false. An unknown code leaves the number in the label
        // with the previous colour and icon, and returns false.
        theText.text = thePrice.ToString();

        if (theCode == gemCode)
        {
            theText.color = SingleInstance<UI_Global_PriceColorImage>.Instance.getColorFromCodePrice(gemCode, thePrice);
            theImage.sprite = SingleInstance<UI_Global_PriceColorImage>.Instance.gemImage;
            if (thePrice <= Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.gems]) //check player has enough
            {
                return true;
            }
            else
            {
                return false;
            }

        }
        else if (theCode == goldCode)
        {
            theText.color = SingleInstance<UI_Global_PriceColorImage>.Instance.getColorFromCodePrice(goldCode, thePrice);
            theImage.sprite = SingleInstance<UI_Global_PriceColorImage>.Instance.coinImage;

            if (thePrice <= Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.gold]) //check player has enough
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        else if (theCode == realMoneyCode)
        {
            theText.text = "$" + Convert.ToString((float)thePrice / 100f);
            theText.color = SingleInstance<UI_Global_PriceColorImage>.Instance.getColorFromCodePrice(goldCode, thePrice);
            theImage.sprite = SingleInstance<UI_Global_PriceColorImage>.Instance.realImage;

            theImage.color = new Color(0, 0, 0, 0);

            if (thePrice <= Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.realMoney]) //check player has enough
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        //this returns false in cases where there is no price to display or the player can't afford the item.
        return false;
    }

    //used for sge energy bar
    public bool setTextPrice(TMPro.TextMeshProUGUI theText, Image theImage, int thePrice, string theCode)
    {
        // Behaves the same as the Text overload above, but writes to a TextMeshPro label.
        theText.text = thePrice.ToString();

        if (theCode == gemCode)
        {
            theText.color = SingleInstance<UI_Global_PriceColorImage>.Instance.getColorFromCodePrice(gemCode, thePrice);
            theImage.sprite = SingleInstance<UI_Global_PriceColorImage>.Instance.gemImage;
            if (thePrice <= Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.gems]) //check player has enough
            {
                return true;
            }
            else
            {
                return false;
            }

        }
        else if (theCode == goldCode)
        {
            theText.color = SingleInstance<UI_Global_PriceColorImage>.Instance.getColorFromCodePrice(goldCode, thePrice);
            theImage.sprite = SingleInstance<UI_Global_PriceColorImage>.Instance.coinImage;

            if (thePrice <= Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.gold]) //check player has enough
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        else if (theCode == realMoneyCode)
        {
            theText.text = "$" + Convert.ToString((float)thePrice / 100f);
            theText.color = SingleInstance<UI_Global_PriceColorImage>.Instance.getColorFromCodePrice(goldCode, thePrice);
            theImage.sprite = SingleInstance<UI_Global_PriceColorImage>.Instance.realImage;

            theImage.color = new Color(0, 0, 0, 0);

            if (thePrice <= Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.realMoney]) //check player has enough
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        //this returns false in cases where there is no price to display or the player can't afford the item.
        return false;
    }

    /// <summary>
    /// A currency missing from the price map gives 0, because TryGetValue sets the out value to its
    /// default. Callers treat 0 as not priced in that currency.
    /// </summary>
    public uint getCodePrice(StoreItem item, string code)
    {
        uint price;

        item.VirtualCurrencyPrices.TryGetValue(code, out price);

        return price;
    }
    public uint getCodePrice(CatalogItem item, string code)
    {
        uint price;

        item.VirtualCurrencyPrices.TryGetValue(code, out price);

        return price;
    }
	
    /// <summary>
    /// Returns the first priced currency in the same order setTextPrice displays them: gems, gold,
    /// real money.
    /// </summary>
    public string getCode(StoreItem item)
    {
        if (getCodePrice(item, gemCode) != 0)
        {
            return gemCode;
        }
        else if (getCodePrice(item, goldCode) != 0)
        {
            return goldCode;
        }
        else if (getCodePrice(item, realMoneyCode) != 0)
        {
            return realMoneyCode;
        } else
        {
            return gemCode; //0 cost items seem to be free and probably bought with gems. there is no wy of determining at the moment
        }
    }
    public string getCode(CatalogItem item)
    {
        if (getCodePrice(item, gemCode) != 0)
        {
            return gemCode;
        }
        else if (getCodePrice(item, goldCode) != 0)
        {
            return goldCode;
        }
        else if (getCodePrice(item, realMoneyCode) != 0)
        {
            return realMoneyCode;
        }
        else
        {
            return gemCode; //0 cost items seem to be free and probably bought with gems. there is no wy of determining at the moment
        }
    }

    /// <summary>
    /// Coroutine that rebuilds the player's pre-battle purchase list from the store's pre-battle
    /// items, so it has to be started with StartCoroutine. In offline mode it ends at once.
    /// Otherwise it checks every frame until preBattleItemList has at least one entry, and it keeps
    /// waiting for as long as that list stays empty.
    /// </summary>
    IEnumerator setMiscItems()
    {
        if (Singleton<GlobalGameController>.Instance.offlineMode)
            yield break;

        yield return new WaitUntil(()=> miscItemData.preBattleItemList.Count > 0);

        // The list is cleared before refilling, so running this again does not stack entries.
        // Store items that map to no pool item or to a non-prebattle item are dropped. The
        // Contains check keeps each pool item in the list only once.
        Singleton<GlobalGameController>.Instance.CurrentPlayer.purchaseBeforeBattle.Clear();
        foreach (StoreItem item in miscItemData.preBattleItemList)
        {
            ZombieRollerz.Item temp = FindItemFromStoreItem(item);
            if (temp != null && temp is PrebattleItem && !Singleton<GlobalGameController>.Instance.CurrentPlayer.purchaseBeforeBattle.Contains((PrebattleItem)temp))
            {
                Singleton<GlobalGameController>.Instance.CurrentPlayer.purchaseBeforeBattle.Add((PrebattleItem)temp);

            }
        }
        yield break;
    }

    /// <summary>
    /// Matches pool items by exact, case-sensitive id and takes the first match, or null if none
    /// matches. For consumables it writes the store's currency onto the pool object it found, so
    /// anything else reading that pool item sees these values too. The price is only overwritten
    /// when the chosen currency is actually present in the price map.
    /// </summary>
    public ZombieRollerz.Item FindItemFromStoreItem(StoreItem sItem)
    {
        ZombieRollerz.Item item = Singleton<ItemPool>.Instance.items.Find(itm => itm.ItemId.Equals(sItem.ItemId));

        if (item != null && item is IConsumable)
        {
            IConsumable consumable = (IConsumable)item;
            string currCode = requiredCurrency(sItem);

            consumable.Currency = cCodeToCurrency(currCode);
            uint price;

            if (sItem.VirtualCurrencyPrices.TryGetValue(requiredCurrency(sItem), out price))
            {
                consumable.Price = (int)price;
            }
        }

        return item;
    }
    /// <summary>
    /// Catalog counterpart of FindItemFromStoreItem. It uses the same lookup and has the same side
    /// effect on the pool object.
    /// </summary>
    public ZombieRollerz.Item FindItemFromCatalogItem(CatalogItem cItem)
    {
        ZombieRollerz.Item item = Singleton<ItemPool>.Instance.items.Find(itm => itm.ItemId.Equals(cItem.ItemId));

        if (item != null && item is IConsumable)
        {
            IConsumable consumable = (IConsumable)item;
            string currCode = requiredCurrency(cItem);

            consumable.Currency = cCodeToCurrency(currCode);
            uint price;

            if (cItem.VirtualCurrencyPrices.TryGetValue(requiredCurrency(cItem), out price))
            {
                consumable.Price = (int)price;
            }
        }

        return item;
    }

    /// <summary>
    /// Builds the name and description text keys by adding "_n" and "_d" to the catalog id. The
    /// currency and price come from the store item, not the catalog item.
    /// </summary>
    void setGenericItemData(PrebattleItem item, CatalogItem cItem, StoreItem sItem)
    {
        item.DisplayName = Singleton<TextDatabase>.Instance.uielementDict[cItem.ItemId + "_n"];
        item.Description = Singleton<TextDatabase>.Instance.uielementDict[cItem.ItemId + "_d"];
        item.Currency = cCodeToCurrency(requiredCurrency(sItem));
        uint temp;
        // Unlike FindItemFromStoreItem, the price is written even when the lookup fails, which
        // sets it to 0.
        sItem.VirtualCurrencyPrices.TryGetValue(requiredCurrency(sItem), out temp);
        item.Price = (int)temp;
    }


    /// <summary>
    /// Maps each listed ItemType to its currency code. Any other ItemType falls back to the gold
    /// code.
    /// </summary>
    public string CurrencyToCCode(ItemType curr)
    {
        if (curr == ItemType.gold)
        {
            return goldCode;
        }
        else if (curr == ItemType.gems)
        {
            return gemCode;
        }
        else if (curr == ItemType.vitality)
        {
            return vitalityCode;
        }
        else if (curr == ItemType.survivalTicket)
        {
            return survivalTicketsCode;
        }
        else if (curr == ItemType.realMoney)
        {
            return realMoneyCode;
        }
        else if (curr == ItemType.weeklyTicket)
        {
            return weeklyTicketsCode;
        }
        else if (curr == ItemType.dailyScore)
        {
            return dailyScoreCode;
        }
        else if (curr == ItemType.skillDust)
        {
            return skillDustCode;
        }
        else
        {
            return goldCode;
        }
    }

    /// <summary>
    /// Reverse of CurrencyToCCode. A code matching none of the listed constants falls back to
    /// ItemType.gold.
    /// </summary>
    public ItemType cCodeToCurrency(string code)
    {
        if (code == goldCode)
        {
            return ItemType.gold;
        }
        else if (code == gemCode)
        {
            return ItemType.gems;
        }
        else if (code == vitalityCode)
        {
            return ItemType.vitality;
        }
        else if (code == survivalTicketsCode)
        {
            return ItemType.survivalTicket;
        }
        else if (code == realMoneyCode)
        {
            return ItemType.realMoney;
        }
        else if (code == weeklyTicketsCode)
        {
            return ItemType.weeklyTicket;
        }
        else if (code == dailyScoreCode)
        {
            return ItemType.dailyScore;
        }
        else if (code == skillDustCode)
        {
            return ItemType.skillDust;
        }
        else
        {
            return ItemType.gold;
        }
    }

    /// <summary>
    /// Returns the first of six currencies whose price is above 0, or an empty string if none is.
    /// Unlike getCode, gold is checked before gems, so an item priced in both reports gold here but
    /// gems from getCode. Daily score and skill dust prices are not checked.
    /// </summary>
    string requiredCurrency(StoreItem sItem)
    {
        uint temp;
        sItem.VirtualCurrencyPrices.TryGetValue(goldCode, out temp);
        if (temp > 0)
        {
            return goldCode;
        }

        sItem.VirtualCurrencyPrices.TryGetValue(gemCode, out temp);
        if (temp > 0)
        {
            return gemCode;
        }

        sItem.VirtualCurrencyPrices.TryGetValue(realMoneyCode, out temp);
        if (temp > 0)
        {
            return realMoneyCode;
        }

        sItem.VirtualCurrencyPrices.TryGetValue(survivalTicketsCode, out temp);
        if (temp > 0)
        {
            return survivalTicketsCode;
        }

        sItem.VirtualCurrencyPrices.TryGetValue(vitalityCode, out temp);
        if (temp > 0)
        {
            return vitalityCode;
        }

        sItem.VirtualCurrencyPrices.TryGetValue(weeklyTicketsCode, out temp);
        if (temp > 0)
        {
            return weeklyTicketsCode;
        }

        return string.Empty;
    }
    /// <summary>
    /// Catalog counterpart of the store item version above, with the same order and the same
    /// empty-string result.
    /// </summary>
    string requiredCurrency(CatalogItem cItem)
    {
        uint temp;
        cItem.VirtualCurrencyPrices.TryGetValue(goldCode, out temp);
        if (temp > 0)
        {
            return goldCode;
        }

        cItem.VirtualCurrencyPrices.TryGetValue(gemCode, out temp);
        if (temp > 0)
        {
            return gemCode;
        }

        cItem.VirtualCurrencyPrices.TryGetValue(realMoneyCode, out temp);
        if (temp > 0)
        {
            return realMoneyCode;
        }

        cItem.VirtualCurrencyPrices.TryGetValue(survivalTicketsCode, out temp);
        if (temp > 0)
        {
            return survivalTicketsCode;
        }

        cItem.VirtualCurrencyPrices.TryGetValue(vitalityCode, out temp);
        if (temp > 0)
        {
            return vitalityCode;
        }

        cItem.VirtualCurrencyPrices.TryGetValue(weeklyTicketsCode, out temp);
        if (temp > 0)
        {
            return weeklyTicketsCode;
        }

        return string.Empty;
    }

    /// <summary>
    /// Parses a JSON object into a string-to-string dictionary with PlayFab's JsonWrapper.
    /// </summary>
    public static Dictionary<string, string> deserializeString(string data)
    {
        var jsonResult = JsonWrapper.DeserializeObject<Dictionary<string, string>>(data);

        return jsonResult;
    }
    public Dictionary<string, string> deserializeitemIDCustomData(string itemID)
    {
        // The result of getCatalogItem is used without a null check, so itemID has to be one that
        // getCatalogItem can resolve.
        var jsonResult = JsonWrapper.DeserializeObject<Dictionary<string, string>>(getCatalogItem(itemID).CustomData);
        return jsonResult;
    }

    public void customParser(string stringToParse)
    {
    }

    /// <summary>
    /// Returns true only when the code is in the price map with a price above 0. A missing code and
    /// a zero price both give false.
    /// </summary>
    public bool requiresCurrencyToPurchase(string currCode, StoreItem item)
    {
        uint temp;
        if (item.VirtualCurrencyPrices.TryGetValue(currCode, out temp))
        {
            if (temp > 0)
            {
                return true;
            }
        }
        
        return false;
    }

    public void registerWithGuestPlayfab(string username)
    {
        // Each guest account gets its own random password (kept as the saved password for later
        // logins) and an empty email.
        string thePass = Guid.NewGuid().ToString("N");

        registerWithPlayfab(username, thePass, string.Empty);
    }
}
