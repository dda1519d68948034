/*
 * Reads a spreadsheet sheet stored as XML and writes its XP and rewards into the map level data.
 * Each column from C onward gives a level (row 1), a star tier (row 2) and value rows. Load
 * streams the XML, takes each cell's row and column from the c element's r attribute, and collects
 * numeric text into ExcelColumnData entries. It then sorts the columns, fills in missing level ids
 * and applies each column through UpdateLevelPointWithColumnData, which maps reward rows with
 * GetRewardFromCellData. Finally it triples XP for the updated levels and calls mapData.Save.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System;
using System.Globalization;

namespace ZombieRollerz.Utility
{
/// <summary>
/// One spreadsheet column, holding only rows 7, 12 and 15 onward as cells.
/// </summary>
[Serializable]
public class ExcelColumnData
{
        /// <summary>
        /// -1 marks a column with no row-1 value; Load later copies the level id from the nearest
        /// earlier column.
        /// </summary>
        public int lvlId = -1;
        public int starId;
        /// <summary>
        /// Spreadsheet column number with A = 1, so the first column Load keeps is C = 3.
        /// </summary>
        public int colId;
        public List<CellData> cellDatas;


        [Serializable]
        public class CellData
        {
            public int rowId;
            public int value;
        }
    }

    public static class EconomyDataReader
    {
        /// <summary>
        /// FileMode.Open throws when path does not exist; the existence check above only logs.
        /// Levels in mapData.levelMetaDataList are changed in place.
        /// </summary>
        public static void Load(string path, MapLevelDataList mapData)
        {
            List<ExcelColumnData> rawCellDatas = new List<ExcelColumnData>();

            // These hold the coordinates of the most recent c element, so the text nodes that
            // follow it are credited to that cell.
            int colId = 1;
            int rowId = 1;
            int lvlId = 1;

            FileInfo fileInfo = new FileInfo(path);
            Debug.Log("File exists? " + fileInfo.Exists);

            using (FileStream stream = new FileStream(path, FileMode.Open))
            using (XmlReader reader = XmlReader.Create(stream))
            {
                reader.MoveToContent();
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            // The r attribute is a cell reference such as "D15", which gives row
                            // 15 and column 4.
                            if (reader.Name.Equals("c"))
                            {

                                int newRowId = GetRowIdFromExcelColumnName(reader.GetAttribute("r"));

                                rowId = newRowId;

                                colId = GetColumnIdFromExcelColumnName(reader.GetAttribute("r"));
                            }
                            break;
                        case XmlNodeType.Text:
                            // A column entry is created only for colId above 2, so text in columns
                            // A and B is ignored.
                            ExcelColumnData colData = rawCellDatas.Find(col => col.colId == colId);
                            if (colData == null && colId > 2)
                            {
                                colData = new ExcelColumnData { colId = colId, cellDatas = new List<ExcelColumnData.CellData>() };
                                rawCellDatas.Add(colData);
                            }

                            if (colData != null)
                            {
                                // A new cell is added to the column only when its row is one of
                                // those kept below.
                                ExcelColumnData.CellData curCell = colData.cellDatas.Find(cd => cd.rowId == rowId);
                                if(curCell == null)
                                {
                                    curCell = new ExcelColumnData.CellData { rowId = rowId };
                                }

                                float cellValue = 0;
                                // Invariant culture with thousands separators allowed, so
                                // "1,250.6" parses and rounds to 1251.
                                if(float.TryParse(reader.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out cellValue))
                                {
                                    int primaryValue = Mathf.RoundToInt(cellValue);

                                    // Row 1 sets the level id and row 2 the star tier. Other rows
                                    // are parsed, but only 7, 12 and 15 onward are stored.
                                    if (rowId == 1)
                                    {
                                        lvlId = primaryValue;
                                        colData.lvlId = lvlId;
                                    }
                                    else if(rowId == 2)
                                    {
                                        colData.starId = primaryValue;
                                    }
                                    else if (rowId >= 15 || rowId == 7 || rowId == 12)
                                    {
                                        curCell.value = primaryValue;
                                        colData.cellDatas.Add(curCell);
                                    }
                                }
                                else
                                {
                                    Debug.LogErrorFormat("Failed to parse reader value <{0}> to col data value: col<{1}> row<{2}>", reader.Value, colData.colId, curCell.rowId);
                                }
                            }



                            break;
                    }
                }

                reader.Close();
            }


            // Sorting puts the columns in sheet order, which the level-id fill-in below depends
            // on.
            rawCellDatas.Sort((ExcelColumnData c1, ExcelColumnData c2) => { return c1.colId.CompareTo(c2.colId); });

            // A column without a row-1 id inherits the last id to its left: C=73, D=-1, E=-1 all
            // become 73. A leading column with no id gets 0, and the range check then skips it.
            int curLvlId = 0;
            foreach(ExcelColumnData col in rawCellDatas)
            {
                if(col.lvlId == -1)
                {
                    col.lvlId = curLvlId;
                }
                else
                {
                    curLvlId = col.lvlId;
                }
            }

            HashSet<int> updatedLevelIds = new HashSet<int>();
            for (int i = 0; i < rawCellDatas.Count; ++i)
            {
                ExcelColumnData data = rawCellDatas[i];
                int levelId = data.lvlId;

                // Only levels 73 to 99 are updated; any other id is logged and skipped.
                if (levelId < 73 || levelId > 99)
                {
                    Debug.LogErrorFormat("Pass column data with level id {0}.", levelId);
                    continue;
                }

                LevelPointMetaData rawData = mapData.levelMetaDataList.Find(lvl => lvl.id == levelId);
                if (rawData == null)
                {
                    Debug.LogErrorFormat("Failed to find level with id {0}.", levelId);
                    continue;
                }

                UpdateLevelPointWithColumnData(rawData, data);
                // A level counts as updated only when its star index fits its rewards list, the
                // same bound UpdateLevelPointWithColumnData uses before it changes anything.
                int starIndex = data.starId - 1;
                if (starIndex >= 0 && starIndex < rawData.starRatingParameters.rewards.Count)
                {
                    updatedLevelIds.Add(levelId);
                }

                Debug.LogFormat("Update level {0}.", levelId);
            }


            // A separate pass over all levels scales each updated level's XP once, however many
            // columns fed it.
            for (int i = 0; i < mapData.levelMetaDataList.Count; ++i)
            {
                LevelPointMetaData rawData = mapData.levelMetaDataList[i];
                if (rawData.id < 73 || rawData.id > 99 || !updatedLevelIds.Contains(rawData.id))
                {
                    Debug.LogErrorFormat("Pass column data with level id {0}.", rawData.id);
                    continue;
                }

                StarRatingDynamicParameters param = rawData.starRatingParameters;
                // Only ids 73 to 99 reach here, so the ×3 branch applies: a row-7 value of 40
                // becomes a normalXp of 120.
                if (rawData.id < 200)
                {
                    if (rawData.id > 7)
                    {
                        param.normalXp *= 3;
                        param.eliteXp *= 3;
                    }
                    else if (rawData.id > 3)
                    {
                        param.normalXp *= 2;
                        param.eliteXp *= 2;
                    }

                    rawData.starRatingParameters = param;
                }
            }

            mapData.Save();
        }

        /// <summary>
        /// Applies one column to its level's star tier. The tier's reward list is replaced by
        /// rewards built from the column's cells, and normalXp and eliteXp are overwritten from
        /// rows 7 and 12. A star of 0 or missing, or a star beyond the rewards list, changes
        /// nothing and is logged.
        /// </summary>
        private static void UpdateLevelPointWithColumnData(LevelPointMetaData levelMetaData, ExcelColumnData columnData)
        {
            StarRatingDynamicParameters param = levelMetaData.starRatingParameters;
            // The column data is corresponding to the star, however the star is from 1 to 3. Therefore, we need to subtract 1 here.
            int correctStarId = columnData.starId - 1;
            if (correctStarId <= -1)
            {
                Debug.LogErrorFormat("The star of level {0} is less than 0. Colum Id: {1}", columnData.lvlId, columnData.colId);
                return;
            }
            if (correctStarId < param.rewards.Count)
            {
                RewardListData rewardListData = param.rewards[correctStarId];
                // The tier's previous rewards are discarded, so a column with no valid reward
                // cells leaves the tier empty.
                rewardListData.rewardList = new List<Reward>();
                for (int i = 0; i < columnData.cellDatas.Count; ++i)
                {
                    ExcelColumnData.CellData cellData = columnData.cellDatas[i];
                    // Rows 7 and 12 hold XP, not rewards. Every column of a level writes them, so
                    // the rightmost column applied sets the final value.
                    if (cellData.rowId == 7)
                    {
                        param.normalXp = cellData.value;
                        continue;
                    }
                    else if (cellData.rowId == 12)
                    {
                        param.eliteXp = cellData.value;
                        continue;
                    }

                    Reward reward = GetRewardFromCellData(columnData.cellDatas[i]);
                    if (reward.myRewardType != ItemType.none && reward.amount > 0)
                    {
                        rewardListData.rewardList.Add(reward);
                        Debug.LogFormat("Level {0}'s {1} reward is updated: reward type {2}, amount {3}, param 1: {4}, param 2: {5}.", levelMetaData.id, correctStarId, reward.myRewardType, reward.amount, reward.param_1, reward.param_2);
                    }
                    else
                    {
                        Debug.LogErrorFormat("Level {0}'s {1} reward is empty: reward type {2}, amount {3}, param 1: {4}, param 2: {5}.", levelMetaData.id, correctStarId, reward.myRewardType, reward.amount, reward.param_1, reward.param_2);
                    }
                }

                param.rewards[correctStarId] = rewardListData;

                // The fourth tier on levels below 900 also resets superRewards to one gem plus the
                // tier's first gold reward, if it has one.
                if (correctStarId == 3 && levelMetaData.id < 900 && rewardListData.rewardList != null)
                {
                    param.superRewards.Clear();
                    param.superRewards.Add(new Reward(ItemType.gems, 1));
                    int goldIndex = rewardListData.rewardList.FindIndex((Reward r) => r.myRewardType == ItemType.gold);
                    if (goldIndex >= 0)
                    {
                        param.superRewards.Add(rewardListData.rewardList[goldIndex]);
                    }
                }

                levelMetaData.starRatingParameters = param;
            }
            else
            {
                Debug.LogErrorFormat("The star of level {0} is less than star rating param loot list amount. Star: {1} vs Reward List: {2}", columnData.lvlId, correctStarId, param.rewards.Count);
            }
        }

        /// <summary>
        /// Turns a kept cell's row into a reward, with the cell value as the amount. Rows 49 and up
        /// are shifted down by 34 to reuse the same table: row 52 becomes 18, a satellite stone
        /// with second parameter "2". Zero or negative amounts, and rows that land outside 15–46,
        /// give Reward.None.
        /// </summary>
        private static Reward GetRewardFromCellData(ExcelColumnData.CellData cellData)
        {
            int amount = cellData.value;
            int reward_id = 0;

            if (amount <= 0)
                return Reward.None;

            reward_id = cellData.rowId;
            if (reward_id >= 49)
                reward_id -= 34;

            switch(reward_id)
            {
                // Row layout: 15 gold, 16 gems, 17–32 power-up stones in blocks of four per genre,
                // 33–40 soul stones, 41 vitality, 42–44 XP potions, 45 weekly ticket and 46
                // survival ticket.
                case 15:
                    return new Reward(ItemType.gold, amount);
                case 16:
                    return new Reward(ItemType.gems, amount);
                case 17:
                    return new Reward(ItemType.powerupStone, amount, PowerUp.Genre.satellite.ToString(), "1");
                case 18:
                    return new Reward(ItemType.powerupStone, amount, PowerUp.Genre.satellite.ToString(), "2");
                case 19:
                    return new Reward(ItemType.powerupStone, amount, PowerUp.Genre.satellite.ToString(), "3");
                case 20:
                    return new Reward(ItemType.powerupStone, amount, PowerUp.Genre.satellite.ToString(), "4");
                case 21:
                    return new Reward(ItemType.powerupStone, amount, PowerUp.Genre.tail.ToString(), "1");
                case 22:
                    return new Reward(ItemType.powerupStone, amount, PowerUp.Genre.tail.ToString(), "2");
                case 23:
                    return new Reward(ItemType.powerupStone, amount, PowerUp.Genre.tail.ToString(), "3");
                case 24:
                    return new Reward(ItemType.powerupStone, amount, PowerUp.Genre.tail.ToString(), "4");
                case 25:
                    return new Reward(ItemType.powerupStone, amount, PowerUp.Genre.harass.ToString(), "1");
                case 26:
                    return new Reward(ItemType.powerupStone, amount, PowerUp.Genre.harass.ToString(), "2");
                case 27:
                    return new Reward(ItemType.powerupStone, amount, PowerUp.Genre.harass.ToString(), "3");
                case 28:
                    return new Reward(ItemType.powerupStone, amount, PowerUp.Genre.harass.ToString(), "4");
                case 29:
                    return new Reward(ItemType.powerupStone, amount, PowerUp.Genre.vampire.ToString(), "1");
                case 30:
                    return new Reward(ItemType.powerupStone, amount, PowerUp.Genre.vampire.ToString(), "2");
                case 31:
                    return new Reward(ItemType.powerupStone, amount, PowerUp.Genre.vampire.ToString(), "3");
                case 32:
                    return new Reward(ItemType.powerupStone, amount, PowerUp.Genre.vampire.ToString(), "4");
                case 33:
                    return new Reward(ItemType.soulStone, amount, "10001", string.Empty);
                case 34:
                    return new Reward(ItemType.soulStone, amount, "10002", string.Empty);
                case 35:
                    return new Reward(ItemType.soulStone, amount, "10003", string.Empty);
                case 36:
                    return new Reward(ItemType.soulStone, amount, "10004", string.Empty);
                case 37:
                    return new Reward(ItemType.soulStone, amount, "10005", string.Empty);
                case 38:
                    return new Reward(ItemType.soulStone, amount, "10006", string.Empty);
                case 39:
                    return new Reward(ItemType.soulStone, amount, "10007", string.Empty);
                case 40:
                    return new Reward(ItemType.soulStone, amount, "10008", string.Empty);
                case 41:
                    return new Reward(ItemType.vitality, amount);
                case 42:
                    return new Reward(ItemType.xpPotion, amount, "1", string.Empty);
                case 43:
                    return new Reward(ItemType.xpPotion, amount, "2", string.Empty);
                case 44:
                    return new Reward(ItemType.xpPotion, amount, "3", string.Empty);
                case 45:
                    return new Reward(ItemType.weeklyTicket, amount);
                case 46:
                    return new Reward(ItemType.survivalTicket, amount);
            }

            return Reward.None;
        }

        /// <summary>
        /// Returns the first run of digits in a cell reference, so "AB17" gives 17. It returns 0
        /// when there are no digits, and null or empty input throws.
        /// </summary>
        private static int GetRowIdFromExcelColumnName(string columnName)
        {
            if (string.IsNullOrEmpty(columnName))
            {
                throw new ArgumentNullException(columnName + " is not valid.");
            }

            string rowIdStr = System.Text.RegularExpressions.Regex.Match(columnName, @"\d+").Value;

            int rowId = 0;
            Int32.TryParse(rowIdStr, out rowId);
            return rowId;
        }

        private static int GetColumnIdFromExcelColumnName(string columnName)
        {
            if (string.IsNullOrEmpty(columnName))
            {
                throw new ArgumentNullException(columnName + " is not valid.");
            }

            // Strips trailing non-letters, then reads the letters as base 26 with A = 1: "AB17"
            // becomes "AB", which gives 1×26 + 2 = 28. The letters are expected in uppercase.
            System.Text.RegularExpressions.Regex erase = new System.Text.RegularExpressions.Regex("[^a-zA-Z]*$");
            columnName = erase.Replace(columnName, string.Empty);

            var colNum = 0;
            for (var i = 0; i < columnName.Length; i++)
            {
                colNum *= 26;
                colNum += columnName[i] - 'A' + 1;
            }

            return colNum;
        }
    }
}
