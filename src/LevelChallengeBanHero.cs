/*
 * Bans a configured set of heroes for a level. SetCondition parses the comma-separated hero IDs in
 * param1, checks each one against the HeroPool and builds a display sentence from the description
 * plus the heroes' localized names. StartTracking checks the current player's hero sequence only
 * once, when the challenge starts, and fails it if any banned hero is present. StopTracking then
 * resolves the outcome when the battle ends.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelChallengeBanHero : LevelChallenge
{
    /// <summary>
    /// Hero IDs filled by SetCondition and checked by StartTracking. Only IDs that parsed and
    /// matched a hero in the pool get added.
    /// </summary>
    List<int> bannedHeros = new List<int>();

    /// <summary>
    /// The finished condition sentence, built once in SetCondition and returned unchanged by
    /// GetCondition.
    /// </summary>
    string condition;

    public LevelChallengeBanHero()
    {
        type = LevelChallenge.Type.banHero;
    }

    public override string GetCondition()
    {
        // Without text data, GetCondition returns an empty string even if condition was already
        // built.
        if (m_textData == null)
        {
            return string.Empty;
        }

        return condition;
    }

    public override bool SetCondition(LevelChallengeData data)
    {
        base.SetCondition(data);

        // If the game controller is not initialized, SetCondition returns false before any entry
        // is parsed or any hero is looked up.
        if (!GlobalGameController.initialized)
        {
            return false;
        }

        foreach (var heroIdText in data.param1.Split(','))
        {
            // Empty entries from input such as "3,,7" or a trailing comma are skipped instead of
            // failing the whole condition.
            if (string.IsNullOrEmpty(heroIdText))
            {
                continue;
            }

            int tempID;
            // Each entry must both parse as an int and match a hero ID in the pool. A single bad
            // entry, for example "3,abc", makes SetCondition return false.
            if (int.TryParse(heroIdText, out tempID) && Singleton<HeroPool>.Instance.heros.Find(x => x.ID == tempID) != null)
            {
                bannedHeros.Add(tempID);
            }
            else
            {
                return false;
            }
        }

        // The sentence starts with the description and gets each banned hero's name appended,
        // followed by ", ".
        condition = m_textData.description;

        char[] charsToTrim = { ',', ' ' };
        {
            string heroName = string.Empty;
            foreach (var ID in bannedHeros)
            {
                var hero = Singleton<HeroPool>.Instance.heros.Find(h => h.ID == ID);
                // Each name is looked up in the UI text table under the normalized hero name plus
                // "_s". If the key is missing, the hero's raw Name is used.
                if (!Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(hero.Name.KeepAlphabeticalAndTransToLower() + "_s", out heroName))
                {
                    heroName = hero.Name;
                }

                condition = condition + heroName + ", ";
            }
            // Strips the last ", " so that IDs 3 and 7 give description + "A, B" rather than "A,
            // B, ". Any commas or spaces that end the description itself are also trimmed.
            condition = condition.TrimEnd(charsToTrim);
            return true;
        }
    }

    public override void StartTracking()
    {
        state = State.running;

        foreach (var heroBanned in bannedHeros)
        {
            // One banned hero found in the starting lineup is enough to fail the challenge, and
            // the loop stops there.
            if (Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.Find(x => x.ID == heroBanned) != null)
            {
                state = State.failed;
                return;
            }
        }
    }

    public override void StopTracking()
    {
        // A finished battle that was not won always fails the challenge. Otherwise a still-running
        // challenge has no failure recorded, so CheckResult passes and Succeed is called.
        if (SingleInstance<BattleController>.Instance.CurrentBattleState == BattleController.State.battleOver &&
            SingleInstance<BattleController>.Instance.CurrentBattleResult != BattleController.Result.win)
        {
            state = LevelChallenge.State.failed;
        }
        else if (state == LevelChallenge.State.running)
        {
            if (CheckResult())
            {
                Succeed();
            }
            else
            {
                Fail();
            }
        }
    }

    public override string GetProgressInfo()
    {
        // Maps state to the shared general texts. States with no text, such as completedOnce, show
        // nothing.
        if (state == LevelChallenge.State.completedOnce)
        {
            return string.Empty;
        }

        else if (state == LevelChallenge.State.running ||
                 state == LevelChallenge.State.failed)
        {
            if (state == State.running)
            {
                return generalText_Running;
            }
            else
            {
                return generalText_Failed;
            }
        }

        else if (state == LevelChallenge.State.success)
        {
            return generalText_Success;
        }

        else
        {
            return string.Empty;
        }
    }

    protected override bool CheckResult()
    {
        // Passes unless StartTracking has already marked the challenge failed.
        return state != State.failed;
    }
}
