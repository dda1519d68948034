/*
 * Holds the game's text for one language at a time, along with the font materials for that
 * language. Init runs as a coroutine. It loads three per-language JSON texts through
 * GlobalGameController and deserializes them into DialogData, GameplayData and UIElementData. From
 * the UI data it then builds three lookup tables: every public field by name, level names and
 * descriptions by ID, and week-day names by index. GetOrAddMaterial finds a font material for the
 * current language by a name fragment and caches the result until the next Init. Subscribers to
 * OnSwitchedLanguag are called at the end of each Init.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using System.IO;
using System.Reflection;

/// <summary>
/// Text database.
/// </summary>
public class TextDatabase : Singleton<TextDatabase>
{
    /// <summary>
    /// The TMP font mats.
    /// let's cache up the font Material.
    /// </summary>
    public Dictionary<string, Material> TmpFontMats;

    /// <summary>
    /// The dialog data.
    /// Data for instructor's dialog.
    /// </summary>
    public DialogData dialogData;

    /// <summary>
    /// The gameplay data.
    /// </summary>
    public GameplayData gameplayData;

    /// <summary>
    /// The uielement data.
    /// Data for UI element.
    /// </summary>
    public UIElementData uielementData;

    /// <summary>
    /// The current language.
    /// </summary>
    public Language currentLanguage;

    /// <summary>
    /// The uielement dictionary.
    /// </summary>
    public Dictionary<string, string> uielementDict;

    /// <summary>
    /// The level data dict.
    /// </summary>
    public Dictionary<int, LevelDataWoID> levelDataDict;

    /// <summary>
    /// The week names dict.
    /// </summary>
    public Dictionary<int, string> weekNamesDict;

    /// <summary>
    /// The initialized.
    /// </summary>
    public bool initialized;

    /// <summary>
    /// Raised when the language has been switched.
    /// </summary>
    public static event Action<Language> OnSwitchedLanguag;

    /// <summary>
    /// Fills every data object and lookup table before Init has run. Code that reaches the instance
    /// early therefore finds empty dictionaries and the field-initializer defaults of the three
    /// data classes instead of null. Because the constructor is protected, it cannot be called with
    /// new from outside this class or a subclass.
    /// </summary>
    protected TextDatabase()
    {
        dialogData = new DialogData();
        gameplayData = new GameplayData();
        uielementData = new UIElementData();
        uielementDict = new Dictionary<string, string>();
        levelDataDict = new Dictionary<int, LevelDataWoID>();
        // The capacity of 7 only presizes the table for the seven comma-separated names in the
        // default weekNames string. Init clears and refills it, and the dictionary still grows if
        // a language file supplies more names.
        weekNamesDict = new Dictionary<int, string>(7);
        // Starts empty. Init swaps in a new dictionary on every run, so materials cached under one
        // language are dropped when another language is loaded.
        TmpFontMats = new Dictionary<string, Material>();
    }

    /// <summary>
    /// Both keys are written only by Init, from the language just loaded. Until the first Init
    /// completes they are null, so the two properties below return null before then.
    /// </summary>
    private string key_itemName;
    private string key_itemDescription;

    /// <summary>
    /// Read-only access to key_itemName. After Init it holds the current language's enum member
    /// name followed by _Name. Because it is rebuilt on every Init, it changes along with
    /// currentLanguage.
    /// </summary>
    public string Key_ItemName
    { 
        get
        {
            return key_itemName;
        }
    }

    /// <summary>
    /// Read-only access to key_itemDescription. After Init it holds the current language's enum
    /// member name followed by _Description, built in the same step as Key_ItemName.
    /// </summary>
    public string Key_ItemDescription
    { 
        get
        {
            return key_itemDescription;
        }
    }

    /// <summary>
    /// Paths the dialog.
    /// </summary>
    /// <returns>The dialog.</returns>
    /// Path of dialog data file.
    public static string path_dialog(Language language)
    {
        // The enum member name from ToString becomes the file-name prefix, placed before
        // _Dialog.json under Assets/Resources/Data/Language/. Renaming a Language member therefore
        // changes the file this path points to. Init passes the result to LoadAsset under the key
        // text_dialog.
        return string.Format("Assets/Resources/Data/Language/{0}_Dialog.json", language.ToString());
    }

    /// <summary>
    /// Paths the gameplay.
    /// </summary>
    /// <returns>The gameplay.</returns>
    /// Path of gameplay data file.
    public static string path_gameplay(Language language)
    {
        // Same pattern as path_dialog with the suffix _Gameplay.json. Init loads it under the key
        // text_gameplay and deserializes it into GameplayData.
        return string.Format("Assets/Resources/Data/Language/{0}_Gameplay.json", language.ToString());
    }

    /// <summary>
    /// Paths the uielement.
    /// </summary>
    /// <returns>The uielement.</returns>
    /// Path of UI element data file.
    public static string path_uielement(Language language)
    {
        // Same pattern with the suffix _UIElement.json. Init loads it under the key
        // text_uielement; that file feeds uielementData and, through it, all three lookup
        // dictionaries.
        return string.Format("Assets/Resources/Data/Language/{0}_UIElement.json", language.ToString());
    }

    /// <summary>
    /// Init the specified language.
    /// </summary>
    /// <param name="language">Language.</param>
    public IEnumerator Init(Language language)
    {
        // Init is an iterator, so none of its body runs until the enumerator is advanced, for
        // example by StartCoroutine; calling Init(language) on its own changes nothing. When it is
        // advanced, all the work happens in the first step, before the single yield at the end.
        // The flag is cleared first and is set again only once data, dictionaries and
        // currentLanguage are all in place.
        initialized = false;

        // A fresh, empty cache. GetOrAddMaterial will search the fonts again under the newly
        // loaded language instead of returning materials it picked for the previous one.
        TmpFontMats = new Dictionary<string, Material>();

        // multiLanguageFonts may be null, so ReleaseAllFontAsset is called only when it is set.
        // GetOrAddMaterial applies the same null test before it scans the fonts.
        if (GlobalGameController.Instance.multiLanguageFonts != null)
        {
            GlobalGameController.Instance.multiLanguageFonts.ReleaseAllFontAsset();
        }

        // The three keys given to LoadAsset here, text_dialog, text_gameplay and text_uielement,
        // are the same keys read back with GetConfigurationFile a few lines below. The two sets of
        // calls must use matching names.
        GlobalGameController.Instance.LoadAsset("text_dialog", TextDatabase.path_dialog(language));
        GlobalGameController.Instance.LoadAsset("text_gameplay", TextDatabase.path_gameplay(language));
        GlobalGameController.Instance.LoadAsset("text_uielement", TextDatabase.path_uielement(language));
        // The player's language is recorded before the texts are parsed, so it changes even when
        // the load turns up nothing and the defaults below are used.
        GlobalGameController.Instance.CurrentPlayer.metaInfo.language = language;

        // Assign dialog data
        string dataRaw = GlobalGameController.Instance.m_Configuration.GetConfigurationFile("text_dialog");
        // Only the dialog text decides between parsing and the fallback branch. The gameplay and
        // UI element texts are read under their own keys and handed to the deserializer inside the
        // same branch.
        string gameplay_dataRaw = GlobalGameController.Instance.m_Configuration.GetConfigurationFile("text_gameplay");
        string uiElement_dataRaw = GlobalGameController.Instance.m_Configuration.GetConfigurationFile("text_uielement");

        // If the dialog text is null or empty, the else branch replaces all three data objects
        // with fresh defaults, not just the dialog one.
        if (!string.IsNullOrEmpty(dataRaw))
        {
            dialogData = JsonIO.Deserialization<DialogData>(dataRaw);
            gameplayData = JsonIO.Deserialization<GameplayData>(gameplay_dataRaw);
            uielementData = JsonIO.Deserialization<UIElementData>(uiElement_dataRaw);
            // A null result from the deserializer is replaced with a default instance. After this
            // branch none of the three data fields is null, which the reflection and weekNames
            // steps below depend on when they read uielementData.
            if (dialogData == null)
            {
                dialogData = new DialogData();
            }
            if (gameplayData == null)
            {
                gameplayData = new GameplayData();
            }
            if (uielementData == null)
            {
                uielementData = new UIElementData();
            }
        } else
        {
            // Fresh instances carry the initializer defaults written in the three nested classes.
            // The UI and gameplay text therefore falls back to those built-in strings when the
            // files cannot be read.
            dialogData = new DialogData();
            gameplayData = new GameplayData();
            uielementData = new UIElementData();
            // The error is logged only when the logging utility allows SYSTEM messages at the
            // HIGHEST degree. Either way, Init continues and finishes with the default text.
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.HIGHEST))
            {
                Debug.LogError("Failed to initialize text database. Error: there is some issue loading data file.");
            }
        }

        // Copies UIElementData into a name-to-text table by reflection, so text can be looked up
        // by a field name given as a string. GetFields returns the public fields, so each of them,
        // including the three list fields, becomes a key. Example: if the JSON does not change the
        // field claim, uielementDict["claim"] is set to "Claim".
        FieldInfo[] fields = typeof(UIElementData).GetFields();
        foreach (FieldInfo f in fields)
        {
            object fieldValue = typeof(UIElementData).GetField(f.Name).GetValue(uielementData);
            // The indexer assigns rather than calling Add, so running Init again for another
            // language overwrites existing keys instead of throwing on duplicates. A field whose
            // value is null is stored as null, not as an empty string.
            uielementDict[f.Name] = fieldValue != null ? fieldValue.ToString() : null;
        }

        // levelDataList has no initializer, so it is null in a default instance and in any file
        // that leaves it out. In that case the loop is skipped.
        if (uielementData.levelDataList != null)
        {
            foreach (LevelDataWiID item in uielementData.levelDataList)
            {
                // The ID becomes the dictionary key, and only Name and Desc are kept in the value.
                // Duplicate IDs do not throw: with two entries of ID 5, the later entry's Name and
                // Desc are the ones left.
                this.levelDataDict[item.ID] = new LevelDataWoID() { Name = item.Name, Desc = item.Desc };
            }
        }

        // Split is called directly on weekNames, so the field has to hold a string here; the
        // default holds the seven day names. Split does not trim, so a space after a comma becomes
        // part of the next name.
        string[] weekNameArray = uielementData.weekNames.Split(',');
        // The index counts only the names actually stored, so empty pieces leave no gap in the
        // keys. Example: "Sunday,,Monday" splits into three pieces and yields 0 → Sunday and 1 →
        // Monday. The default string gives keys 0 to 6, with Sunday at 0.
        int weekNameIndex = 0;
        // Cleared before refilling because Add throws on an existing key, and the keys start again
        // at 0 on every Init.
        weekNamesDict.Clear();
        foreach(string weekName in weekNameArray)
        {
            if(!string.IsNullOrEmpty(weekName))
            {
                // Only non-empty pieces reach Add. A trailing comma or a doubled comma therefore
                // neither creates an entry nor uses up an index.
                weekNamesDict.Add(weekNameIndex, weekName);
                ++weekNameIndex;
            }
        }

        // currentLanguage changes only after all the tables have been rebuilt. GetOrAddMaterial
        // reads it through TextDatabase.Instance to choose which font entry to search.
        currentLanguage = language;

        initialized = true;

        // The item keys are formatted from the enum value, whose text form is its member name, so
        // they match the language just loaded. They are set after initialized becomes true but
        // before the event is raised, so handlers already see the new keys.
        key_itemName = string.Format("{0}_Name", currentLanguage);
        key_itemDescription = string.Format("{0}_Description", currentLanguage);

        // The null check avoids invoking an event that has no subscribers, which would throw
        // NullReferenceException. Handlers run synchronously inside Init and receive the new
        // language. The event is raised on every Init, including one that reloads the language
        // already in use.
        if (OnSwitchedLanguag != null)
        {
            OnSwitchedLanguag(currentLanguage);
        }

        // The single yield gives a coroutine caller one frame to wait on. By the time it is
        // reached, all loading and parsing has already happened within the same step.
        yield return null;
    }

    /// <summary>
    /// Gets the o r add material.
    /// </summary>
    /// <returns>The o r add material.</returns>
    /// <param name="materialName">Material name.</param>
    public Material GetOrAddMaterial(string materialName)
    {
        // Finds a TMP font material by a name fragment and caches one result per requested name.
        // The cache key is the exact materialName, but matching uses Contains, so any material
        // whose name includes the fragment qualifies. Example: if the fragment occurs in the names
        // of two materials of the current language's font entry, the first of them in tmpFontMats
        // order is returned.
        if (TmpFontMats.ContainsKey(materialName))
        {
            return TmpFontMats[materialName];
        }
        else
        {
            // res stays null in three cases: multiLanguageFonts is null, no font entry has the
            // current language, or no material name in a matching entry contains the fragment.
            Material res = null;
            // The null test is part of the loop condition, so a missing multiLanguageFonts ends
            // the search before fonts is touched.
            for (int i = 0; GlobalGameController.Instance.multiLanguageFonts != null && i < GlobalGameController.Instance.multiLanguageFonts.fonts.Count; ++i)
            {
                // Compares against the language set by the last Init, read through the singleton
                // instance rather than this. The two are the same object when the method is called
                // on TextDatabase.Instance.
                if (GlobalGameController.Instance.multiLanguageFonts.fonts[i].language == TextDatabase.Instance.currentLanguage)
                {                   
                    for (int j = 0; j < GlobalGameController.Instance.multiLanguageFonts.fonts[i].tmpFontMats.Length; ++j)
                    {
                        // Contains is an ordinal, case-sensitive substring test. A short fragment
                        // can therefore match several material names, and a fragment that differs
                        // only in letter case matches none.
                        if (GlobalGameController.Instance.multiLanguageFonts.fonts[i].tmpFontMats[j].name.Contains(materialName))
                        {
                            res = GlobalGameController.Instance.multiLanguageFonts.fonts[i].tmpFontMats[j];
                            // break leaves only the inner loop over materials; the outer loop
                            // keeps going. If several font entries share the current language, a
                            // match in a later entry replaces one found in an earlier entry.
                            break;
                        }
                    }
                }
            }
            // The result is cached even when it is null. Add cannot hit an existing key here,
            // because this branch runs only when the key is absent. A cached null is returned by
            // the first branch on later calls until Init replaces the cache.
            TmpFontMats.Add(materialName, res);
            return res;
        }
    }

    /// <summary>
    /// The serialized shape of one entry in UIElementData.levelDataList. Init copies its Name and
    /// Desc into a LevelDataWoID stored in levelDataDict under this ID.
    /// </summary>
    [Serializable]
    public class LevelDataWiID
    {
        public int ID;
        public string Name;
        public string Desc;
    }

    /// <summary>
    /// The same Name and Desc pair without the ID. In levelDataDict the ID is the dictionary key
    /// instead, so lookups go by key.
    /// </summary>
    [Serializable]
    public class LevelDataWoID
    {
        public string Name;
        public string Desc;
    }

    /// <summary>
    /// Text for one level challenge: a type, a display name, a description and a progress format.
    /// InitChallengeData builds one of these per LevelChallenge.Type value, using the enum name for
    /// both type and name and the format {0}/{1}, which turns 2 and 5 into 2/5.
    /// </summary>
    [Serializable]
    public class ChallengeTextData
    {
        public string type;
        public string name;
        public string description;
        public string progress;

        /// <summary>
        /// Assigns the four arguments in order. All four are strings, so swapping two of them still
        /// compiles; callers have to keep type, name, description and progress in this order.
        /// </summary>
        public ChallengeTextData(string _type, string _name, string _description, string _progress)
        {
            type = _type;
            name = _name;
            description = _description;
            progress = _progress;
        }
    }

    /// <summary>
    /// Dialog text, mostly one string or string array per situation, plus arrays of
    /// SingleDialogData that pair a speaker with content. The initializer values below are what a
    /// DialogData created with new holds. That is also what Init falls back to when loading fails
    /// or deserialization returns null.
    /// </summary>
    [Serializable]
    public class DialogData
    {

        /// <summary>
        /// buyRevive, ch4intro and DialogsByID have no initializer, so they are null in a new
        /// instance. Readers must allow for null unless the dialog data supplies them.
        /// </summary>
        public SingleDialogData[] buyRevive;
        public SingleDialogData[] ch4intro;
        public List<SingleTimeDialogData> DialogsByID;
        /// <summary>
        /// A single line of text with no format items, so it can be shown as it is without
        /// string.Format.
        /// </summary>
        public string hero_heroPrincess_rescued_princessSleep = "zzzZ";

        /// <summary>
        /// String arrays hold alternative lines for one situation; the defaults have two to four
        /// entries each. Readers should take the count from the array's Length, since a language
        /// file can supply a different number of lines.
        /// </summary>
        public string[] hero_general_death = new string[]
        {
            "Ahhhhh....",
            "No...."
        };
        /// <summary>
        /// This array and hero_clown_rescued_afraid start with identical default lines. They are
        /// separate arrays, so a language file can give each character its own lines.
        /// </summary>
        public string[] hero_bear_rescued_afraid = new string[]
        {
            "I'm so scared!",
            "Look at them all...",
            "Ah, get away from me",
            "Shoot them, please!",
        };

        public string[] hero_clown_rescued_afraid = new string[]
        {
            "I'm so scared!",
            "Look at them all...",
            "Ah, get away from me",
            "Shoot them, please!"
        };

        /// <summary>
        /// The entries contain size rich-text tags, which take effect only in a text component with
        /// rich text enabled; otherwise the tags appear as literal text. Each entry sets its own
        /// size, so the first line is larger than the other two.
        /// </summary>
        public string[] human_ranger_callhelp = new string[]
        {
            "<size=70>Help!</size>",
            "<size=50>Hit this cage!</size>",
            "<size=50>Hit one more time!</size>"
        };

        /// <summary>
        /// Tutorial prompts, one field per prompt. None of them contains a format item, so they can
        /// be shown directly; the capitals in some lines are part of the text.
        /// </summary>
        public string tutorial_tryagain = "Try again!";
        public string tutorial_goodjob = "GOOD JOB!";
        public string tutorial_polarBear_autoChangeHero = "Let me handle this!";
        public string tutorial_polarBear_refuseToChangeHero = "Please trust me. I can handle this!";
        public string turotial_midline_intro = "This battlefield looks very unfriendly...";
        public string tutorial_aimTutorial_midlineKick = "Let me teach you some high-end technique!";
        public string tutorial_aimTutorial_midline2 = "Use both flippers SIMULTANEOUSLY to shoot the ball straight ahead";
        public string tutorial_aimTutorial_emphasize = "Use both flippers SIMULTANEOUSLY!";
        public string tutorial_firstBallDropTutorial = "Balls are unlimited!";
        public string tutorial_setupPoweurpInPrebattle_intro = "You can equip your powerup now. Tap the button under hero's icon to select powerup.";
        public string tutorial_setupPoweurpInPrebattle_praise = "Good job! Now equip other heros as well.";
        public string tutorial_unlockLabPanel = "The laboratory is unlocked! You can upgrade your powerups here.";
        public string tutorial_freeRevive = "You can revive when defeated. The first time is free";
        public string tutorial_firstTimeMeetBoss = "You are facing a boss fight. The boss hp bar is on the top.";
        public string tutorial_changeBall_shootBallIntoFence = "Shoot the ball into the fence.";
        public string tutorial_changeBall_shootBallIntoIcewall = "Shoot the ball into ice wall.";
        public string tutorial_clown = "Try me this time! I am soOoOo good at ENERGY COLLECTION!";
        public string tutorial_element_selectHero = "Select the correct Hero to deal with this zombie.";
        public string tutorial_element_praise = "Smart choice! Let's shoot the ball.";
        public string tutorial_zombie_shield_intro = "These zombies hold a shield! I think our ballista is strong enough to knock them down though.Let's try!";
        public string tutorial_zombie_shield_back = "Very smart! Attacking from the back seems working as well.";
        public string tutorial_clickhere = "Click here!";

        public string skillchange = "Stronger!!!";

        /// <summary>
        /// The content contains the format item {0}, so this line has to go through string.Format
        /// with at least one argument before it is shown. The other two SingleDialogData arrays
        /// below contain no format item.
        /// </summary>
        public SingleDialogData[] gotenoughherostone = new SingleDialogData[]
        {
            new SingleDialogData
            {
                speaker = CharacterAvatar.Mentor,
                content = "{0}! You have got enough hero stones"
            },
        };

        /// <summary>
        /// One entry, spoken by CharacterAvatar.Mentor. Its content has no format item and can be
        /// shown as it is.
        /// </summary>
        public SingleDialogData[] zombieshield_good = new SingleDialogData[]
        {
            new SingleDialogData
            {
                speaker = CharacterAvatar.Mentor,
                content = "Good job!"
            },
        };


        /// <summary>
        /// Also a single Mentor line. Like the array above, its length comes from the data, so a
        /// language file may add further lines.
        /// </summary>
        public SingleDialogData[] thirdfailure = new SingleDialogData[]
        {
            new SingleDialogData
            {
                speaker = CharacterAvatar.Mentor,
                content = "Defeated again... Maybe you should drink more XP-Potion and evolve your hero"
            },
        };

        /// <summary>
        /// Numbered fields such as rescue_bear_chat1 to chat9 form a sequence only by name. Nothing
        /// in this class links them, so the order in which they are shown is decided by the code
        /// that reads them.
        /// </summary>
        public string rescue_bear_intro = "I have nowhere to run….HELP!!!!";
        public string rescue_bear_emergency1 = "I can stop them for a while!";
        /// <summary>
        /// rescue_bear_emergency1 and rescue_bear_emergency2 hold the same default text but remain
        /// separate fields, so a language file can set them differently.
        /// </summary>
        public string rescue_bear_emergency2 = "I can stop them for a while!";
        public string rescue_bear_burn = "Let me handle this! Burn!!";
        public string rescue_bear_good = "Good!";
        public string rescue_bear_chat1 = "Thank you! ";
        public string rescue_bear_chat2 = "You're very welcome. Why were you trapped here?";
        public string rescue_bear_chat3 = "Long story...";
        public string rescue_bear_chat4 = "Get on ship! We can talk about it later. Hard to find fiends from north-side.";
        public string rescue_bear_chat5 = "Fire Knight, Gonzalez";
        public string rescue_bear_chat6 = "Call me Bearbear. Shaman Bearbear. ";
        public string rescue_bear_chat7 = "We are escorting Princess back to The Palace. Would you like to join us?";
        public string rescue_bear_chat8 = "No problem!";
        public string rescue_bear_chat9 = "I am Grandpa-Know-All, and this is...";

        /// <summary>
        /// The clown rescue set uses the shorter names emer1 to emer3 where the bear set uses
        /// emergency1 and emergency2, and runs from chat1 to chat10. Each field is read by its own
        /// name.
        /// </summary>
        public string rescue_clown_intro = "I have nowhere to run….HELP!!!!";
        public string rescue_clown_emer1 = "I can stop them for a while!";
        public string rescue_clown_emer2 = "Dance with me!";
        public string rescue_clown_emer3 = "Let me see your hands!";
        public string rescue_clown_chat1 = "...me?";
        public string rescue_clown_chat2 = "Shake with me!...where is everybody?";
        public string rescue_clown_chat3 = "...";
        public string rescue_clown_chat4 = "You guys, join the party!";
        public string rescue_clown_chat5 = "Yeah!";
        public string rescue_clown_chat6 = "Thanks for saving me. Can I join your team?";
        public string rescue_clown_chat7 = "Good! We need heroes.";
        public string rescue_clown_chat8 = "Need a lot of heroes.";
        public string rescue_clown_chat9 = "Welcome~";
        public string rescue_clown_chat10 = "Calm down...";

        /// <summary>
        /// Two plain cry-for-help lines with no format items.
        /// </summary>
        public string callforhelp1 = "Help!!";
        public string callforhelp2 = "Hel...";

        /// <summary>
        /// A one-element array. Readers that pick an entry by index still need to respect Length,
        /// since a language file can add lines.
        /// </summary>
        public string[] goblin_escape = new string[]
        {
            "You NEVER catch me! NEVER!",
        };
    }

    /// <summary>
    /// Gameplay text, plus the loading-screen hints that GetCurrentLoadinghingHintArray selects by
    /// scene and level ID.
    /// </summary>
    [Serializable]
    public class GameplayData
    {
        /// <summary>
        /// One group of hints for a level and a scene type. The hints array has to be non-null for
        /// any entry that gets selected, because List.AddRange throws ArgumentNullException on a
        /// null collection.
        /// </summary>
        [Serializable]
        public class HintData
        {
            public int levelId;
            public HintType type;
            public string[] hints;
        }

        /// <summary>
        /// Picks between map-scene hints and battle-scene hints. GetCurrentLoadinghingHintArray
        /// uses battle only for the scene named BattleScene and map for every other scene.
        /// </summary>
        public enum HintType
        {
            map,
            battle
        };

        /// <summary>
        /// There is no default. Without a hintData entry in the gameplay file this stays null, and
        /// GetCurrentLoadinghingHintArray then adds no hints.
        /// </summary>
        public List<HintData> hintData;

        /// <summary>
        /// Appends hints to the caller's list instead of returning a new one, so the list must be
        /// non-null and any entries already in it stay. Levels above 7 get every hint of the scene
        /// type, whatever their levelId. Levels up to 7 get only the hints of the first matching
        /// entry. Example: levelId 3 in BattleScene uses the first entry with levelId 3 and type
        /// battle; levelId 10 concatenates all battle entries in list order.
        /// </summary>
        public void GetCurrentLoadinghingHintArray(ref List<string> list, string targetScene, int levelId)
        {
            // The scene check is an exact, case-sensitive Equals, so any other name, including
            // null, leaves the type at map.
            HintType type = HintType.map;

            if (targetScene != null && targetScene.Equals("BattleScene"))
            {
                type = HintType.battle;
            }

            // Checked after the type is chosen and before any access to the list. With no hint
            // data, the caller's list comes back unchanged.
            if (hintData == null)
            {
                return;
            }

            // 7 is the boundary: levelId 7 takes the per-level branch, while 8 and above take the
            // branch that ignores levelId. Zero and negative IDs also go to the per-level branch,
            // where they match only entries with that exact levelId.
            if (levelId > 7)
            {
                for (int i = 0; i < hintData.Count; ++i)
                {
                    if (hintData[i].type == type)
                    {
                        list.AddRange(hintData[i].hints);
                    }
                }
            }
            else
            {
                // Find returns the first match or null. A second entry with the same levelId and
                // type is never used.
                HintData data = hintData.Find(hd => hd.levelId == levelId && hd.type == type);
                if (data != null)
                {
                    list.AddRange(data.hints);
                }
            }
        }

        /// <summary>
        /// From here on the fields are plain texts and format strings. A format item {n} needs at
        /// least n+1 arguments in string.Format, which otherwise throws FormatException.
        /// </summary>
        public string bang = "Bang!";
        public string prebattle_revive_speak = "Angel's feather grants me a new life!";
        public string TalentPassive_IceBlock_speaking = "I'll protect you!";
        public string TalentPassive_DesperateStruggle_speaking = "I refuse to give up! I will never fall to you monstrosities!";

        public string heavyz_state2 = "I will smash you";

        /// <summary>
        /// Each star-rating line takes one argument, a count or a number of seconds;
        /// star_rating_combo and star_rating_directHit take none. Example: star_rating_deadtimes
        /// formatted with 2 gives "Heros died 2 times".
        /// </summary>
        public string star_rating_deadtimes = "Heros died {0} times";
        public string star_rating_duration = "Spend {0}s";
        public string star_rating_damagetaken = "Taken {0} damages";
        public string star_rating_combo = "Combo Master";
        public string star_rating_directHit = "Direct Shoot Master";
        public string star_rating_balldrop = "Ball droped {0} times";
        public string star_rating_zombiekill = "Killed {0} zombies";
        public string star_rating_elitekill = "Killed {0} elite zombies";
        public string star_rating_propbroke = "Broke {0} items";

        /// <summary>
        /// Two format items filled in order: {0} in the yellow part and {1} in the red part. With
        /// 30 and 12 the text reads 30 stars and 12 stars. The two literals are joined with + into
        /// one constant string, and the color tags are rich-text markup.
        /// </summary>
        public string unlock_section_attention = "To unlock next section, you have to obtain <color=lime>no less than</color> <color=yellow>{0} stars</color> in the past levels. " +
                                             "But you only got <color=red>{1} stars</color> now.";

        /// <summary>
        /// Explanatory texts without format items, for the normal star unlock and the elite star
        /// unlock.
        /// </summary>
        public string normalStarUnlockText = "Perform well in a level to achieve more stars";
        public string eliteStarUnlockText = "Complete elite levels and their associated challenges to obtain wings";

        /// <summary>
        /// Status lines for the friend search, shown without formatting. findfriend_info_noresult
        /// and UIElementData.noresult hold the same default text but are separate fields in
        /// separate classes.
        /// </summary>
        public string findfriend_info_searchbyemail = "Searching by Email...";
        public string findfriend_info_searchbyusername = "Searching by username...";
        public string findfriend_info_noresult = "No Result";
    }

    /// <summary>
    /// Text for UI elements. During Init, every public field of this class is also copied into
    /// TextDatabase.uielementDict under its own name, so renaming a field changes the key that
    /// string lookups use. Init also turns levelDataList into levelDataDict and weekNames into
    /// weekNamesDict.
    /// </summary>
    [Serializable]
    public class UIElementData
    {
        /// <summary>
        /// The three lists have no initializer, so they are null in a new instance.
        /// InitChallengeData fills challenges, and the other two lists come only from loaded data.
        /// </summary>
        public List<ChallengeTextData> challenges;
        public List<SkillMetaData.SkillString> skillStrings;
        public List<LevelDataWiID> levelDataList;

        /// <summary>
        /// One-argument format strings: level_format with 4 gives "Level 4", and tier_format with 2
        /// gives "Tier 2".
        /// </summary>
        public string tier_format = "Tier {0}";
        public string level_format = "Level {0}";

        /// <summary>
        /// The argument follows a literal plus sign, so 3 gives "+3 Attribute Points". A negative
        /// argument shows as +-3 because the sign is not chosen by the value.
        /// </summary>
        public string addap_format = "+{0} Attribute Points";

        public string large = "Large";
        public string medium = "Medium";
        public string small = "Small";
        public string best = "Best";
        public string claim = "Claim";
        public string claimed = "Claimed";
        public string claimall = "Claim All";
        public string equip = "Equip";
        public string equipped = "Equipped";

        public string resetin = "Reset in";
        public string watchvideo = "Watch Video";

        public string heroes = "Heroes";
        public string powerups = "Power-Ups";
        public string quests = "Quests";
        public string laboratory = "Laboratory";
        public string settings = "Settings";

        public string max = "Max";
        public string maxed = "MAXED";
        public string use = "USE";
        public string current = "Current";

        /// <summary>
        /// Progress texts for the loading and working screens. loaddata and loadresource stand
        /// apart from loading and working, so each stage can carry its own line.
        /// </summary>
        public string loading = "Loading...";
        public string working = "Working...";
        public string working_prepare = "Preparing the pinball";
        public string working_zombieWave = "A large wave of zombies are coming...";
        public string working_loggedin = "The pinball is ready";
        public string working_xpdatatransferring = "Oops! Your heroes feel sick now. Waiting for network doctor...";
        public string loaddata = "Loading Data...";
        public string loadresource = "Loading Resource...";

        public string choose = "Choose";
        public string change = "Change";
        public string next = "Next";

        /// <summary>
        /// Short level label: 12 gives "Lv.12". lv below holds the bare "Lv" without a format item.
        /// </summary>
        public string specificlevel = "Lv.{0}";

        public string bonus = "BONUS";
        public string nobonus = "NO BONUS";

        public string elite = "ELITE";
        public string solo = "SOLO";

        public string success = "Success";
        public string failed = "Failed";
        public string ongoing = "OnGoing";
        public string tomap = "Give Up";
        public string resume = "Resume";

        public string xp = "XP";

        public string well = "Well";
        public string explosivecrate = "Explosive Crate";
        public string explosivebomb = "Bomb";
        public string cannonbomb = "Cannon Bomb";
        public string boss = "Boss";

        public string unlocked = "Unlocked!";

        public string map = "Map";
        public string questBook = "Quest Book";
        public string labKey = "Lab Key";

        public string retry = "RETRY";

        public string youreceived = "YOU RECEIVED";
        public string human = "Human";
        public string timeleft = "Time left: ";

        /// <summary>
        /// Plural and singular variants that both keep {0}. The caller chooses between them by
        /// count; formatting youhaveOneball with 1 gives "You have 1 ball".
        /// </summary>
        public string youhaveballs = "You have {0} balls";
        public string youhaveOneball = "You have {0} ball";
        public string sec = "sec";

        /// <summary>
        /// weeklytomorrow is a single word, and weeklyTomorrowTooltip is the longer sentence for
        /// the same state. Neither takes an argument.
        /// </summary>
        public string weeklytomorrow = "tomorrow";
        public string weeklyTomorrowTooltip = "This item will be available tomorrow!";

        public string minlength = "Min Length";
        public string VIP = "VIP";

        /// <summary>
        /// The login and account screen group. Several entries name external sign-in services, and
        /// the hint lines start with an asterisk as part of the text.
        /// </summary>
        public string enterGame = "Enter Game";
        public string gameaccount = "Game Account";
        public string gamecenter = "Game Center";
        public string googleplay = "Google Play";
        public string visitorhint = "* If you use the default registered account.";
        public string gamecenterhint = "* If you have logged in with game center before, please press the white button";
        public string linkgamecenter = "Link Game Center";
        public string fullaccount = "Create Full Account";
        public string signin = "Login";
        public string selectlogintype = "Select login type";
        public string oldplayer = "Old Player";
        public string newplayer = "New Player";
        public string signup = "Sign Up";
        public string signout = "Sign Out";
        public string guest = "Guest";
        public string confirmloginguest = "Are you sure to play as a guest?";
        public string confirmSignout = "Confirm to sign out";
        public string confirmSignout_guestMode = "You are in the guest mode. If you sign out, your account progress will lost";
        public string confirmGuest = "You have logged in with a full account. Are you sure to play in guest mode?";

        public string submit = "Submit";
        public string startgame = "Start Game";
        public string signingin = "Signing In";
        public string signingup = "Signing Up";
        public string username = "User Name";
        public string email = "Email...";
        public string password = "Password...";
        public string offline = "Offline";

        public string send = "Send";

        /// <summary>
        /// Warning texts for account and network failures, none with a format item.
        /// warning_AccountNotFound carries the number 10 as literal text.
        /// </summary>
        public string warning_unhandle = "Unkown error";
        public string warning_InvalidParams = "Invalid Params";
        public string warning_pwnotmatch = "Password not match. Try again";
        public string warning_EmailAddressNotAvailable = "Email address not available!";
        public string warning_InvalidEmailAddress = "Invalid Email address!";
        public string warning_InvalidPassword = "Invalid password!";
        public string warning_AccountNotFound = "Account not found! Take 10 secs to sign up.";
        public string warning_InvalidEmailOrPassword = "Invalid email or password.";
        public string warning_InvalidUsernameOrPassword = "Invalid username or password.";
        public string warning_InvalidUsername = "Invalid username";
        public string warning_ServiceUnavailable = "Service Unavailable";
        public string warning_RequestTimeout = "Action Failed: The request is timeout.";
        public string warning_UsernameNotAvailable = "The username is not available.";
        public string warning_InvalidSessionTicket = "The session ticket is not valid";
        public string warning_AccountBanned = "You are not allowed to enter the game at this moment.";

        public string download = "Downloading...";

        public string retypepassword = "re-type password...";

        public string intropagehint = "Touch anywhere to start";

        public string latest = "Latest";
        public string survival = "Survival";
        public string weekly = "Weekly";
        public string community = "Community";
        public string news = "News";
        public string ranking = "Ranking";
        public string events = "Events";
        public string survey = "Survey";

        /// <summary>
        /// The level numbers in these unlock texts are literal text, not format items. The strings
        /// do not follow any change to the actual unlock levels and have to be edited to match.
        /// </summary>
        public string shop_lock_d = "Will be unlocked after Level 11";
        public string quests_lock_d = "Will be unlocked after Level 3";
        public string mission_lock_d = "Missions will be unlocked after completing level 7.";
        public string daily_lock_d = "Dailies will be unlocked after completing level 7.";
        public string heroes_lock_d = "Will be unlocked when you obtain the Polar Bear";
        public string laboratory_lock_d = "Will be unlocked when you obtain your first powerup";
        public string settings_lock_d = "Will be unlocked in...";

        public string social_lock_d = "Will be unlocked after Level 18";

        public string helpwindow = "Help Window";
        public string helpwindowPUStone = "Powerup Stone Info";
        public string helpwindowHeroStone = "Hero Stone Info";
        public string helpwindowBadge = "Badge Info";
        public string moreTicketsIn = "More Tickets In:";


        public string unlocksectiontitle = "Next Chapter";
        public string unlocksectionbutton = "Unlock";
        public string unlocksectinodescription = "To unlock next sectino";
        /// <summary>
        /// Short tier label: 3 gives "T3". survivalTier_tooltip uses the same single argument
        /// inside a full sentence.
        /// </summary>
        public string survivalTier_format = "T{0}";
        public string survivalTier_tooltip = "Complete tier {0} to unlock this tier.";

        /// <summary>
        /// helpwindow_findTickets states the number of daily tickets as literal text, so it does
        /// not follow changes to the real ticket count.
        /// </summary>
        public string helpwindow_findTickets = "You will receive 3 tickets every day and also obtain tickets from high level missions, and daily quests.";
        public string helpwindow_findPUStones = "PU Stone help info placeholder.";
        public string helpwindow_findSoulStones = "Soul stone help info placeholder.";

        //Shops
        public string bundle_tagOff = "{0}% Off!";
        /// <summary>
        /// Two format items: the gems received at once and the gems received daily. With 300 and
        /// 100, the text reads "Get 300 gems" and "get 100 gems daily".
        /// </summary>
        public string bundle_getInstantlyAndDaily = "Get {0} gems, x2 loot without watching ads and get {1} gems daily.";
        public string bundle_getInstantly = "Get Instantly";
        public string bundle_getDailyFor30Days = "Get Daily for 30 Days";
        public string bundle_freeAd = "Get x2 loot without watching ad";
        public string bundle_monthlyPass = "Monthly Pass";
        /// <summary>
        /// bundle_dealCalculation and bundle_daysRemaining each take one argument;
        /// bundle_daysRemaining with 5 gives "5 days left".
        /// </summary>
        public string bundle_dealCalculation = "TOTAL OF {0} GEMS";
        public string bundle_daysRemaining = "{0} days left";
        public string noBundles = "There are no bundles available at the moment.";


        public string packages = "Bundles";
        public string passes = "Passes";

        public string mysteryItem = "A Mystery Item, What could it be?";

        public string ticketDelivery_title = "TICKET DELIVERY";
        /// <summary>
        /// Ticket and gem counts follow a literal x: 3 gives "x3 Survival Tickets".
        /// ticketDelivery_Desc_SW, _S and _W each take the daily count as their only argument.
        /// </summary>
        public string ticketDelivery_sTickets = "x{0} Survival Tickets";
        public string ticketDelivery_wTickets = "x{0} Weekly Tickets";
        public string ticketDelivery_monthlyGems = "x{0} Gems";
        public string ticketDelivery_monthlyGemsExpired = "Your VIP status has expired.";
        /// <summary>
        /// The three description variants differ only in which tickets they name. The caller
        /// chooses one according to which ticket types apply; each takes a single daily count.
        /// </summary>
        public string ticketDelivery_Desc_SW = "You will receive {0} Survival and Weekly tickets every day, be sure to use them before they expire!";
        public string ticketDelivery_Desc_S = "You will receive {0} Survival Tickets every day, be sure to use them before they expire!";
        public string ticketDelivery_Desc_W = "You will receive {0} Weekly Tickets every day, be sure to use them before they expire!";
        public string ticketDelivery_Desc_Extra = "*Items have already been added to your inventory.";

        public string prebattleAds_tooltip = "Watch a video to get a random free booster.";
        public string randomRewardsAds_name = "Free video rewards";
        public string randomRewardsAds_dust_name = "Upgrade skills faster";

        public string vipGetInstantly = "VIP gets instantly";
        public string freegift = "Free Gift";

        /// <summary>
        /// Two format items written with nothing between them, so the second argument follows the
        /// first directly: 50 and " gold" would read "up to 50 gold".
        /// </summary>
        public string tooltipItemDropCap = "Can drop up to {0}{1} from hitting/killing enemies, hitting props, passive skills, or costumes.";
        public string tooltipItemDropCap_multiVitality = "(The amount equals to the accumulated max amount after playing this level for {0} times)";
        public string watchAdShort = "WATCH VIDEO";

        /// <summary>
        /// {0} is a percentage written before a literal % and {1} is the item name: 10 and a name
        /// give "10% chance to drop" followed by that name.
        /// </summary>
        public string levelSuperdustRate = "{0}% chance to drop {1}";

        public string option = "OPTION";
        public string pleaseenteramount = "Please enter amount: ";
        public string goldsneed = "Golds need: ";

        /// <summary>
        /// {0} appears three times, and string.Format fills all three from the same argument. With
        /// 3, the cost, the reward and the prebattle item cost all read x3.
        /// </summary>
        public string vitalityMultiplier_d = "Spend x{0} vitality for this level. You can get x{0} reward when you complete the level (Except the gold and gem collected from hitting zombies and props, passive skills, or costumes. Their amount will be affected by how many times you have completed the level, and how many vitality you want to spend). Also,the cost of prebattle items x{0}.";
        public string vitalityMultiplierStatus_notVIP = "Sorry, only players with Monthly Pass can use this feature.";
        public string vitalityMultiplierStatus_notCollectAllStarsAndWings = "You have to collect all stars and wings to be able to use this feature.";
        public string vitalityMultiplierStatus_reachZero = "You must spend at least x1 vitality.";
        /// <summary>
        /// The limit texts take the maximum multiplier as {0}. The borrowed-hero variant is a
        /// separate text, so the limit it names can differ from the general one.
        /// </summary>
        public string vitalityMultiplierStatus_reachLimit = "You can only spend up to x{0} vitality.";
        public string vitalityMultiplierStatus_reachLimit_withBorrowedHero = "You can only spend up to x{0} vitality when you have a borrowed hero in your team.";

        public string shop = "Shop";
        public string shops = "Shops";
        public string specialbundle = "Special Bundle";
        public string limitedbundle = "Limited Bundle";
        public string limitedtimeshop = "Limited Time Shop";
        public string potionshop = "POTIONS";
        public string potions = "POTIONS";
        public string onetimebundle = "Starter Bundles";
        public string dailybundle = "Daily Bundles";
        public string boosterbundle = "Booster Bundles";
        public string bundles = "Bundles";
        public string gems = "Gems";
        public string gold = "Gold";
        public string xppotion = "XP Potion";
        public string soulstone = "Stone";
        public string soulstones = "Asciotas";
        public string pustone = "Stone";
        public string newitemsin = "New Items in ";
        public string soldout = "SOLD OUT";
        public string sale = "SALE";
        public string purchase = "PURCHASE";
        public string getmoreenergy = "GET MORE ENERGY!";
        public string morein = "More in:";
        public string refillenergy = "Refill Energy";
        public string energyPriceReset = "Price resets in";
        public string energyisfull = "Energy is Full";
        public string gashapon = "GASHAPON";
        public string freevitalitytooltip = "A free refill is available!";

        /// <summary>
        /// D2 pads an integer to at least two digits: 5 gives "05D" and 123 gives "123D". The
        /// argument must be an integral type, because D on a floating-point value throws
        /// FormatException.
        /// </summary>
        public string remainingTimeD = "{0:D2}D";
        public string remainingTimeH = "{0:D2}H";
        public string remainingTimeM = "{0:D2}M";
        public string remainingTimeS = "{0:D2}S";

        public string dailies = "Dailies";
        public string achievements = "Achievements";
        public string missions = "Missions";
        public string resetsin = "Resets in ";
        public string newmissionin = "New Mission in ";
        public string completedailyquests = "Complete Daily Quests and fill the bar";
        public string completedailyquestsExtra = "Complete the Daily Quests below to obtain Quest Score points and fill the bar for rewards";
        public string questScoreDescription = "As you adventure farther into zombie territory, your Daily Rewards will improve.";
        /// <summary>
        /// {0} is the number of missions still needed: 4 gives "Missions Remaining for Elite
        /// Missions: 4".
        /// </summary>
        public string missionRemainsForEliteMission = "Missions Remaining for Elite Missions: {0}";
        public string refreshnow = "Refresh now?";
        public string norefreshremaining = "None Left";
        public string gettingnewmission = "Getting a new mission...";
        public string getnow = "Get Now?";
        public string missionResetTitle = "Reset Mission";
        /// <summary>
        /// {0} is the gem cost of skipping a mission. The alternative of watching an ad is literal
        /// text in the same sentence.
        /// </summary>
        public string missionResetDescription = "You can skip the mission with {0} gems or by watching an Ad. You will immediately receive a random mission after a successful skip.";
        public string watchad = "WATCH AD";
        public string skip = "SKIP";

        public string moreQuests = "Scroll down for more";

        public string battledeck = "Battle Deck";
        public string heroesrecruited = "Heroes Recruited";
        public string heroestofind = "Heroes To Find";

        public string special = "Special";
        /// <summary>
        /// Two arguments, the XP amount and a multiplier. F1 prints the multiplier with one decimal
        /// place, so 500 and 1.5 give "+500&lt;color=#00ff00ff&gt; x1.5&lt;/color&gt; XP", and a
        /// multiplier of 2 shows as x2.0.
        /// </summary>
        public string xppotion_d_s_bonus = "+{0}<color=#00ff00ff> x{1:F1}</color> XP";
        public string xppotion_d_s = "+{0} XP";

        public string lv = "Lv";
        public string fire = "Fire";
        public string water = "Water";
        public string nature = "Nature";
        public string electric = "Electric";

        public string skillGodLevelPrefix = "Exalted";

        public string skillLevel6 = "I";
        public string skillLevel7 = "II";
        public string skillLevel8 = "III";
        public string skillLevel9 = "IV";
        public string skillLevel10 = "Z";


        public string highlevelhealth = "Health";
        public string highlevelattack = "Attack";
        public string highlevelmagic = "Magic";

        public string health = "Health";
        public string attack = "Attack";
        public string defense = "Defense";
        public string elementatt = "Element Att";
        public string critchance = "Crit Chance";
        public string critmult = "Crit Mult";
        public string energydrop = "Energy Drop";
        public string cdreduction = "CD Reduction";

        public string attack_s = "ATK";
        public string movespeed = "Move Speed";

        public string abilities = "ABILITIES";
        public string upgrade = "UPGRADE";
        public string polish = "POLISH";
        public string enchant = "ENCHANT";

        public string levelup = "LEVEL UP";
        public string heroupgrade = "UPGRADE";

        public string skills = "SKILLS";
        public string skillbook = "SKILL BOOK";
        public string skill = "Skill";

        public string passive = "Passive";
        public string passivei = "PASSIVE I";
        public string passiveii = "PASSIVE II";

        public string ballmodifier = "Ball Modifier";

        public string pinball = "PINBALL";
        public string all = "ALL";

        public string recruit = "RECRUIT";
        public string evolve = "EVOLVE";
        /// <summary>
        /// One argument, the amount still needed: 120 gives "120 to next Lvl".
        /// </summary>
        public string tonextlv = "{0} to next Lvl";
        /// <summary>
        /// Two arguments in order, tier then hero name: 3 and a name give "Tier 3" followed by that
        /// name.
        /// </summary>
        public string evolveMomentTitle = "Tier {0} {1}";
        public string evolvedescription = "Evolve your hero to higher tier.";
        public string evolveMaxLevel = "Max Level";

        public string usableskillpoints = "SP:";
        public string autosp = "Auto Assign";
        public string showApHint = "Show Hint";
        public string hideApHint = "Hide Hint";
        public string resetsp = "Reset SP";
        public string resetsp_d = "Reset all assigned attribute points.";

        public string unlockBallMod = "BallModifier Talent Unlocked";
        public string unlockSkill = "Skill Talent Unlocked";
        public string unlockPassive = "Passive Talent Unlocked";

        public string tapskiphint = "Tap to skip";
        public string tapskipallhint = "Tap to skip All";

        public string skill10replaced = "Some skills have been upgraded, the old ones have been turned into skill fragments.";
        public string skill10total = "Your total amount of collected skill fragments.";
        public string skilloldreplaced = "Your old skill has automatically been converted into {0} Skill Fragments";
        public string itemowned = "You own {0}.";
        public string skilldustowned = "You own";
        public string skillchangehint = "Tap to change skills";
        public string skillchangehint_friend = "Tap to view skills";
        /// <summary>
        /// skillcardactualvalue takes a value, a percentage and a label: 120, 15 and Attack give
        /// "120 (15% Attack)". skillcardpercent drops the first value: 15 and Attack give "15%
        /// Attack".
        /// </summary>
        public string skillcardactualvalue = "{0} ({1}% {2})";
        public string skillcardpercent = "{0}% {1}";

        public string normal = "NORMAL";
        public string rare = "RARE";
        public string legendary = "LEGENDARY";

        public string equippable = "Equippable";
        public string equippableNotice = "E";

        public string unlockLevel_format = "Unlock Level {0}";
        public string firstkillby = "First Kill by: ";
        public string noonebeatthislevel = "No one has ever beaten the Boss.";

        /// <summary>
        /// Each hero has a name field and a field with the _s suffix. The pairs hold identical
        /// defaults but stay separate, so a language file can shorten the _s form. icebear and
        /// polarbear carry the same text under two names.
        /// </summary>
        public string fireknight = "Fire Knight";
        public string fireknight_s = "Fire Knight";
        public string icebear = "Polar Bear";
        public string icebear_s = "Polar Bear";
        public string polarbear = "Polar Bear";
        public string polarbear_s = "Polar Bear";
        public string clown = "Clown";
        public string clown_s = "Clown";
        public string blacksmith = "Blacksmith";
        public string blacksmith_s = "Blacksmith";
        public string bomber = "Bomber";
        public string bomber_s = "Bomber";
        public string twins = "Twins";
        public string twins_s = "Twins";
        public string hunter = "Hunter";
        public string hunter_s = "Hunter";
        public string alien = "Alien";
        public string alien_s = "Alien";

        public string t_gold_d = "Gold";
        public string t_gem_d = "Gem";

        public string t_skilldust_d = "Skill Fragment";
        public string t_skilldustreq_d = "Skill Fragments required to upgrade skill to next level.";
        public string t_superdustreq_d = "{0} needed to upgrade skill to next level.";

        public string t_vitality_d = "Vitaliy. Heros need consume vitaliy to enter battles. ";

        /// <summary>
        /// Attribute tooltips without format items, one per stat label in the group above.
        /// cdreduction and t_cooldownreduction use different spellings, so matching labels with
        /// tooltips has to go by the field names as written.
        /// </summary>
        public string t_health = "Amount of damage this Hero can take before becoming incapacitated.";
        public string t_attack = "Amount of Damage this Hero is capable of.";
        public string t_defense = "Hero's Resistance to incoming Attacks.";
        public string t_elementattack = "Hero's Elemental Bonus when attacking an element weaker than him/her.";
        public string t_critchance = "Hero's Chance of a critical hit.";
        public string t_critmult = "Damage multiplier when this hero achieves a critical hit.";
        public string t_energydrop = "This Hero's chance of energy drop.";
        public string t_cooldownreduction = "Skill Cooldown Reduction from base cooldown time.";

        public string tz_health = "";
        public string tz_attack = "";
        public string tz_defense = "";
        public string tz_movespeed = "";

        /// <summary>
        /// \r\n splits each tooltip into lines. F0 rounds to a whole number and F1 keeps one
        /// decimal place: 1234.56 and 12.34 give "The hero has 1235 hp" and "12.3% damage
        /// reduction" on the next line.
        /// </summary>
        public string t_highLvlHealth = "The hero has {0:F0} hp\r\n{1:F1}% damage reduction";
        public string t_highLvlAttack = "The hero has {0:F0} physical attack power\r\n{1:F0}% critical hit chance\r\n{2:F0}% crit damage multiplier";
        public string t_highLvlMagic = "The hero has {0:F0} elemental attack power\r\nregenerate {1:F1} energy per sec";


        public string badge = "Badge";
        /// <summary>
        /// heroBadge takes the hero name, and badgeDescription takes how many badges earn one skill
        /// point: 5 gives "Obtain a Skillpoint every 5 badges".
        /// </summary>
        public string heroBadge = "{0} Badge";
        public string badgeDescription = "Obtain a Skillpoint every {0} badges";
        public string soloModeHelpDescription = "Badges are obtainable in solo mode which is unlocked after completing the elite challenge each level.";
        public string soloModeLockDescription = "This panel will be unlocked after level {0}.";

        public string dressingroom = "Dressing Room";

        public string disruptor = "Disruptor";
        public string arcaneorbitals = "Arcane Orbitals";
        public string dragontail = "Dragon Tail";
        public string vampire = "Vampire";

        public string zombiegallery = "Zombie Gallery";
        public string propresearch = "Prop Research";
        public string arkupgrades = "Ark Upgrades";
        public string magicitelab = "Magicite Lab";

        public string upgradenow = "UPGRADE NOW";
        public string upgradesuffix = " or use gold to upgrade now.";

        public string newNotice = "N";

        public string zombieinfo = "Zombie info";
        public string propinfo = "Prop Info";

        // PROPS, ZOMBIES and UPGRADES RELATED STRINGS

        public string ResearchCondition_Well = "Activate Well";
        /// <summary>
        /// Research texts come in four families that share suffixes: ResearchCondition_,
        /// ResearchDescription_, ResearchSpecialDesc_ and ResearchName_. Several conditions hold
        /// the same default word, for example Activate, but they stay separate fields.
        /// </summary>
        public string ResearchCondition_Axe = "Activate Axe";
        public string ResearchCondition_Crate = "Destroy Crates";
        public string ResearchCondition_Crate_Explosive = "Destroy Crates";
        public string ResearchCondition_Cloud_Poison = "Create or Detonate";
        public string ResearchCondition_Bell_Default = "Activate";
        public string ResearchCondition_Statue_Shield = "Activate";
        public string ResearchCondition_Statue_Sword = "Activate";
        public string ResearchCondition_TeleportBox = "Activate";
        public string ResearchCondition_Circus_Tent = "Activate";
        public string ResearchCondition_Barrel = "Destroy Barrels";
        public string ResearchCondition_Crate_Ice = "Destroy Crates";
        public string ResearchCondition_Crate_Shock = "Destroy Crates";
        public string ResearchCondition_Surface_Oil = "Create or Burn";
        public string ResearchCondition_Surface_Water = "Create, Electrify, Freeze";
        public string ResearchCondition_ElementalObelisk = "Activate";
        public string ResearchCondition_SmithFurnace = "Activate";
        public string ResearchCondition_SwordTrap = "Activate";
        public string ResearchCondition_ZombieTower = "Activate";
        public string ResearchCondition_Ooze_Slow = "Clean";
        public string ResearchCondition_Ooze_Poison = "Clean";



        /// <summary>
        /// Short descriptions keyed by the same suffixes as the names below. The family includes
        /// Flipper_Default and Launcher_Default.
        /// </summary>
        public string ResearchDescription_Well = "Shoots balls of water";
        public string ResearchDescription_Axe = "Spins in circles";
        public string ResearchDescription_Crate = "A wooden crate";
        public string ResearchDescription_Flipper_Default = "A wooden flipper";
        public string ResearchDescription_Launcher_Default = "A wooden Ballista";
        public string ResearchDescription_Crate_Explosive = "An Explosive Crate";
        public string ResearchDescription_Cloud_Poison = "A Poison Cloud";
        public string ResearchDescription_Bell_Default = "A Town Bell";
        public string ResearchDescription_Statue_Shield = "A stone statue with a shield";
        public string ResearchDescription_Statue_Sword = "A stone statue with a sword";
        public string ResearchDescription_TeleportBox = "A mysterious box that teleports objects to a linked box";
        public string ResearchDescription_Circus_Tent = "A circus tent";
        public string ResearchDescription_Barrel = "A wooden barrel";
        public string ResearchDescription_Crate_Ice = "A crate of ice";
        public string ResearchDescription_Crate_Shock = "A crate of crystals";
        public string ResearchDescription_Surface_Oil = "An oil spill";
        public string ResearchDescription_Surface_Water = "a water puddle";
        public string ResearchDescription_ElementalObelisk = "A magical obelisk";
        public string ResearchDescription_SmithFurnace = "A furnace";
        public string ResearchDescription_SwordTrap = "A trap";
        public string ResearchDescription_ZombieTower = "A tower";
        public string ResearchDescription_Ooze_Slow = "slow ooze";
        public string ResearchDescription_Ooze_Poison = "poison ooze";


        /// <summary>
        /// Longer descriptions for each researched object. None of them takes an argument.
        /// </summary>
        public string ResearchSpecialDesc_Well = "Lobs magical balls of water that explode upon impact.";
        public string ResearchSpecialDesc_Axe = "Rotates around a fixed point, cutting through nearby objects.";
        public string ResearchSpecialDesc_Crate = "Occasionally contains something nice.";
        public string ResearchSpecialDesc_Flipper_Default = "Can be used to kill zombies that approach the ship too closely.";
        public string ResearchSpecialDesc_Launcher_Default = "Can knockdown zombies with a direct impact.";
        public string ResearchSpecialDesc_Crate_Explosive = "Explodes with tremendous force.";
        public string ResearchSpecialDesc_Cloud_Poison = "Capable of poisoning zombies, dealing damage over time.";
        public string ResearchSpecialDesc_Bell_Default = "Attracts zombies when rung.";
        public string ResearchSpecialDesc_Statue_Shield = "Can suck in nearby zombies.";
        public string ResearchSpecialDesc_Statue_Sword = "Produces magical swords that knockdown multiple zombies.";
        public string ResearchSpecialDesc_TeleportBox = "Teleports objects from 1 teleport box to another.";
        public string ResearchSpecialDesc_Circus_Tent = "Produces a duplicate clown ball when stimulated.";
        public string ResearchSpecialDesc_Barrel = "Occasionally contains something nice.";
        public string ResearchSpecialDesc_Crate_Ice = "Explodes with chilling force";
        public string ResearchSpecialDesc_Crate_Shock = "Explodes with shocking force";
        public string ResearchSpecialDesc_Surface_Oil = "Slowing Oil";
        public string ResearchSpecialDesc_Surface_Water = "Chilling Water";
        public string ResearchSpecialDesc_ElementalObelisk = "Shoots multiple elemental bombs when stimulated";
        public string ResearchSpecialDesc_SmithFurnace = "Emits flames from the mouth";
        public string ResearchSpecialDesc_SwordTrap = "Pierces zombies from underneath";
        public string ResearchSpecialDesc_ZombieTower = "Launches many different items, including zombies";
        public string ResearchSpecialDesc_Ooze_Slow = "Dangerous ooze, slows down objects";
        public string ResearchSpecialDesc_Ooze_Poison = "Dangerous ooze, makes things smaller";

        public string ResearchName_Well = "Well";
        public string ResearchName_Axe = "Axe";
        public string ResearchName_Crate = "Crate";
        public string ResearchName_Flipper_Default = "Wooden Flipper";
        public string ResearchName_Launcher_Default = "Wooden Ballista";
        public string ResearchName_Crate_Explosive = "Explosive Crate";
        public string ResearchName_Cloud_Poison = "Poison Cloud";
        public string ResearchName_Bell_Default = "Town Bell";
        public string ResearchName_Statue_Shield = "Shield Statue";
        public string ResearchName_Statue_Sword = "Sword Statue";
        public string ResearchName_TeleportBox = "Teleport Box";
        public string ResearchName_Circus_Tent = "Circus Tent";
        public string ResearchName_Barrel = "Wooden Barrel";
        public string ResearchName_Crate_Ice = "Ice Crate";
        public string ResearchName_Crate_Shock = "Shock Crate";
        public string ResearchName_Surface_Oil = "Oil Surface";
        public string ResearchName_Surface_Water = "Water Surface";
        public string ResearchName_ElementalObelisk = "Elemental Obelisk";
        public string ResearchName_SmithFurnace = "Furnace";
        public string ResearchName_SwordTrap = "Sword Trap";
        public string ResearchName_ZombieTower = "Tower of Chance";
        public string ResearchName_Ooze_Slow = "Mud Ooze";
        public string ResearchName_Ooze_Poison = "Poison Ooze";


        /// <summary>
        /// Upgrade lines take one value through {0}: 2 gives "+2 submunitions on impact". Lines
        /// without a format item, such as Research_Axe_Damage_DOT, are shown as written.
        /// </summary>
        public string Research_Well_Cluster = "+{0} submunitions on impact";
        public string Research_Well_Projectile = "+{0} additional orb";

        public string Research_Axe_Damage = "+{0} damage";
        public string Research_Axe_Count = "+{0} axe count";
        public string Research_Axe_Spin = "+{0}% spin speed";
        public string Research_Axe_Damage_DOT = "Increasing DOT";

        /// <summary>
        /// Research_Crate_Splinters puts {0} before a literal %, so 15 gives "15% Max HP Dmg".
        /// Research_Crate_Drop takes a plain gold count.
        /// </summary>
        public string Research_Crate_Splinters = "{0}% Max HP Dmg";
        public string Research_Crate_Drop = "{0} gold on hit";

        /// <summary>
        /// The 50% threshold is literal text and only the hit interval is an argument: 3 gives
        /// "Execute Zombies below 50% HP every 3 hits".
        /// </summary>
        public string Research_Flipper_Default_Execution = "Execute Zombies below 50% HP every {0} hits";
        public string Research_Flipper_Default_Damage = "+{0} Damage";

        public string Research_Launcher_Default_Impact_I = "Knockaway Zombie";
        public string Research_Launcher_Default_Impact_II = "Knockaway Zombie and Knockdown nearby Zombies";
        public string Research_Launcher_Default_Impact_III = "Knockaway Zombie, Knockdown and deal damage to nearby Zombies";
        public string Research_Launcher_Default_CD = "Launch Cooldown -{0}s";

        public string Research_Crate_Fire = "Set Zombies on fire for {0}s";
        public string Research_Crate_Damage = "+{0} damage";

        public string Research_Cloud_Poison_MS = "Zombie Movement Speed -{0}%";
        /// <summary>
        /// The three tiers state their percentages as literal text, so changing the real values
        /// means editing all three strings.
        /// </summary>
        public string Research_Cloud_Poison_DurDmg_I = "Duration +25%, Explosion Dmg +50%";
        public string Research_Cloud_Poison_DurDmg_II = "Duration +50%, Explosion Dmg +100%";
        public string Research_Cloud_Poison_DurDmg_III = "Duration +75%, Explosion Dmg +150%";

        public string Research_Bell_Giant = "Giant bell falls from sky, deals {0}% of zombie's max HP as damage";
        public string Research_Bell_Health = "Health +{0}% HP of all Heroes";

        public string Research_Statue_Shield_Freeze = "Freeze nearby zombies on end for {0} seconds";
        public string Research_Statue_Shield_Duration = "Duration +{0} seconds";

        public string Research_Statue_Sword_InstantKill_I = "Low chance to instant kill a zombie";
        public string Research_Statue_Sword_InstantKill_II = "Medium chance to instant kill a zombie";
        public string Research_Statue_Sword_InstantKill_III = "High chance to instant kill a zombie";
        public string Research_Statue_Sword_Damage = "+{0} Damage";

        /// <summary>
        /// The 5-second duration is literal, and {0} is only the number of zombies shocked: 2 gives
        /// "Shock 2 random zombies for 5 seconds".
        /// </summary>
        public string Research_TeleportBox_Shock = "Shock {0} random zombies for 5 seconds";
        public string Research_TeleportBox_EnergyCoins = "Drop {0} Coins";

        public string Research_CircusTent_Ball = "Cloned Balls +{0}";
        public string Research_CircusTent_Energy = "Energy +{0}";

        public string Research_Barrel_Gold = "{0} gold on hit";
        public string Research_Barrel_Explosion = "{0}% chance of exploding into gold";

        public string Research_Crate_Ice_Duration = "Frozen Duration +{0} seconds";
        public string Research_Crate_Ice_Damage = "+{0}% Damage";

        public string Research_Crate_Shock_Damage = "+{0}% Damage";
        public string Research_Crate_Shock_DefenseReduction = "Zombie -{0}% Defense";

        public string Research_Surface_Oil_Damage = "+{0}% Damage";
        public string Research_Surface_Oil_Slow = "Zombie -{0}% Speed";

        public string Research_Surface_Water_SlipDamage = "Slipping Zombies take {0}% Max HP";
        public string Research_Surface_Water_DefenseReduction = "Zombie -{0}% Defense";

        public string Research_ElementalObelisk_CD = "Cooldown -{0} seconds";
        public string Research_ElementalObelisk_Projectile = "+{0} projectile";

        public string Research_SmithFurnace_ImpactDamage = "+{0}% Impact Damage";
        public string Research_SmithFurnace_BurnDuration = "Burn Duration +{0} seconds";

        public string Research_SwordTrap_Damage = "+{0}% Damage";
        public string Research_SwordTrap_Knockdown = "Knockdown +{0} seconds";

        public string Research_ZombieTower_DecreaseHP = "Zombies Lose {0}% Max HP on landing";
        public string Research_ZombieTower_PoisonDuration = "Also apply {0} seconds Poison";

        public string Research_Ooze_Slow_Effect = "Decrease ooze effect by {0}%";
        public string Research_Ooze_Slow_Duration = "Decrease ooze duration by {0}%";
        public string Research_Ooze_Poison_Duration = "Decrease ooze duration by {0}%";

        public string account = "Account";
        public string friend = "Friend";
        public string find = "Find";
        public string messages = "Messages";
        public string acceptall = "Accept All";
        public string askforgift = "Ask for Gift";
        public string sendgift = "Send Gift";
        public string onceperday = "Once per day";
        public string searchforaname = "Search For A Name";
        public string nomoremessages = "No More Messages...";
        public string cancel = "Cancel";

        public string confirm = "Confirm";

        /// <summary>
        /// The 40 and 120 character limits appear as literal text in these labels and do not adjust
        /// to any limit applied to the input.
        /// </summary>
        public string displayname = "Display name (40 Characters)";
        public string displaynameplaceholder = "Display name (You can only change it once)";
        public string displaynameHasOnlyOnceChance = "You can only change your display name once.";
        public string displaynameHasNoChance = "You can not change your display name anymore.";
        public string signature = "Signature (120 Characters)";

        /// <summary>
        /// Each setting has a pair of texts, one for each state: mute and unmute, low, normal and
        /// high quality, the three shadow modes, and show and hide damage. The caller shows the one
        /// that matches the current state.
        /// </summary>
        public string mutesfx = "Mute Sound Effects";
        public string unmutesfx = "Unmute Sound Effects";
        public string mutebgm = "Mute BGM";
        public string unmutebgm = "Unmute BGM";

        public string graphicqualitylow = "Low Quality";
        public string graphicqualitynormal = "Normal Quality";
        public string graphicqualityhigh = "High Quality";

        public string shadowReal = "Real Shadow";
        public string shadowFaux = "Faux Shadow";
        public string shadowFast = "Fast Shadow";

        public string showBattleInfo = "Show Damage";
        public string hideBattleInfo = "Hide Damage";

        public string inventory = "Inventory";
        public string statistics = "Statistics";

        /// <summary>
        /// minsAgo, hoursAgo and daysAgo start with a space and have no format item, so a number
        /// placed in front keeps a gap: 5 followed by minsAgo gives "5 mins ago".
        /// </summary>
        public string justNow = "Just Now";
        public string lastLogInTime = "Last login: ";
        public string minsAgo = " mins ago";
        public string hoursAgo = " hours ago";
        public string daysAgo = " days ago";
        public string friendrequest = " wants to be your friend";
        public string sendyougift = " gives you a gift!";
        public string wantsagift = " wants a gift!";
        public string organicfriend = "Zombie Rollerz Friend";
        public string thisisyourself = " (This is yourself)";
        public string alreadyfriend = " (is already your friend)";
        public string borrow = "BORROW";
        public string inputnotvalid = "Your input is not valid";
        public string noresult = "No result";
        public string pulldowntorefresh = "Pull down to refresh";
        /// <summary>
        /// The sample-friend texts repeat the name from fakefriendname literally. fakefriendrequest
        /// and fakegiftoffer have to be edited along with it to stay consistent.
        /// </summary>
        public string fakefriendname = "Catfish Balls";
        public string fakefriendsig = "Good to meet you";
        public string fakefriendrequest = "Catfish Balls wants to be your friend.";
        public string fakegiftoffer = "Catfish Balls sent you a gift!";
        public string unfriend = "Unfriend";

        public string bindyourphone = "Bind your phone";
        public string redeemcode = "Redeem Code";
        public string redeem = "REDEEM";

        public string defaultsig = "Pro-Zombie smasher";
        public string defaultnickname = "Mr. Unknown";
        public string profile = "Profile";
        public string suggested = "Suggested";
        public string msgExpire = "Friend gifts expire after 3 days";

        public string wave = "Wave";
        public string fevermode = "Fever Mode";
        public string hits = "Hits";
        public string drops = "Drops";
        public string boosters = "BOOSTERS";
        public string fight = "FIGHT";
        public string victory = "VICTORY";
        public string defeated = "DEFEATED";
        public string continuebtn = "CONTINUE";
        public string claimcontinuebtn = "CLAIM + CONTINUE";
        public string back = "Back";
        public string revive = "REVIVE";
        public string freerevive = "FREE REVIVE";
        public string videorevive = "VIDEO REVIVE";
        public string doubleloot = "DOUBLE LOOT";
        public string collected = "Collected";
        public string rewards = "REWARDS";
        public string results = "Results";
        public string score = "Score";
        public string recommendedbattlelevel = "Recommended Battle Power";
        public string yourbattlelevel = "Total Battle Power";
        public string battlepower = "Battle Power";
        public string choosestartinghero = "Choose Starting Hero";
        public string chooseyourteam = "Choose Your Team";
        public string heronotallowed = "Hero unavailable for this mode/level";
        public string survivalinfo = "Survival Info";
        /// <summary>
        /// The custom format "0" rounds to a whole number: 12.6 gives "Zombie Attributes +13%". The
        /// two random-mod lines take a plain count.
        /// </summary>
        public string survivalzombieattributes = "Zombie Attributes +{0:0}%";
        public string randomLevelMods = "+{0} random level challenges";
        public string randomSuperLevelMods = "+{0} super challenges";
        public string herostoryinfo = "Hero Story";
        public string elementalstoryinfo = "Elemental Info";

        public string crit = "Crit!";
        public string extreme = "Extreme!";
        public string counter = "Counter!";
        public string bullseye = "Bullseye!";
        public string fatal = "Fatal!";
        public string dodge = "Dodge";
        public string zombieFury = "Graaa";
        public string panic = "Panic!";
        /// <summary>
        /// reduceDefense takes the amount after a literal minus sign: 2 gives "DEF -2". addSpeed
        /// has no format item.
        /// </summary>
        public string reduceDefense = "DEF -{0}";
        public string addSpeed = "SPEED +";
        public string pickpowerup = "Pick Power-Up";

        public string banner_ready = "Ready?";
        public string banner_stageclear = "Stage Clear";
        public string banner_bossstage = "Boss Stage";
        /// <summary>
        /// banner_enterWave and banner_waveClear both take the wave number: 3 gives "Wave 3" and
        /// "Wave 3 Clear". currentwave uses capital letters for the same number.
        /// </summary>
        public string banner_enterWave = "Wave {0}";
        public string banner_waveClear = "Wave {0} Clear";
        public string banner_fever = "FEEEEEEVER!";
        public string banner_victory = "Victory!";
        public string currentwave = "WAVE {0}";
        public string nextwavein = "NEXT WAVE in ";

        /// <summary>
        /// \n marks the line breaks, so the defeat message shows on three lines. The boss and
        /// survival variants are single sentences.
        /// </summary>
        public string postBattle_defeated_normal = "All of your heroes are down!! \nRevive them now and continue the battle!\nIf you give up, you will lose your loots.";
        public string postBattle_defeated_boss = "Unlock more heros and upgrade powerups to challenge the boss.";
        public string postBattle_defeated_survival = "You are defeated. But you can still obtain your loot.";

        public string powerup_gift_unlocked = "Powerup {0} unlocked!";

        public string allstarsnotification = "You have obtained all of the stars for this level";
        public string gotbadge = "You have already got current hero's badge for this level.";

        public string newRecord = "NEW RECORD!";

        public string repairing = "Repairing...";


        /// <summary>
        /// Names of battle effects, one per effect kind. The quest_be_kill_ and quest_be_apply_
        /// families further down reuse the same suffixes, from frozen to antigravity.
        /// </summary>
        public string be_none = "any";

        public string be_frozen = "frozen";
        public string be_burn = "burn";
        public string be_dance = "dance";
        public string be_chill = "chill";
        public string be_fury = "fury";
        public string be_accelerate = "accelerate";
        public string be_poisoned = "poisoned";
        public string be_shock = "shock";
        public string be_dimish = "dimish";
        public string be_blind = "blind";
        public string be_oil = "oil";
        public string be_timestop = "timestop";
        public string be_minimizer = "minimizer";
        public string be_voided = "voided";
        public string be_exorcised = "exorcised";
        public string be_antigravity = "antigravity";
        public string be_voidarmor = "void armor";

        // Basic string

        public string elementattack = "Element Attack";
        /// <summary>
        /// Attribute labels with no format items. elementattack, critdamage and movementspeed
        /// repeat meanings found in the shorter stat labels above under different field names.
        /// </summary>
        public string elementdefense = "Element Defense";
        public string critdamage = "Crit Damage";
        public string energydropchance = "Energy Drop Chance";
        public string movementspeed = "Movement Speed";
        public string attackinterval = "Attack Interval";
        public string attackrange = "Attack Range";
        public string healthdropnum = "Health Drop Num";
        public string healthdropchance = "Health Drop Chance";
        public string skillcooldownreduction = "Skill Cooldown Reduction";

        /// <summary>
        /// Movement-speed labels ordered from none to very fast. ms_nomovement holds a single dash.
        /// </summary>
        public string ms_nomovement = "-";
        public string ms_veryslow = "Very Slow";
        public string ms_slow = "Slow";
        public string ms_normal ="Normal";
        public string ms_fast = "Fast";
        public string ms_veryfast = "Very Fast";

        /// <summary>
        /// Currency and resource items come in pairs: _n for a name and _d for a description. The
        /// two often hold the same default text but are read separately.
        /// </summary>
        public string Gem_n = "Gem";
        public string Gem_d = "Gem";

        public string Gold_n = "Gold";
        public string Gold_d = "Gold";

        public string Dollar_n = "Dollar";
        public string Dollar_d = "Real Money";

        public string Vitality_n = "Vitality";
        public string Vitality_d = "Vitality";

        public string SurvivalTicket_n = "Survival Ticket";
        public string SurvivalTicket_d = "Survival Ticket";

        public string WeeklyTicke_n = "Weekly Ticket";
        public string WeeklyTicke_d = "Weekly Ticket";

        public string DailyScore_n = "Daily Score";
        public string DailyScore_d = "Daily Score";

        public string QuestScore_n = "Quest Score";
        public string QuestScore_d = "Quest Score";

        public string SkillDust_n = "Skill Fragment";
        public string SkillDust_d = "Skill Fragment";

        // Gold

        public string gold_pk_1_n = "Fistful of Gold";
        /// <summary>
        /// The gold amounts are literal text in each description, not format items, so they have to
        /// be kept in line with the actual package contents by hand.
        /// </summary>
        public string gold_pk_1_d = "Get 8000 Gold";
        public string gold_pk_2_n = "Pouch of Gold";
        public string gold_pk_2_d = "Get 5000 Gold";
        public string gold_pk_3_n = "Bucket of Gold";
        public string gold_pk_3_d = "Get 11000 Gold";
        public string gold_pk_4_n = "Barrel of Gold";
        public string gold_pk_4_d = "Get 23000 Gold";
        public string gold_pk_5_n = "Wagon of Gold";
        public string gold_pk_5_d = "Get 60000 Gold";
        public string gold_pk_6_n = "Mountain of Gold";
        public string gold_pk_6_d = "Get 125000 Gold";

        // Gem

        public string gem_pk_1_n = "Fistful of Gems";
        public string gem_pk_1_d = "Get 80 Gems";
        public string gem_pk_2_n = "Pouch of Gems";
        public string gem_pk_2_d = "Get 500 Gems";
        public string gem_pk_3_n = "Bucket of Gems";
        public string gem_pk_3_d = "Get 1100 Gems";
        public string gem_pk_4_n = "Barrel of Gems";
        public string gem_pk_4_d = "Get 2250 Gems";
        public string gem_pk_5_n = "Wagon of Gems";
        public string gem_pk_5_d = "Get 6000 Gems";
        public string gem_pk_6_n = "Mountain of Gems";
        public string gem_pk_6_d = "Get 12800 Gems";

        public string CN_gem_pk_1_n = "Fistful of Gems";
        /// <summary>
        /// The CN_ set repeats the gem package names with its own amounts. Like the set above, the
        /// amounts are literal text.
        /// </summary>
        public string CN_gem_pk_1_d = "Get 60 Gems";
        public string CN_gem_pk_2_n = "Pouch of Gems";
        public string CN_gem_pk_2_d = "Get 180 Gems";
        public string CN_gem_pk_3_n = "Bucket of Gems";
        public string CN_gem_pk_3_d = "Get 300 Gems";
        public string CN_gem_pk_4_n = "Barrel of Gems";
        public string CN_gem_pk_4_d = "Get 980 Gems";
        public string CN_gem_pk_5_n = "Wagon of Gems";
        public string CN_gem_pk_5_d = "Get 1280 Gems";
        public string CN_gem_pk_6_n = "Mountain of Gems";
        public string CN_gem_pk_6_d = "Get 2580 Gems";

        // Heroes

        public string hero_ironsmith_n = "Ironsmith";
        public string hero_ironsmith_d = "The ironsmith crushes her enemies with her heavy iron ball.";
        public string hero_twins_n = "Twins";
        public string hero_twins_d = "These twins are a bundle of mischief";
        public string hero_bomber_n = "Bomber";
        public string hero_bomber_d = "The bomber enjoys smell of gunpowder in the morning";

        // Powerups

        public string powerup_satellite_n = "Arcane Orbitals";
        /// <summary>
        /// powerup_lifesteal and powerup_vampire hold the same default name and description as
        /// separate pairs.
        /// </summary>
        public string powerup_satellite_d = "Arcane orbs that rotate around your ball, damaging everything it hits.";
        public string powerup_tail_n = "Dragon Tail";
        public string powerup_tail_d = "A cute little magical orb(s) that follows behind your ball, hitting everything the ball hits";
        public string powerup_harass_n = "Disruptor";
        public string powerup_harass_d = "A small orb that ferociously attacks a single target until its target dies.";
        public string powerup_lifesteal_n = "Lifestealer";
        public string powerup_lifesteal_d = "Absorbs life energy from enemies and heals you";
        public string powerup_vampire_n = "Lifestealer";
        public string powerup_vampire_d = "Absorbs life energy from enemies and heals you";

        // Consumable Items

        public string vitality_full_n = "Vitality Potion";
        /// <summary>
        /// battle_revive_hero_01_d takes the revive percentage: 50 gives "Revive a fallen Hero to
        /// 50% HP". battle_energy_pk_01_d takes the starting energy. The other consumable texts
        /// take no argument.
        /// </summary>
        public string vitality_full_d = "Fully recharge your vitality";
        public string vitality_unlimited_n = "Vitality Potion";
        public string vitality_unlimited_d = "Never need to worry again";
        public string battle_revive_hero_01_n = "Angel's Feather";
        public string battle_revive_hero_01_d = "Revive a fallen Hero to {0}% HP";
        public string battle_revive_hero_02_n = "Angel's Wing";
        public string battle_revive_hero_02_d = "Revive a fallen Hero to 100% HP";
        public string battle_revive_hero_03_n = "Angel's Blessing";
        public string battle_revive_hero_03_d = "Revive all Heroes";
        public string battle_energy_pk_01_n = "Energy Drink I";
        public string battle_energy_pk_01_d = "Start with {0} Energy";

        public string survivalTicket_pk0_n = "Survival Ticket";
        public string survivalTicket_pk0_d = "Can you endure?";

        /// <summary>
        /// Powerup stones come in one _n and _d pair per powerup family and tier, from 01 to 04.
        /// The tier number also appears literally in the text.
        /// </summary>
        public string pu_stone_satellite_01_n = "T1 Satellite Stone";
        public string pu_stone_satellite_01_d = "Tier 1 Satellite Powerup Stone.";
        public string pu_stone_satellite_02_n = "T2 Satellite Stone";
        public string pu_stone_satellite_02_d = "Tier 2 Satellite Powerup Stone.";
        public string pu_stone_satellite_03_n = "T3 Satellite Stone";
        public string pu_stone_satellite_03_d = "Tier 3 Satellite Powerup Stone.";
        public string pu_stone_satellite_04_n = "T4 Satellite Stone";
        public string pu_stone_satellite_04_d = "Tier 4 Satellite Powerup Stone.";

        // Dragon Tail Power-Up Stones

        public string pu_stone_tail_01_n = "T1 Tail Stone";
        public string pu_stone_tail_01_d = "Tier 1 Tail Powerup Stone.";
        public string pu_stone_tail_02_n = "T2 Tail Stone";
        public string pu_stone_tail_02_d = "Tier 2 Tail Powerup Stone.";
        public string pu_stone_tail_03_n = "T3 Tail Stone";
        public string pu_stone_tail_03_d = "Tier 3 Tail Powerup Stone.";
        public string pu_stone_tail_04_n = "T4 Tail Stone";
        public string pu_stone_tail_04_d = "Tier 4 Tail Powerup Stone.";

        public string pu_stone_harass_01_n = "T1 Disruptor Stone";
        public string pu_stone_harass_01_d = "Tier 1 Disruptor Powerup Stone.";
        public string pu_stone_harass_02_n = "T2 Disruptor Stone";
        public string pu_stone_harass_02_d = "Tier 2 Disruptor Powerup Stone.";
        public string pu_stone_harass_03_n = "T3 Disruptor Stone";
        public string pu_stone_harass_03_d = "Tier 3 Disruptor Powerup Stone.";
        public string pu_stone_harass_04_n = "T4 Disruptor Stone";
        public string pu_stone_harass_04_d = "Tier 4 Disruptor Powerup Stone.";

        public string pu_stone_vampire_01_n = "T1 Vampire Stone";
        public string pu_stone_vampire_01_d = "Tier 1 Vampire Powerup Stone.";
        public string pu_stone_vampire_02_n = "T2 Vampire Stone";
        public string pu_stone_vampire_02_d = "Tier 2 Vampire Powerup Stone.";
        public string pu_stone_vampire_03_n = "T3 Vampire Stone";
        public string pu_stone_vampire_03_d = "Tier 3 Vampire Powerup Stone.";
        public string pu_stone_vampire_04_n = "T4 Vampire Stone";
        public string pu_stone_vampire_04_d = "Tier 4 Vampire Powerup Stone.";

        public string hero_exorcist_n = "Exorcist";
        public string hero_exorcist_d = "The Exorcist is exorcising";
        public string hero_alien_n = "Alien";
        public string hero_alien_d = "The alien is from another world";

        /// <summary>
        /// Two format items, the health added per stone and the cap at the current tier: 10 and 200
        /// fill them in that order.
        /// </summary>
        public string soulstone_general_d = "Each Asciota can increase {0} max health to this hero. Can add up to {1} hp at this tier.";

        public string soulstone_fireknight_n = "Fire Knight Stone";
        public string soulstone_fireknight_d = "Fire Knight Soul Stone, used to evolve the Fire Knight.";

        public string soulstone_icebear_n = "Polar Bear Stone";
        public string soulstone_icebear_d = "Polar Bear Soul Stone, used to evolve the Polar Bear.";

        public string soulstone_clown_n = "Clown Stone";
        public string soulstone_clown_d = "Clown Soul Stone, used to evolve the Clown.";

        public string soulstone_smith_n = "Smith Stone";
        public string soulstone_smith_d = "Blacksmith Soul Stone, used to evolve the Blacksmith.";

        public string soulstone_bomber_n = "Bomber Stone";
        public string soulstone_bomber_d = "Bomber Soul Stone, used to evolve the Bomber.";

        public string soulstone_twins_n = "Twin Stone";
        public string soulstone_twins_d = "Twin Soul Stone, used to evolve the Twin Hero.";

        public string soulstone_exorcist_n = "Exorcist Stone";
        public string soulstone_exorcist_d = "Exorcist Soul Stone, used to evolve the Exorcist.";

        public string soulstone_alien_n = "Alien Stone";
        public string soulstone_alien_d = "Alien Soul Stone, used to evolve the Alien.";

        public string randomHeroStone_n = "Random Asciota";
        public string randomHeroStone_d = "Random Asciota Description";

        // Gacha accessories
        public string gacha_Ticket_TierUp_n = "Tier Upgrade Ticket";
        /// <summary>
        /// The description is made of two literals joined with +, which the compiler folds into one
        /// constant. The text between them is concatenated exactly as written.
        /// </summary>
        public string gacha_Ticket_TierUp_d = "Tier Upgrade Ticket. Apply this ticket to your gacha to increase your pulled skill by 1 tier. It won't be consumed if the skill you pulled is already tier 5." +
                                          "1 ticket is required per gacha, and the ticket can't be used on the free gacha in a x10+1 pull.";
        public string gacha_Ticket_TierUp_Return = "The ticket wasn't used because you pulled a tier 5 skill.";
        public string gacha_Ticket_RareLeg_n = "Rare+ Ticket";
        public string gacha_Ticket_RareLeg_d = "Rare+ Ticket. Apply this ticket to your gacha to guarantee a Rare or Legendary skill." +
                                           "1 ticket is required per gacha, and the ticket can't be used on the free gacha in a x10+1 pull.";

        public string gacha_rate = "Gacha Rate";

        public string gacha_normal_n = "Normal Gacha";
        public string gacha_normal_d = "Normal Gacha Description";

        public string gacha_precious_n = "Precious Gacha";
        public string gacha_precious_d = "Precious Gacha Description";
        /// <summary>
        /// Three literals joined into one sentence block. The numbers inside are literal text, not
        /// format items.
        /// </summary>
        public string gacha_precious_rate = "It gives 1 SKILL and several XP POTION." +
            " The tier chance is independent of the rarity chance." +
            " Gives 5 - 7 small XP POTION everytime except when it gives large XP POTION.";
        /// <summary>
        /// \n starts a new line and \t indents it, so each chance shows as an indented line under
        /// its heading. The rarity strings also contain color tags.
        /// </summary>
        public string gacha_precious_rate_tier = "Tier Chance:\n\tTier 1: 55%\n\tTier 2: 40%\n\tTier 3: 5%";
        public string gacha_precious_rate_rarity = "Rarity Chance:\n\t<color=#696969>Normal</color>: 94.9%\n\t<color=#33a1ee>Rare</color>: 5%\n\t<color=#824acd>Legendary</color>: 0.1%";
        public string gacha_precious_rate_potion = "Potion Chance:\n\t5-7 Small: 50%\n\t3-4 Medium: 40%\n\t1 Large: 10%";

        public string gacha_ultimate_n = "Ultimate Gacha";
        public string gacha_ultimate_d = "Ultimate Gacha Description";
        public string gacha_ultimate_rate = "It gives 1 SKILL and several XP POTION." +
            " The tier chance is independent of the rarity chance." +
            " Gives 5 - 7 small XP POTION everytime except when it gives large XP POTION.";
        public string gacha_ultimate_rate_tier = "Tier Chance:\n\tTier 3: 94%\n\tTier 4: 5%\n\tTier 5: 1%";
        public string gacha_ultimate_rate_rarity = "Rarity Chance:\n\t<color=#696969>Normal</color>: 72%\n\t<color=#33a1ee>Rare</color>: 25%\n\t<color=#824acd>Legendary</color>: 3%";
        public string gacha_ultimate_rate_potion = "Potion Chance:\n\t5-7 Small: 50%\n\t3-4 Medium: 40%\n\t1-2 Large: 10%";


        public string gacha_ultimate10_n = "Ultimate Gacha x10+1";
        public string gacha_ultimate10_d = "Ultimate Gacha x10+1 Description";

        public string the11PullObsecureRate = "Obscure Magicite rate";

        /// <summary>
        /// Uses format items {0} to {15}, so string.Format needs at least sixteen arguments: even
        /// indices are percentages and the odd indices after them are the outcomes.
        /// </summary>
        public string the11PullDescription = "When you already have the level 5 version of the skill you pulled from the free gacha in 10+1 pull: " +
            "if it is a rare skill, it has {0}% chance to be converted into {1}, {2}% chance to be converted into {3}, {4}% chance to be converted into {5}, {6}% chance to be converted into {7} obscure Magicite. " +
            "If it is a legendary skill, it has {8}% chance to be converted into {9}, {10}% chance to be converted into {11}, {12}% chance to be converted into {13}, {14}% chance to be converted into {15} obscure Magicite";

        /// <summary>
        /// Uses {0} to {7}, the rare half of the argument list used by the11PullDescription.
        /// </summary>
        public string the11PullRare_des = "11th Gacha Rare:\n{0}%: {1}\n{2}%: {3}\n{4}%: {5}\n{6}%: {7}";
        /// <summary>
        /// Uses {8} to {15}, so it needs at least sixteen arguments even though only eight are
        /// shown. The same argument array as the11PullDescription fits both strings.
        /// </summary>
        public string the11PullLegendary_des = "11th Gacha Legendary:\n{8}%: {9}\n{10}%: {11}\n{12}%:{13}\n{14}%: {15}";

        public string free = "FREE";
        /// <summary>
        /// Two literals joined with +. The level and duplicate rules are written out as text, with
        /// no format items.
        /// </summary>
        public string gacha_superdust_des = "A Level 4 or 5 skill pulled from Gacha will be converted into its own Magicite, when you already had the duplicated skill in Level 5." +
            " A skill pulled from the free Gacha in Gachax10+1 won't be converted into its own Magicite, but instead, a small amount of Obscure Magicite.";
        /// <summary>
        /// Conversion amounts per rarity are literal text, laid out with \n and \t in the same way
        /// as the gacha rates.
        /// </summary>
        public string superdust_conversion_rate4 = "Level 4 Skill\n\t<color=#696969>Normal</color>: 9\n\t<color=#33a1ee>Rare</color>: 25\n\t<color=#824acd>Legendary</color>: 199";
        public string superdust_conversion_rate5 = "Level 5 Skill\n\t<color=#696969>Normal</color>: 43\n\t<color=#33a1ee>Rare</color>: 118\n\t<color=#824acd>Legendary</color>: 939";
        public string superdust_conversion_rate = "Magicite conversion rate";
        public string rate = "Rate";
        public string gacha_superdust_rate = "A Level 4 or 5 skill pulled from Gacha will be converted into Pyranite, Hydranite, Electite or Geomite, " +
            "when you already had the duplicated skill in Level 5. A skill from the free Gacha in Gachax10+1 won't be converted into any of them, but instead, it will be converted into a small amount of Magicite.";

        public string xp_potion_XL_1_n = "Mega XP Potion";
        /// <summary>
        /// Each potion description takes the XP amount: 1000 gives "Worth 1000 Experience".
        /// </summary>
        public string xp_potion_XL_1_d = "Worth {0} Experience";
        public string xp_potion_L_1_n = "Large XP Potion";
        public string xp_potion_L_1_d = "Worth {0} Experience";
        public string xp_potion_M_1_n = "Medium XP Potion";
        public string xp_potion_M_1_d = "Worth {0} Experience";
        public string xp_potion_S_1_n = "Small XP Potion";
        public string xp_potion_S_1_d = "Worth {0} Experience";

        // XP Potion Packages

        public string xp_pk_m_n = "20 XP Potion Medium ";
        public string xp_pk_m_d = "A pack of 20 medium xp potions.";
        public string xp_pk_s_n = "40 XP Potion Small ";
        public string xp_pk_s_d = "A pack of 40 small xp potions.";
        public string xp_pk_l_n = "10 XP Potion Large ";
        public string xp_pk_l_d = "A pack of 10 large xp potions.";
        public string xp_pk_xl_n = "1 XP Potion Mega ";
        public string xp_pk_xl_d = "1 mega xp potion.";

        // Powerup slots

        public string pu_slot_harass_1_n = "Disruptor Slot 1";
        /// <summary>
        /// One name and description pair per powerup family and slot, slots 1 and 2. The
        /// descriptions of both slots of a family are the same.
        /// </summary>
        public string pu_slot_harass_1_d = "Adds a Powerup Slot for the Disruptor";
        public string pu_slot_harass_2_n = "Disruptor Slot 2";
        public string pu_slot_harass_2_d = "Adds a Powerup Slot for the Disruptor";
        public string pu_slot_satellite_1_n = "Satellite Slot 1";
        public string pu_slot_satellite_1_d = "Adds a Powerup Slot for the Satellite";
        public string pu_slot_satellite_2_n = "Satellite Slot 2";
        public string pu_slot_satellite_2_d = "Adds a Powerup Slot for the Satellite";
        public string pu_slot_tail_1_n = "Tail Slot 1";
        public string pu_slot_tail_1_d = "Adds a Powerup Slot for the Tail";
        public string pu_slot_tail_2_n = "Tail Slot 2";
        public string pu_slot_tail_2_d = "Adds a Powerup Slot for the Tail";
        public string pu_slot_vampire_1_n = "Vampire Slot 1";
        public string pu_slot_vampire_1_d = "Adds a Powerup Slot for the Vampire";
        public string pu_slot_vampire_2_n = "Vampire Slot 2";
        public string pu_slot_vampire_2_d = "Adds a Powerup Slot for the Vampire";

        // Prebattle Potions
        public string battle_mercenary_ranger_n = "Mercenary";
        public string battle_mercenary_ranger_d = "Recruit a human ranger to assist you.";
        public string battle_firepotion_n = "Fire Potion";
        public string battle_firepotion_d = "Ignite all enemies in the level.";
        public string battle_strengthpotion_n = "Strength Potion";
        public string battle_strengthpotion_d = "Give all pinball attacks +50 damage bonus.";

        // Weekly rewards from survival mode
        public string container_weeklySurvivalBattleReward_tier1_d = "You get those reward from your ranking in the survival phase competition of last week.";
        public string container_weeklySurvivalBattleReward_tier2_d = "You get those reward from your ranking in the survival phase competition of last week.";
        public string container_weeklySurvivalBattleReward_tier3_d = "You get those reward from your ranking in the survival phase competition of last week.";
        public string container_weeklySurvivalBattleReward_tier4_d = "You get those reward from your ranking in the survival phase competition of last week.";

        // Unlock conditions
        public string unlockitem = "Unlocked after Hero evolution to tier {0}";
        /// <summary>
        /// itemInStar, itemInElite and itemInChallenge begin with a period and a space. itemInStar
        /// takes the star count: 3 gives ". Can be found within the 3 star Loot Ball."
        /// </summary>
        public string itemInStar = ". Can be found within the {0} star Loot Ball.";
        public string itemInElite = ". Can be found within the elite level completion Loot Ball.";
        public string itemInChallenge = ". Can be found within the challenge completion Loot Ball.";
        public string RandomBox = "Random Loot";

        // Costumes
        public string costume_fireknight_default_n = "Basic Pyro costume ";
        /// <summary>
        /// Costume names and descriptions in _n and _d pairs, per hero and style. Many values end
        /// with a trailing space.
        /// </summary>
        public string costume_fireknight_default_d = "Burnjamin's normal attire ";
        public string costume_polarbear_default_n = "Basic Ice Shaman costume ";
        public string costume_polarbear_default_d = "Ursula's normal attire ";
        public string costume_clown_default_n = "Basic Clown costume ";
        public string costume_clown_default_d = "Choplin's normal attire ";
        public string costume_blacksmith_default_n = "Basic Blacksmith costume ";
        public string costume_blacksmith_default_d = "Specky's normal attire ";
        public string costume_bomber_default_n = "Basic Bomb Guru costume ";
        public string costume_bomber_default_d = "Bombjour's normal attire ";
        public string costume_twins_default_n = "Basic Puppeteer costume ";
        public string costume_twins_default_d = "Dr. Raven's normal attire ";
        public string costume_hunter_default_n = "Basic Exorcist costume ";
        public string costume_hunter_default_d = "Zhang's normal attire ";
        public string costume_alien_default_n = "Basic xtronaut costume ";
        public string costume_alien_default_d = "Gagarin's normal attire ";

        public string costume_fireknight_golden_n = "Fireknight Golden Costume ";
        public string costume_fireknight_golden_d = "Warriors of the Golden Flame burn their radiant image into their foes eyes. ";
        public string costume_polarbear_golden_n = "Polar Bear Golden Costume ";
        public string costume_polarbear_golden_d = "Sometimes, white isn't bright enough. ";
        public string costume_clown_golden_n = "Clown Golden Costume ";
        public string costume_clown_golden_d = "Clown around in style. ";
        public string costume_blacksmith_golden_n = "Blacksmith Golden Costume ";
        public string costume_blacksmith_golden_d = "Become a student of the prestigious blacksmith academy with this outfit. ";
        public string costume_bomber_golden_n = "Bomber Golden Costume ";
        public string costume_bomber_golden_d = "Only the best of the goblin tribe can wear shiny armor. ";
        public string costume_twins_golden_n = "Twins Golden Costume ";
        public string costume_twins_golden_d = "Few doctors achieve enough merits to wear this outfit. ";
        public string costume_hunter_golden_n = "Hunter Golden Costume ";
        public string costume_hunter_golden_d = "Supernatural powers, celestial spells, The Order of the Golden Lotus has arrived! ";
        public string costume_alien_golden_n = "Alien Golden Costume ";
        public string costume_alien_golden_d = "Even extra-terrestrials love gold, excellent conductivity. ";

        public string costume_fireknight_chinesenewyear_n = "Fireknight Lion Costume ";
        public string costume_fireknight_chinesenewyear_d = "Warriors of the Golden Flame burn their radiant image into their foes eyes.";

        public string costume_blacksmith_steampunk_n = "Blacksmith Steampunk Costume";
        public string costume_blacksmith_steampunk_d = "Blacksmith steam punk costume";

        public string costume_twins_japan_n = "Twins Kitsune Costume";
        public string costume_twins_japan_d = "Twins Kitsune Costume Description Placeholder";

        public string costume_alien_cat_n = "Alien Cat Costume";
        public string costume_alien_cat_d = "Alien Cat Costume Description Placeholder";

        public string costume_bomber_pirate_n = "Pirate Quartermaster Costume";
        public string costume_bomber_pirate_d = "Weapons! Bombs! Explosions! Thar be booty to be plundered!";

        /// <summary>
        /// The percentages are literal text: 50% for heroes and 100% for costumes, as written in
        /// each line.
        /// </summary>
        public string duplicateInfo_hero = "*Duplicate Heroes are converted to 50% of their gem price.";
        public string duplicateInfo_costume = "*Duplicate Costumes are converted to 100% of its gem price.";
        public string duplicateInfo_heroAndCostume = "*Duplicate Heroes and Costumes are converted to 50% and 100% of their respective gem prices.";

        // NEW ALL ELEMENT SUPER ITEM STRINGS

        public string superdust = "Magicite";

        // Fire Element
        public string superdust_fire_normal_n = "Normal Fire Arcane Fragment";
        /// <summary>
        /// Fragment names for every element and rarity pair, each in an _n and _d form holding the
        /// same default text.
        /// </summary>
        public string superdust_fire_normal_d = "Normal Fire Arcane Fragment";
        public string superdust_fire_rare_n = "Rare Fire Arcane Fragment";
        public string superdust_fire_rare_d = "Rare Fire Arcane Fragment";
        public string superdust_fire_legendary_n = "Legendary Fire Arcane Fragment";
        public string superdust_fire_legendary_d = "Legendary Fire Arcane Fragment";
        public string superdust_fire_unknown_n = "Unknown Fire Arcane Fragment";
        public string superdust_fire_unknown_d = "Unknown Fire Arcane Fragment";
        // Water Element
        public string superdust_water_normal_n = "Normal Water Arcane Fragment";
        public string superdust_water_normal_d = "Normal Water Arcane Fragment";
        public string superdust_water_rare_n = "Rare Water Arcane Fragment";
        public string superdust_water_rare_d = "Rare Water Arcane Fragment";
        public string superdust_water_legendary_n = "Legendary Water Arcane Fragment";
        public string superdust_water_legendary_d = "Legendary Water Arcane Fragment";
        public string superdust_water_unknown_n = "Unknown Water Arcane Fragment";
        public string superdust_water_unknown_d = "Unknown Water Arcane Fragment";
        // Lightning Element
        public string superdust_lightning_normal_n = "Normal Lightning Arcane Fragment";
        public string superdust_lightning_normal_d = "Normal Lightning Arcane Fragment";
        public string superdust_lightning_rare_n = "Rare Lightning Arcane Fragment";
        public string superdust_lightning_rare_d = "Rare Lightning Arcane Fragment";
        public string superdust_lightning_legendary_n = "Legendary Lightning Arcane Fragment";
        public string superdust_lightning_legendary_d = "Legendary Lightning Arcane Fragment";
        public string superdust_lightning_unknown_n = "Unknown Lightning Arcane Fragment";
        public string superdust_lightning_unknown_d = "Unknown Lightning Arcane Fragment";
        // Nature Element
        public string superdust_nature_normal_n = "Normal Nature Arcane Fragment";
        public string superdust_nature_normal_d = "Normal Nature Arcane Fragment";
        public string superdust_nature_rare_n = "Rare Nature Arcane Fragment";
        public string superdust_nature_rare_d = "Rare Nature Arcane Fragment";
        public string superdust_nature_legendary_n = "Legendary Nature Arcane Fragment";
        public string superdust_nature_legendary_d = "Legendary Nature Arcane Fragment";
        public string superdust_nature_unknown_n = "Unknown Nature Arcane Fragment";
        public string superdust_nature_unknown_d = "Unknown Nature Arcane Fragment";
        // unknown Element
        public string superdust_unknown_normal_n = "Normal unknown Arcane Fragment";
        public string superdust_unknown_normal_d = "Normal unknown Arcane Fragment";
        public string superdust_unknown_rare_n = "Rare unknown Arcane Fragment";
        public string superdust_unknown_rare_d = "Rare unknown Arcane Fragment";
        public string superdust_unknown_legendary_n = "Legendary unknown Arcane Fragment";
        public string superdust_unknown_legendary_d = "Legendary unknown Arcane Fragment";
        public string superdust_unknown_unknown_n = "Unknown unknown Arcane Fragment";
        public string superdust_unknown_unknown_d = "Unknown unknown Arcane Fragment";

        // COMBINED ITEMS IN INVENTORY
        public string randomsuperdust_all_n = "Random Aracne Fragment";
        /// <summary>
        /// Names for the combined random fragment entries. Each one is read under its field name as
        /// written.
        /// </summary>
        public string randomsuperdust_fire_n = "Random Fire Aracne Fragment";
        public string randomsuperdust_water_n = "Random Water Aracne Fragment";
        public string randomsuperdust_nature_n = "Random Nature Aracne Fragment";
        public string randomsuperdust_lightning_n = "Random Ligthning Aracne Fragment";
        public string randomsuperdust_normal_n = "Random Normal Aracne Fragment";
        public string randomsuperdust_rare_n = "Random Rare Aracne Fragment";
        public string randomsuperdust_legendary_n = "Random Legendary Aracne Fragment";

        public string honorbadge_survivalMonthly_n = "Survival Mode Badge";
        public string honorbadge_unknown_d = "A mysterious badge.";
        /// <summary>
        /// Two format items separated by a literal period, filled in the order given.
        /// </summary>
        public string honorbadge_survivalMonthly_d = "The badge for the best player in the survival mode competition in {0}.{1}";
        
        public string UI_levelbadge_1_85_0_d = "The first hero who killed Dangerous Jack in normal difficulty.";
        public string UI_levelbadge_1_85_1_d = "The first hero who killed Dangerous Jack in elite difficulty.";

        // NEW POWERUP STRINGS

        public string p_satellite_d = "Fiery arcanes orbs circle your ball, incinerating everything they touch";
        public string p_tail_d = "The freezing essence of an ice dragon follows your ball and hits everything your ball hits, potentially encasing them in ice";
        public string p_harass_d = "Wisps of electrical energy jump to your ball's target, while weak, their constant harrassment will eventually cause their target to succumb";
        public string p_vampire_d = "Lovely bats feed on your enemies, after a while, they will return with their bounty, healing you in the process";

        /// <summary>
        /// Four values, each wrapped in the same color tag and followed by \n, so each stat sits on
        /// its own line. The string ends with a line break.
        /// </summary>
        public string p_satellite_a = "<color=#00ff00ff>{0}</color> Dmg\n<color=#00ff00ff>{1}</color> Rot Spd\n<color=#00ff00ff>{2}</color> Size\n<color=#00ff00ff>{3}</color> Drones\n";
        public string p_satellite_as = "<color=#00ff00ff>Special FX</color>\n";

        public string p_tail_a = "<color=#00ff00ff>{0}</color> Dmg\n<color=#00ff00ff>{1}</color> Chill Dur\n<color=#00ff00ff>{2}</color> Spd Mult\n<color=#00ff00ff>{3}</color> Drones\n";
        public string p_tail_as = "<color=#00ff00ff>Special FX</color>\n";

        public string p_harass_a = "<color=#00ff00ff>{0}</color> Dmg\n<color=#00ff00ff>{1}</color> Sec Per Dmg\n<color=#00ff00ff>{2}</color> Sec Attachment\n<color=#00ff00ff>{3}</color> Drones\n";
        public string p_harass_as = "<color=#00ff00ff>Def Reduction</color>\n";

        public string p_vampire_a = "<color=#00ff00ff>{0}</color> HP Gain\n<color=#00ff00ff>{1}</color> Drain Spd\n<color=#00ff00ff>{2}</color> Poison Dur\n<color=#00ff00ff>{3}</color> Drones\n";
        public string p_vampire_as = "<color=#00ff00ff>Heal All</color>\n";

        // NEW FIELD STRINGS
        public string heroInfo = "Hero Info";
        public string basicAbilities = "Basic Abilities";

        // NEW BASIC ABILITY STRING
        // Ignite
        public string b_none_d = "Sets target on fire and spreads to nearby enemies.";
        /// <summary>
        /// b_none_d holds the same default text as b_ignite_d.
        /// </summary>
        public string b_ignite_d = "Sets target on fire and spreads to nearby enemies.";
        // Freeze
        public string b_freeze_d = "Chills then freezes enemies near the ball.";
        // Rehit
        public string b_rehit_d = "Gravitates towards each new enemy hit 3 times.";
        // Rolling
        public string b_rolling_d = "When going fast enough, will pass through multiple enemies and knock them down.";
        // Bomb
        public string b_bomb_d = "Drops a bomb at the target's location.";
        // Twin
        public string b_twin_d = "Creates another ball on the field.";
        // Exorcise
        public string b_exorcise_d = "Applies charms to nearby enemies that lower thei defense.";
        // Antigravity
        public string b_antigravity_d = "Lifts zombies up in an antigravity field. Drops them to deal damage.";

        // NEW SPECIAL ABILITY STRING

        public string s_none_d = "placeholderholderderr";
        public string s_nova_d = "placeholderholderderr";
        /// <summary>
        /// s_dance_d takes the duration while the defence change of 2 is literal text. s_meteor_d
        /// and s_icewall_d each take one argument too: 5 gives "Summon 5 meteors from the sky."
        /// </summary>
        public string s_dance_d = "Let's dance for {0} seconds. Zombies' defence -2.";
        public string s_meteor_d = "Summon {0} meteors from the sky.";
        public string s_summon_d = "placeholderholderderr";
        public string s_icewall_d = "Create an icewall to block and freeze zombies for {0} seconds.";
        public string s_buildBell_d = "Construct a bell with hp {0}. It can attract zombies.";
        public string s_ballChain_d = "Summon a lighning chain between the two balls for {0} seconds.";
        public string s_summonBalloon_d = "Summon an balloon to drop bombs over zombies for {0} seconds. It can be attacked by ranged zombies.";
        public string s_blackhole_d = "Summon a blackhole for {0} seconds. Suck zombies in, shoot your ball into the hole to deal damage.";
        public string s_ballify_d = "Turn all zombies with charms into balls. Longer duration with more charms";
        public string s_summonVillagers_d = "Summon a villager ranger to fight the zombies";

        public string s_none_h = "placeholderholderderr";
        /// <summary>
        /// Hint texts paired with the descriptions above by suffix: s_meteor_h goes with
        /// s_meteor_d.
        /// </summary>
        public string s_nova_h = "placeholderholderderr";
        public string s_dance_h = "skill hint";
        public string s_meteor_h = "Tap the screen to drop fireballs.";
        public string s_summon_h = "placeholderholderderr";
        public string s_icewall_h = "Draw an ice wall";
        public string s_buildBell_h = "Drag and drop a bell.";
        public string s_ballChain_h = "placeholderholderderr";
        public string s_summonBalloon_h = "Drag and drop a balloon.";
        public string s_blackhole_h = "Create a blackhole";
        public string s_ballify_h = "Turn all zombies with charms into balls";
        public string s_summonVillagers_h = "Drag and summon a villager ranger";

        // NEW HERO DESCRIPTION STRING
        public string h_10000_d = "Hero description";
        public string h_10001_d = "Hero description 10001";
        public string h_10002_d = "Hero description 10002";
        public string h_10003_d = "Hero description 10003";
        public string h_10004_d = "Hero description 10004";
        public string h_10005_d = "Hero description 10005";
        public string h_10006_d = "Hero description 10006";
        public string h_10007_d = "Hero description 10007";
        public string h_10008_d = "Hero description 10008";

        // NEW HERO STAT STRING
        public string herouses = "{0} uses";
        /// <summary>
        /// Per-hero counters, each taking one count: 12 gives "12 kills".
        /// </summary>
        public string herokills = "{0} kills";
        public string heroskilluses = "{0} skill uses";
        public string herodeaths = "{0} deaths";

        // NEW SURVIVAL STATS
        public string szombieskilled = "Zombies Killed";
        public string zombiescore = "Zombie Score";
        public string selitezombieskilled = "Elite Zombies Killed";
        public string sgoldcollected = "Gold Collected";
        public string sgemscollected = "Gems Collected";
        public string shighestsurvivalphase = "Highest Survival Phase";
        public string highestsurvivalscore = "Highest Survival Score";

        // NEW SURVIVAL RANKING STRINGS
        public string survivalRank_tier_format = "Tier:{0}";
        public string survivalRank_phase_format = "Phase:{0}";

        // NEW POST BATTLE REWARDS CONTAINER STRINGS
        public string rewardRandomHeroStone = "Obtain a random Hero Stone";
        /// <summary>
        /// Reward descriptions. The PU stone variants take a tier number through {0}.
        /// </summary>
        public string rewardRandomHeroStone_Owned = "Obtain a random Hero Stone for a Hero you own";
        public string rewardRandomHeroStone_Upgradeable = "Obtain a random Hero Stone for a hero you own and can be evolved";
        public string rewardRandomSingle = "{0}";
        /// <summary>
        /// rewardRandomSingle passes its single argument through unchanged. rewardRandomOr joins
        /// two texts: A and B give "A or B".
        /// </summary>
        public string rewardRandomOr = "{0} or {1}";
        public string rewardRandomPUStone = "Obtain a random tier {0} PU stone";
        public string rewardRandomHeroPUStone = "Obtain a random Hero Stone or a tier {0} PU stone";
        public string rewardRandomOwnedPUStone = "Obtain a random Hero Stone for a Hero you own or a tier {0} PU stone";
        public string rewardRandomUpgradeablePUStone = "Obtain a random Hero Stone for a hero you own and can be evolved or a tier {0} PU stone";
        public string rewardRandomHeroCharacter = "Obtain a random {0} Star Hero";

        // NEW QUEST/DAILY/MISSION TEXTS
        public string questNumerals_I = "I";
        public string questNumerals_II = "II";
        public string questNumerals_III = "III";
        public string questNumerals_IV = "IV";
        public string questNumerals_V = "V";
        public string questNumerals_VI = "VI";
        public string questNumerals_VII = "VII";
        public string questNumerals_VIII = "VIII";
        public string questNumerals_IX = "IX";
        public string questNumerals_X = "X";

        public string achievement_tutorial_001_n = "The Fledgling Hunter";
        public string achievement_tutorial_001_d = "Complete levels {0}";

        public string quest_achievement_001_n = "Adventurer";
        /// <summary>
        /// Achievement descriptions that take the target value through {0}: 10 gives "Finish level
        /// 10 on normal difficulty".
        /// </summary>
        public string quest_achievement_001_d = "Finish level {0} on normal difficulty";
        public string quest_achievement_002_n = "Zombie Killer";
        public string quest_achievement_002_d = "Kill {0} Zombies";
        public string quest_achievement_003_n = "Survivor";
        public string quest_achievement_003_d = "Pass {0} Phases in Survival Mode";
        public string quest_achievement_005_n = "Party Up";
        public string quest_achievement_005_d = "Recruit {0} different Heroes";
        public string quest_achievement_006_n = "The Powerful";
        public string quest_achievement_006_d = "Collect {0} different Power Ups";
        public string quest_achievement_008_n = "Bling Hunter";
        public string quest_achievement_008_d = "Collect {0} Gems";
        public string quest_achievement_009_n = "Determined";
        /// <summary>
        /// The count is {0} and the tier is {1}, so arguments go count first: 5 and 3 give
        /// "Complete Tier 3 of Survival Mode 5 times".
        /// </summary>
        public string quest_achievement_009_d = "Complete Tier {1} of Survival Mode {0} times";
        public string quest_achievement_010_n = "Another one Bites the Flesh";
        public string quest_achievement_010_d = "Have a hero fall in battle {0} times";
        public string quest_achievement_012_n = "Power Hungry";
        public string quest_achievement_012_d = "Upgrade a powerup {0} times";
        public string quest_achievement_014_n = "Combo";
        public string quest_achievement_014_d = "Get a {0} Combo";
        public string quest_achievement_015_n = "Fever";
        public string quest_achievement_015_d = "Enter Fever mode {0} times";
        public string quest_achievement_020_n = "The Talented";
        public string quest_achievement_020_d = "Use any hero's skill {0} times";


        public string quest_achievement_ball_001_n = "Gutter Ball";
        /// <summary>
        /// Ball-handling achievements, each an _n and _d pair with one count argument.
        /// </summary>
        public string quest_achievement_ball_001_d = "Ball falls between flippers {0} times";
        public string quest_achievement_ball_002_n = "Fetch";
        public string quest_achievement_ball_002_d = "Retrieve the ball {0} Times";
        public string quest_achievement_ball_003_n = "Presto Change-O!";
        public string quest_achievement_ball_003_d = "Change the ball {0} Times";
        public string quest_achievement_ball_004_n = "Fire!";
        public string quest_achievement_ball_004_d = "Launch the ball {0} times";
        public string quest_achievement_ball_005_n = "Negative Impact";
        public string quest_achievement_ball_005_d = "Launch the ball and don't hit anything {0} times";
        public string quest_achievement_ball_006_n = "Whiff";
        public string quest_achievement_ball_006_d = "Hit the ball and don't hit anything {0} times";

        public string quest_achievement_battleeffect_001_n = "Ice Breaker";
        /// <summary>
        /// Battle-effect achievements, numbered 001 to 026: kill counts under effects first, then
        /// counts of effects applied.
        /// </summary>
        public string quest_achievement_battleeffect_001_d = "Kill {0} Frozen Enemies";
        public string quest_achievement_battleeffect_002_n = "Toasty";
        public string quest_achievement_battleeffect_002_d = "Kill {0} Burning Enemies";
        public string quest_achievement_battleeffect_003_n = "Premature Celebration";
        public string quest_achievement_battleeffect_003_d = "Kill {0} Dancing Enemies";
        public string quest_achievement_battleeffect_004_n = "Calm Down!";
        public string quest_achievement_battleeffect_004_d = "Kill {0} Enraged Enemies";
        public string quest_achievement_battleeffect_005_n = "Slow Down!";
        public string quest_achievement_battleeffect_005_d = "Kill {0} Accelerated Enemies";
        public string quest_achievement_battleeffect_006_n = "I Have the Cure";
        public string quest_achievement_battleeffect_006_d = "Kill {0} Poisoned Enemies";
        public string quest_achievement_battleeffect_007_n = "Electrifying";
        public string quest_achievement_battleeffect_007_d = "Kill {0} Shocked Enemies";
        public string quest_achievement_battleeffect_008_n = "Can you see this?";
        public string quest_achievement_battleeffect_008_d = "Kill {0} Blinded Enemies";
        public string quest_achievement_battleeffect_009_n = "You're a little dirty";
        public string quest_achievement_battleeffect_009_d = "Kill {0} Oiled Enemies";
        public string quest_achievement_battleeffect_010_n = "Another Time";
        public string quest_achievement_battleeffect_010_d = "Kill {0} Timestopped Enemies";
        public string quest_achievement_battleeffect_011_n = "Crushed Like an Ant";
        public string quest_achievement_battleeffect_011_d = "Kill {0} minimized Enemies";
        public string quest_achievement_battleeffect_012_n = "Into the Void";
        public string quest_achievement_battleeffect_012_d = "Kill {0} Voided Enemies";
        public string quest_achievement_battleeffect_013_n = "Exorcise Regimen";
        public string quest_achievement_battleeffect_013_d = "Kill {0} Exorcised Enemies";
        public string quest_achievement_battleeffect_014_n = "Stay on the Ground";
        public string quest_achievement_battleeffect_014_d = "Kill {0} Lifted Enemies";
        public string quest_achievement_battleeffect_015_n = "Freeze";
        public string quest_achievement_battleeffect_015_d = "Freeze {0} Enemies";
        public string quest_achievement_battleeffect_016_n = "Burn";
        public string quest_achievement_battleeffect_016_d = "Set {0} Enemies on Fire";
        public string quest_achievement_battleeffect_017_n = "Dance Fever";
        public string quest_achievement_battleeffect_017_d = "Make {0} Enemies Dance";
        public string quest_achievement_battleeffect_018_n = "Poison";
        public string quest_achievement_battleeffect_018_d = "Poison {0} Enemies";
        public string quest_achievement_battleeffect_019_n = "Shock";
        public string quest_achievement_battleeffect_019_d = "Paralyze {0} Enemies";
        public string quest_achievement_battleeffect_020_n = "See no Evil";
        public string quest_achievement_battleeffect_020_d = "Blind {0} Enemies";
        public string quest_achievement_battleeffect_021_n = "Ready to Cook";
        public string quest_achievement_battleeffect_021_d = "Oil {0} Enemies";
        public string quest_achievement_battleeffect_022_n = "Take it Slow";
        public string quest_achievement_battleeffect_022_d = "Timestop {0} Enemies";
        public string quest_achievement_battleeffect_023_n = "Making Toys";
        public string quest_achievement_battleeffect_023_d = "Minimize {0} Enemies";
        public string quest_achievement_battleeffect_024_n = "Send to the Void";
        public string quest_achievement_battleeffect_024_d = "Void {0} Enemies";
        public string quest_achievement_battleeffect_025_n = "Banishment";
        public string quest_achievement_battleeffect_025_d = "Exorcise {0} Enemies";
        public string quest_achievement_battleeffect_026_n = "Defying Physics";
        public string quest_achievement_battleeffect_026_d = "Lift {0} Enemies";

        public string quest_achievement_element_001_n = "Elemental Inferiority";
        /// <summary>
        /// The three element achievements differ only in their wording and take one count each.
        /// </summary>
        public string quest_achievement_element_001_d = "Use a weaker element against a stronger one {0} times";
        public string quest_achievement_element_002_n = "Elemental Superiority";
        public string quest_achievement_element_002_d = "Use a stronger element against a weaker one {0} times";
        public string quest_achievement_element_003_n = "Elemental Neutrality";
        public string quest_achievement_element_003_d = "Use the same element against itself {0} times";

        public string quest_achievement_kicker_001_n = "Kick it away!";
        public string quest_achievement_kicker_001_d = "Use a Kicker {0} Times";
        public string quest_achievement_kicker_002_n = "Bounce House";
        public string quest_achievement_kicker_002_d = "Use a Bumper {0} Times";

        public string quest_achievement_prop_001_n = "Prop Hunter";
        public string quest_achievement_prop_001_d = "Destroy {0} Props";
        public string quest_achievement_special_001_n = "What a Coincidence";
        /// <summary>
        /// {0} is a percentage, while the minimum digit counts of 4 and 8 are literal text.
        /// </summary>
        public string quest_achievement_special_001_d = "{0}% of digits of a single currency with 4 or more digits are the same number ";
        public string quest_achievement_special_002_n = "What a Coincidence!!!";
        public string quest_achievement_special_002_d = "{0}% of digits of both gold and gems with 8 or more total digits are the same number ";
        public string quest_achievement_special_003_n = "Bankrupt";
        /// <summary>
        /// {0} appears twice and string.Format fills both from the same argument: 0 gives "After
        /// spending, have 0 gold and 0 gems".
        /// </summary>
        public string quest_achievement_special_003_d = "After spending, have {0} gold and {0} gems";
        public string quest_achievement_special_004_n = "Can't Touch This";
        public string quest_achievement_special_004_d = "Finish a stage without receiving any damage {0} times";
        public string quest_achievement_special_005_n = "1 is all I need";
        public string quest_achievement_special_005_d = "Finish a stage without retrieving or losing the ball {0} times";
        public string quest_achievement_special_006_n = "Respectful";
        public string quest_achievement_special_006_d = "Finish a stage without a single prop breaking {0} times";

        public string quest_achievement_zombie_001_n = "Innocent Bystander";
        public string quest_achievement_zombie_001_d = "Kill {0} enemies that aren't attacking you";
        public string quest_achievement_zombie_002_n = "Not so Fast! I";
        public string quest_achievement_zombie_002_d = "Stop {0} enemies from throwing a projectile at you";
        public string quest_achievement_zombie_003_n = "Stay in the Ground!";
        public string quest_achievement_zombie_003_d = "Kill {0} enemies while they are coming out of the ground";
        public string quest_achievement_zombie_004_n = "Nope!";
        public string quest_achievement_zombie_004_d = "Stop {0} Enemies from hitting you";
        public string quest_achievement_zombie_005_n = "Kick them while they're down";
        public string quest_achievement_zombie_005_d = "Kill an enemy who is knocked down {0} times";
        public string quest_achievement_zombie_006_n = "Up close and Personal I";
        public string quest_achievement_zombie_006_d = "Kill {0} enemies with flippers";
        public string quest_achievement_zombie_007_n = "Patient Zero";
        public string quest_achievement_zombie_007_d = "Lose a stage {0} times";

        public string quest_daily_001_n = "Zombie Hunter";
        /// <summary>
        /// Daily quest texts, each with one count argument.
        /// </summary>
        public string quest_daily_001_d = "Kill {0} Zombies";
        public string quest_daily_002_n = "Elite Zombie Hunter";
        public string quest_daily_002_d = "Kill {0} Elite Zombies";
        public string quest_daily_003_n = "The Daily Grind";
        public string quest_daily_003_d = "Play {0} levels";
        public string quest_daily_004_n = "The Daily Struggle";
        public string quest_daily_004_d = "Play Survival Mode {0} times";
        public string quest_daily_005_n = "Just a bit parched";
        public string quest_daily_005_d = "Use {0} XP Potions";
        public string quest_daily_006_n = "A Quick Challenge";
        public string quest_daily_006_d = "Play {0} levels on Elite Difficulty";

        public string quest_elitemission_001_n = "Trial of Fire";
        /// <summary>
        /// The elite missions put the tier in {1} and the count in {0}: 2 and 4 give "Complete Tier
        /// 4 of survival mode with the fire knight in the party 2 times".
        /// </summary>
        public string quest_elitemission_001_d = "Complete Tier {1} of survival mode with the fire knight in the party {0} times";
        public string quest_elitemission_002_n = "Trial of Ice";
        public string quest_elitemission_002_d = "Complete Tier {1} of survival mode with the polar bear in the party {0} times";
        public string quest_elitemission_003_n = "Trial of Entertainment";
        public string quest_elitemission_003_d = "Complete Tier {1} of survival mode with the clown in the party {0} times";
        public string quest_elitemission_004_n = "Trial of Iron";
        public string quest_elitemission_004_d = "Complete Tier {1} of survival mode with the blacksmith in the party {0} times";
        public string quest_elitemission_005_n = "Trial of Powder";
        public string quest_elitemission_005_d = "Complete Tier {1} of survival mode with the bomber in the party {0} times";
        public string quest_elitemission_006_n = "Trial of the Duo";
        public string quest_elitemission_006_d = "Complete Tier {1} of survival mode with the twins in the party {0} times";
        public string quest_elitemission_007_n = "Trial of Spirit";
        public string quest_elitemission_007_d = "Complete Tier {1} of survival mode with the exorcist in the party {0} times";
        public string quest_elitemission_008_n = "Trial of Technology";
        public string quest_elitemission_008_d = "Complete Tier {1} of survival mode with the alien in the party {0} times";
        public string quest_eMission_K001_n = "The Honorable Dead";
        public string quest_eMission_K001_d = "Kill {0} Elite Zombies";
        public string quest_eMission_K002_n = "The Honorable Dead";
        public string quest_eMission_K002_d = "Kill {0} Zombies";

        public string quest_mission_002_n = "Wiper";
        public string quest_mission_002_d = "Kill {0} Zombies";
        public string quest_mission_003_n = "Challenger";
        public string quest_mission_003_d = "Finish {0} Levels";
        public string quest_mission_005_n = "The Survivor";
        /// <summary>
        /// Same order as the elite missions: count first, then tier.
        /// </summary>
        public string quest_mission_005_d = "Pass Tier {1} in survival mode {0} times";
        public string quest_mission_006_n = "Elite Zombie Hunter";
        public string quest_mission_006_d = "Kill {0} Elite Zombies";
        public string quest_mission_007_n = "The Skillful";
        public string quest_mission_007_d = "Use a Hero's Power {0} times";

        //specific hero mission
        public string quest_mission_011_n = "Deep Freeze";
        public string quest_mission_011_d = "Use Ursula's Power {0} Times";
        public string quest_mission_012_n = "Dance Fever";
        public string quest_mission_012_d = "Use Choplin's Power {0} times";
        public string quest_mission_013_n = "Armageddon";
        public string quest_mission_013_d = "Use Burnjamin's Power {0} Times";
        public string quest_mission_014_n = "Crafty";
        public string quest_mission_014_d = "Use Specky's Power {0} Times";
        public string quest_mission_015_n = "Deja Vu";
        public string quest_mission_015_d = "Use Dr.Raven's Power {0} Times";
        public string quest_mission_016_n = "Shock and Awe";
        public string quest_mission_016_d = "Use Bombjour's Power {0} Times";
        public string quest_mission_017_n = "Purifying";
        public string quest_mission_017_d = "Use Zhang's Power {0} Times";
        public string quest_mission_018_n = "Far Out!";
        public string quest_mission_018_d = "Use Gagarin's Power {0} Times";

        public string quest_mission_008_n = "A Survivor's Struggle";
        public string quest_mission_008_d = "Pass {0} Phases in Survival Mode";
        public string quest_mission_009_n = "Combo";
        public string quest_mission_009_d = "Get a {0} Combo";

        public string quest_mission_010_n = "Untouchable";
        public string quest_mission_010_d = "Pass {0} phases in survival without taking damage";
        public string quest_mission_elite003_n = "Stingy";
        public string quest_mission_elite003_d = "Pass {0} phases in Survival Mode without using any Hero's skill";


        /// <summary>
        /// quest_gl_mode takes a mode name. quest_gl_singlesitting has no format item.
        /// </summary>
        public string quest_gl_mode = "in {0} mode";
        public string quest_gl_singlesitting = "in a single run";

        /// <summary>
        /// Level-quest texts, each with one target value.
        /// </summary>
        public string quest_lq_complete_phase = "Pass {0} phases";
        public string quest_lq_complete_level_any = "Complete {0} levels";
        public string quest_lq_complete_level_win = "Play {0} levels";
        public string quest_lq_complete_level_lose = "Lose {0} levels";
        public string quest_lq_complete_score = "Obtain a score of {0}";

        public string quest_lq_complete_specificLevels_any = "Complete levels {0}";
        public string quest_lq_complete_specificLevels_win = "Play levels {0}";
        public string quest_lq_complete_specificLevels_lose = "Lose levels {0}";
        /// <summary>
        /// Limits that the player must stay within, each with the maximum as its only argument: 3
        /// gives "Die at most 3 times".
        /// </summary>
        public string quest_lq_minDeaths = "Die at most {0} times";
        public string quest_lq_maxSkills = "Use a skill at most {0} times";
        public string quest_lq_maxDamage = "Take at most {0} damage";
        public string quest_lq_maxTime = "Take at most {0} seconds";
        public string quest_lq_propsBroken = "Destroy at most {0} props";
        public string quest_lq_ballLoss = "Lose/Retrieve the ball at most {0} times";

        public string quest_lq_levelRating = "Minimum Difficulty Rating of {0}";
        public string quest_lq_minTier = "With a minimum tier of {0}";
        public string quest_lq_difficulty = "{0} difficulty";
        public string quest_lq_hero_required = "With {0} in the party";
        public string quest_lq_hero_forbidden = "Without {0} in the party";
        public string quest_lq_hero_combination = "With only {0} in the party";
        public string quest_lq_heroElement = "{0} element heroes only";
        public string quest_lq_powerupElement = "{0} element powerups only";

        public string quest_kq_anyZombie = "Kill {0} Zombies";
        /// <summary>
        /// Two format items, the count and then the target name: 5 and a zombie name give "Kill 5"
        /// followed by that name.
        /// </summary>
        public string quest_kq_specificZombie = "Kill {0} {1}";
        public string quest_kq_summonedZombie = "Kill {0} Summoned Enemies";
        public string quest_kq_normalZombie = "Kill {0} Normal Zombies";
        public string quest_kq_eliteZombie = "Kill {0} Elite Zombies";
        public string quest_kq_bossZombie = "Kill {0} Boss Zombies";
        public string quest_kq_anyProp = "Destroy {0} Props";
        public string quest_kq_specificProp = "Destroy {0} {1}";

        /// <summary>
        /// quest_colq and quest_sq each take a count and a name. quest_colq puts the count first,
        /// while quest_sq puts the name first: "Use {0} {1} times" takes the name as {0}.
        /// </summary>
        public string quest_colq = "Collect {0} {1}";
        public string quest_fq = "Enter fever mode {0} times";
        public string quest_comq = "Get an x{0} Combo";
        public string quest_hdq = "Have a hero fall in battle {0} times";
        public string quest_rq = "Upgrade a powerup {0} times";
        public string quest_sq = "Use {0} {1} times";

        /// <summary>
        /// One argument, the number of effects at once on a single enemy.
        /// </summary>
        public string quest_be_count = "Have {0} effects active on the same enemy";       

        /// <summary>
        /// Kill-under-effect texts, one per effect suffix used by the be_ fields above. Each takes
        /// a kill count.
        /// </summary>
        public string quest_be_kill_frozen = "Kill {0} enemies who are Frozen";
        public string quest_be_kill_burn = "Kill {0} enemies who are Burning";
        public string quest_be_kill_dance = "Kill {0} enemies who are Dancing";
        public string quest_be_kill_chill = "Kill {0} enemies who are Chilled";
        public string quest_be_kill_fury = "Kill {0} enemies who are Enraged";
        public string quest_be_kill_accelerate = "Kill {0} enemies who are Sped up";
        public string quest_be_kill_poisoned = "Kill {0} enemies who are Poisoned";
        public string quest_be_kill_shock = "Kill {0} enemies who are Electrocuted";
        public string quest_be_kill_dimish = "Kill {0} enemies who are Weakened";
        public string quest_be_kill_blind = "Kill {0} enemies who are Blinded";
        public string quest_be_kill_oil = "Kill {0} enemies who are Oiled";
        public string quest_be_kill_timestop = "Kill {0} enemies who are Time Stopped";
        public string quest_be_kill_minimizer = "Kill {0} enemies who are Minimized";
        public string quest_be_kill_voided = "Kill {0} enemies who are Voided";
        public string quest_be_kill_exorcised = "Kill {0} enemies who are Exorcised";
        public string quest_be_kill_antigravity = "Kill {0} enemies who are Lifted by Antigravity";

        /// <summary>
        /// Texts for applying effects, with the same suffixes as the kill texts. Each takes the
        /// number of enemies affected.
        /// </summary>
        public string quest_be_apply_frozen = "Freeze {0} enemies";
        public string quest_be_apply_burn = "Burn {0} enemies";
        public string quest_be_apply_dance = "Make {0} enemies Dance";
        public string quest_be_apply_chill = "Chill {0} enemies";
        public string quest_be_apply_fury = "Enrage {0} enemies";
        public string quest_be_apply_accelerate = "Accelerate {0} enemies";
        public string quest_be_apply_poisoned = "Poison {0} enemies";
        public string quest_be_apply_shock = "Shock {0} enemies";
        public string quest_be_apply_dimish = "Weaken {0} enemies";
        public string quest_be_apply_blind = "Blind {0} enemies";
        public string quest_be_apply_oil = "Oil {0} enemies";
        public string quest_be_apply_timestop = "Time Stop {0} enemies";
        public string quest_be_apply_minimizer = "Minimize {0} enemies";
        public string quest_be_apply_voided = "Void {0} enemies";
        public string quest_be_apply_exorcised = "Exorcise {0} enemies";
        public string quest_be_apply_antigravity = "Lift {0} enemies";

        /// <summary>
        /// Counter quest texts with one count each.
        /// </summary>
        public string quest_scq_KickerCounter = "Ball hits a kicker {0} times";
        public string quest_scq_BumperCounter = "Ball hits a bumper {0} times";
        public string quest_scq_GutterCounter = "Ball falls between flippers {0} times";
        public string quest_scq_BallRetrieveCounter = "Retrieve the ball {0} times";
        public string quest_scq_BallChangeCounter = "Change the ball {0} times";
        public string quest_scq_BallFireCounter = "Launch the ball {0} times";
        public string quest_scq_BallSlowCounter = "Ball is slowed by ooze {0} times";
        public string quest_scq_BallPoisonCounter = "Ball is shrunk by poison {0} times";
        public string quest_scq_BallNegativeImpact = "Launch the ball without hitting a zombie {0} times";
        public string quest_scq_BallWhiff = "Hit the ball without hitting a zombie {0} times";

        public string quest_scq_ElementalInferiority = "Use an inferior element to hurt a stronger one {0} times";
        public string quest_scq_ElementalSuperiority = "Use a superior element to hurt a weaker one {0} times";
        public string quest_scq_ElementalNeutrality = "Use the same element to hurt another one {0} times";

        public string quest_scq_KillBystander = "Kill a zombie not focused on you {0} times";
        public string quest_scq_KillAnimationThrowing = "Stop a zombie from throwing a projectile {0} times";
        public string quest_scq_KillAnimationCrawlingOut = "Kill a zombie while they are crawling out from a hole {0} times";
        public string quest_scq_KillAnimationRush = "Kill a zombie who is about to hit you {0} times";
        public string quest_scq_KillAnimationKnockedDown = "Kill a zombie who is knocked down {0} times";
        public string quest_scq_KilledByFlipper = "Kill a zombie with your flippers {0} times";

        /// <summary>
        /// quest_scq_Clutch states its 1 hero and 1 HP conditions literally; only the repeat count
        /// is an argument.
        /// </summary>
        public string quest_scq_Clutch = "Beat a level with 1 hero remaining and 1 HP {0} times";
        public string quest_scq_PatientZero = "Be defeated without dealing a single point of damage {0} times";

        public string quest_scq_CompleteDaily = "Claim {0} Dailies";
        public string quest_scq_CompleteMission = "Claim {0} Missions";
        public string quest_scq_CompleteEliteMission = "Claim {0} Elite Missions";

        /// <summary>
        /// The digit minimums are literal text. quest_suq_BankruptAllCurrencies uses {0} twice, so
        /// one argument fills both currencies.
        /// </summary>
        public string quest_suq_LuckyDigitOneCurrency = "Have {0}% of one currency's digits be the same number with a minimum of 4 digits";
        public string quest_suq_LuckyDigitAllCurrencies = "Have {0}% of all currencies' digits be the same number with a minimum of 8 digits";
        public string quest_suq_BankruptOneCurrency = "Have {0} gold or gems after spending gold or gems";
        public string quest_suq_BankruptAllCurrencies = "Have {0} gold and {0} gems after spending some";

        // BASIC BALL ABILITIES
        public string ignite = "Ignite";
        /// <summary>
        /// Names of abilities and talents. UIElementData.bang holds "Bang" while GameplayData.bang
        /// holds "Bang!"; the two fields live in different classes.
        /// </summary>
        public string meteor = "Meteor";
        public string tagteam = "Tag Team";
        public string cursedfire = "Cursed Fire";
        public string ignitemaster = "Ignite Master";
        public string infernorain = "Inferno Rain";
        public string lava = "Lava";
        public string ufo = "UFO";
        public string dragonforward = "Dragon Forward";
        public string megachill = "Mega Chill";
        public string icewall = "Icewall";
        public string freeze = "Freeze";
        public string oozecleaner = "Ooze Cleaner";
        public string refreshcooldown = "Refresh CD";
        public string melt = "Melt";
        public string iceblock = "Ice Block";
        public string unstableblizzard = "Unstable Blizzard";
        public string rehit = "Rehit";
        public string tripleslash = "Triple Slash";
        public string penetrate = "Penetrate";
        public string dance = "Dance";
        public string crowdedparty = "Crowded Party";
        public string everybuddycomestomyparty = "Every Buddy Comes to My Party";
        public string fatalsmile = "Fatal Smile";
        public string energyzealots = "Energy Zealots";
        public string rolling = "Rolling";
        public string thebiggerthebetter = "The Bigger, The Better";
        public string attractbomb = "Attract Bomb";
        public string oiltycoon = "Oil Tycoon";
        public string cannonguard = "Cannon Guard";
        public string buildbell = "Build Bell";
        public string ironheart = "Iron Heart";
        public string crush = "Crush";
        public string bomb = "Bomb";
        public string summonballoon = "Summon Balloon";
        public string stickybomb = "Sticky Bomb";
        public string bang = "Bang";
        public string flamingballoon = "Flaming Balloon";
        public string giantbomb = "Giant Bomb";
        public string crazyevan = "Crazy Evan";
        public string fury = "Fury";
        public string twin = "Twin";
        public string ballchain = "Ballchain";
        public string lightningcollision = "Lightning Collision";
        public string electricalillusion = "Electrical Illusion";
        public string lightningflipper = "Lightning Flipper";
        public string lightningsaber = "Lightning Saber";
        public string aftershock = "After Shock";
        public string revengebolt = "Revenge Bolt";
        public string exorcise = "Exorcise";
        public string ballify = "Ballify";
        public string sealingpurification = "Sealing Purification";
        public string chargingpurification = "Charging Purification";
        public string painfulpurication = "Painful Purification";
        public string extendedpurification = "Extended Purification";
        public string explosivepurification = "Explosive Purification";
        public string sharingpain = "Sharing Pain";
        public string radiant = "Radiant";
        public string antigravity = "Antigravity";
        public string blackhole = "Blackhole";
        public string gravityfield = "Gravity Field";
        public string crushingblackhole = "Crushing Blackhole";
        public string wormhole = "Wormhole";
        public string whatisgravity = "What is Gravity?";
        public string fasterthanlight = "Faster Than Light";
        public string dodgemaster = "Dodge Master";

        // NEW UNLOCK HERO TALENT STRINGS
        public string TalentChange_n = "Talent Change";
        /// <summary>
        /// Two format items: the talent name and then its description text.
        /// </summary>
        public string TalentChange_d = "Change your talent to {0}. {1}";
        public string TalentPassive_Ignite_ComboMeteor_d = "Drop a meteor for every {0} combo.";
        public string TalentBallMod_Ignite_Curse_d = "The zombie can not be buffed from zombie magic. And the burning duration is increased to {0}%.";
        public string TalentBallMod_Ignite_AugmentedBurn_d = "The burn effect can pass to more zombies, deal damage more frequently, and increase the duration to {0}%.";
        public string TalentSkill_Meteor_Amount_d = "Add {0} more meteors.";
        public string TalentSkill_Meteor_Oil_d = "When the meteor explodes, it creates a burning surface for {0} seconds.";
        public string TalentPassive_PartyAttibuteBoost_d = "";
        public string TalentBallMod_Freeze_LargerSizeNoFreeze_d = "The ball has a  {0}% frozen shell, and it can ignore shields.";
        public string TalentBallMod_Freeze_OozeKiller_d = "The ball can clear the negative ground surface on contact. And increase the duration  by {0}%.";
        /// <summary>
        /// Two arguments in order, the protection seconds and the cooldown minutes: 3 and 2 give
        /// "for 3 sec" and "every 2 min".
        /// </summary>
        public string TalentPassive_IceBlock_d = "When a hero suffers fatal damage, an ice block will protect him for {0} sec. This can only be triggered every {1} min.";
        public string TalentPassive_Blizzard_d = "Every {0} second, a blizzard will appear on the battle stage. All zombies will be slow down to {0}%.";
        /// <summary>
        /// Three arguments: the hit count, the HP ratio threshold and the critical multiplier, in
        /// that order.
        /// </summary>
        public string TalentBallMod_Rehit_TripleHit_d = "The ball can hit {0} times. The third hit is critical. If target's hp ratio is below {1}%, the critical damage x {2}%";
        public string TalentBallMod_Rehit_Penetrate_d = "Every {0} hit, the ball can penetrate zombie for {1} sec.";
        // Passive
        public string TalentPassive_FatalCritHit_d = "If zombies hp is lower than {0}%, the critical damage cause additional {1}% damage.";
        public string TalentPassive_AugmentEnergyDrop_d = "If current energy is lower than {0}, every hit grants an energy drop, and add {1} to each energy drop.";
        public string TalentPassive_AugumentedFalldown_d = "Add {0}% additionl knockdown duration.";
        public string TalentBallMod_Rolling_Augmented_d = "The ball becomes {0}% larger and {1}% heavier, and can ignore shields. The amount of max knockable targets increase by {2}.";
        public string TalentBallMod_Rolling_AttractBomb_d = "The ball can attract nearby bombs. The amount of max knockable targets increase by {0}.";
        public string TalentBallMod_Bomb_StickyBomb_d = "The bomb can stick to the zombie.";
        public string TalentBallMod_Bomb_TriggeredByBall_d = "The bomb can triggered by ball hit, but increase explosion delay by {0} sec.";
        public string TalentPassive_ComboDropExposiveProps_d = "A bomb will be dropped from the sky for every {0} combos.";
        // passive
        public string TalentPassive_Fury_d = "The hero will become fury when hp is low than {0}%. Heros' attack + 5, crit chance + 30%.";
        public string TalentPassive_AugmentedShockEffect_d = "Shock effect will also deal damage.";
        public string TalentBallMod_Twins_LightningCollision_d = "If the two ball collide in a high velocity, there will be a lightning explosion at the collision point, shock and damage nearby zombies.";
        public string TalentBallMod_Twins_CloneBall_d = "If the two balls collide in a high velocity, another small clone ball will be spawned. Up to {0} clones at a time.";
        public string TalentPassive_RevengeLightning_d = "If a hero is damaged by a zombie, a lightning bolt will drop onto that zombie, dealing {0}% damage and {1} sec shock.";
        public string TalentSkill_Icewall_RefreshCooldown_d = "Instantly refresh other skills' cooldown, and reduce this skill's energy consumption by {0}%.";
        public string TalentSkill_Dance_SuckToCenter_d = "Suck the dancing zombie to the center of the battle zone.";
        public string TalentSkill_Dance_ThreeBalls_d = "All heros' ball will join the party. But the duration is reduced by {0}%.";
        public string TalentSkill_Icewall_WaterSurface_d = "A water surface will be created when icewalls disappear.";
        public string TalentSkill_Smith_OilRing_d = "The bell will be replaced with an oil barrel. The bell's hp is increased by {0}%.";
        public string TalentSkill_Smith_Guard_d = "The bell will be replaced with a poison guard. It has less hp and smaller range, but can shoot zombie in range.";
        public string TalentSkill_Balloon_FlameMode_d = "The balloon will spray flame towards the ground instead bomb.";
        public string TalentSkill_Balloon_GiantBomb_d = "The max bomb amount is increased by {0}%. It will drop a super giant bomb at last.";
        public string TalentSkill_BallChain_FlipperChain_d = "The lightning chain will also connect the ball with the flipper.";
        public string TalentSkill_BallChain_SaberMode_d = "The two balls combine into one strong ball with lightning sabers.";
        public string TalentSkill_Exorcist_PainfulPurification_d = "Flippers, bumpers and kickers will deal damage to ballified zombies.";
        public string TalentSkill_Exorcist_ExtendedPurification_d = "Zombies will stay as balls even if they die.";
        public string TalentSkill_Exorcist_ExplosivePurification_d = "The zombie pinball will explode on death.";
        public string TalentSkill_Alien_CrushingBlackhole_d = "Zombies coming from blackhole are temporarily smaller and easier to kill";
        public string TalentBallMod_Alien_GravityField_d = "Lift Enemies near the ball";
        public string TalentSkill_Blackhole_Wormhole_d = "A wormhole is generated in the blackhole, {0}% enemies will be swapped with objects from another space.";
        public string TalentBallMod_Alien_WhatIsGravity_d = "Chance to raise a zombie into space.";
        public string TalentPassive_ExorcistSharingPain_d = "Highest current HP Hero takes damage.";
        public string TalentPassive_ExorcistRadiant_d = "Reduce all zombie's Defense by 1";
        public string TalentPassive_Alien_FasterThanLight_d = "Every {0} combo, the game enters {1} sec slow motion, but the ball moves as normal. Higher combo grants more duration.";
        public string TalentPassive_Alien_TimeFreeze_d = "The hero has {0}% chance to dodge the attack and add timestop effect to the attacker";
        public string TalentPassive_Alien_BoostWhenNoHeroDamaged_d = "Every {0} sec, if no hero is damaged, all hero will gain one stack of boost. Each stack adds {1} attack and {2} max ball velocity. The effect is broken once any hero get damaged.";
        // Exorcist
        public string TalentBallMod_Exorcist_SealingPurification_d = "Seal a zombie for 10 seconds at maximum charm stacks.";
        public string TalentBallMod_Exorcist_ChargingPurification_d = "Turn a zombie into a pinball every 15 hits";

        public string TalentPassive_TagTeam_d = "Ability to swap with other heroes in battle. Stacks with other passives.";
        /// <summary>
        /// The three passive formats take an attribute name and a value: Attack and 5 give "All
        /// hero's Attack + 5", and in the multiplication form 120 gives "x 120%".
        /// </summary>
        public string TalentPassive_Addition = "All hero's {0} + {1}.";
        public string TalentPassive_LinearMultiplication = "All hero's {0} x {1}%.";
        public string TalentPassive_Equal = "All hero's {0} = {1}.";

        // NEW SPECIAL DIALOG STRING
        public string special_dialog_ftl = "Faster than light!";

        public string zombietonextlv = "{0} to next Lv.";
        public string killzombies = "Kill Zombies";

        /// <summary>
        /// Bonus lines wrap the value in a color tag. The sign comes from the literal text, where
        /// there is one: the percentage bonuses write + or -, while the flat ones print the
        /// argument as given.
        /// </summary>
        public string z_GlobalRewardMultiplier_b = "<color=#00ff00ff> +{0}%</color> Post battle reward";
        public string z_ZombieHealthReduction_b = "<color=#00ff00ff> -{0}%</color> Zombie's Health";
        public string z_HeroSkillCooldownReduction_b = "<color=#00ff00ff> -{0}</color> Skill Cooldown Time";
        public string z_HeroHealth_b = "<color=#00ff00ff> +{0}%</color> Hero Health";
        public string z_HeroFlatHealth_b = "<color=#00ff00ff> {0}</color> Hero Health";
        public string z_HeroAttack_b = "<color=#00ff00ff> {0}%</color> Hero Attack";
        public string z_HeroFlatAttack_b = "<color=#00ff00ff> {0}</color> Hero Attack";
        public string z_HeroElement_b = "<color=#00ff00ff> {0}%</color> Hero Element Attack";
        public string z_HeroFlatElement_b = "<color=#00ff00ff> {0}</color> Hero Element Attack";
        public string z_HeroCritDamage_b = "<color=#00ff00ff> +{0}%</color> Hero Crit Damage";
        public string z_HeroCritChance_b = "<color=#00ff00ff> +{0}%</color>  Hero Crit Chance";
        public string z_HeroEnergyDropChance_b = "<color=#00ff00ff> +{0}%</color> Hero Energy Drop Chance";

        /// <summary>
        /// Difficulty prefixes that take a zombie name: Elite with a name gives "Elite" followed by
        /// it.
        /// </summary>
        public string prefix_normal = "Normal {0}";
        public string prefix_elite = "Elite {0}";
        public string prefix_master = "Master {0}";

        public string specialability = "Special Ability";

        public string zombieattributeinstruction = "*These are the basic attributes of the zombie. As you progress deeper into more dangerous areas, the zombie will become stronger.";

        //zombie figure names
        public string z_Farmer_n = "The Grasshopper";
        //zombie description
        public string z_Farmer_bd = "An unfortunate farmer, slow, weak and can only use melee attacks.";
        /// <summary>
        /// Each zombie has a set of fields: _n for the name, _bd, _ed and _md for descriptions, and
        /// the same three with _sa. Several sets hold repeated default words instead of full text.
        /// </summary>
        public string z_Farmer_ed = "Elite";
        public string z_Farmer_md = "Elite";
        public string z_Farmer_bd_sa = "This zombie has no special abilities.";
        public string z_Farmer_ed_sa = "Elite";
        public string z_Farmer_md_sa = "Elite";

        public string z_Male_n = "The Believer";
        //zombie description
        public string z_Male_bd = "A devoted knight, slow, weak and can only use melee attacks.";
        public string z_Male_ed = "Elite";
        public string z_Male_md = "Elite";
        public string z_Male_bd_sa = "This zombie has no special abilities.";
        public string z_Male_ed_sa = "Elite";
        public string z_Male_md_sa = "Elite";

        public string z_Boy_n = "The Speed Runner";
        //zombie description
        public string z_Boy_bd = "A young zombie, quick on his feet but easily defeated.";
        public string z_Boy_ed = "A young zombie, quick on his feet but easily defeated.";
        public string z_Boy_md = "A young zombie, quick on his feet but easily defeated.";
        public string z_Boy_bd_sa = "A young zombie, quick and easy.";
        public string z_Boy_ed_sa = "Can jump over obstacles.";
        public string z_Boy_md_sa = "Enrages when near death. Can jump over obstacles.";

        public string z_SuicideBomb_n = "The Bombardier";
        //zombie description
        public string z_SuicideBomb_bd = "Base";
        public string z_SuicideBomb_ed = "Elite";
        public string z_SuicideBomb_md = "Elite";
        public string z_SuicideBomb_bd_sa = "Base";
        public string z_SuicideBomb_ed_sa = "Elite";
        public string z_SuicideBomb_md_sa = "Elite";

        public string z_Warrior01_n = "The Defender";
        //zombie description
        public string z_Warrior01_bd = "A zombie with a large shield, can block frontal attacks.";
        public string z_Warrior01_ed = "A zombie with a large shield, cannot be hurt while spinning";
        public string z_Warrior01_md = "A zombie with a large shield, cannot be hurt while spinning";
        public string z_Warrior01_bd_sa = "Can block frontal attacks.";
        public string z_Warrior01_ed_sa = "Will periodically spin, blocking ";
        public string z_Warrior01_md_sa = "A zombie with a large shield, cannot be hurt while spinning";

        public string z_Ranger_n = "The Bullseye";
        //zombie description
        public string z_Ranger_bd = "Throws chunks of rock, can be stopped when hit while winding up a throw.";
        public string z_Ranger_ed = "Throws chunks of rock, longer windup time but the rocks hit harder.";
        public string z_Ranger_md = "Throws chunks of rock, longer windup time but the rocks hit harder.";
        public string z_Ranger_bd_sa = "Throws chunks of rock, can be stopped when hit while winding up a throw.";
        public string z_Ranger_ed_sa = "Throws chunks of rock, longer windup time but the rocks hit harder.";
        public string z_Ranger_md_sa = "Throws chunks of rock, longer windup time but the rocks hit harder.";

        public string z_IceMage_n = "The Force";
        //zombie description
        public string z_IceMage_bd = "Can speed up nearby zombies.";
        public string z_IceMage_ed = "Can speed up nearby zombies, as well as cast an ice shield.";
        public string z_IceMage_md = "Can speed up nearby zombies, as well as cast an ice shield.";
        public string z_IceMage_bd_sa = "Can speed up nearby zombies.";
        public string z_IceMage_ed_sa = "Can speed up nearby zombies, as well as cast an ice shield.";
        public string z_IceMage_md_sa = "Can speed up nearby zombies, as well as cast an ice shield.";

        public string z_Summoner_n = "The Bomberbie";
        //zombie description
        public string z_Summoner_bd = "Throws small autonomous bombs that seek out living beings. Can hurt other zombies.";
        public string z_Summoner_ed = "Throws small autonomous bombs that seek out living beings. Can also stick bombs onto nearby zombies.";
        public string z_Summoner_md = "Throws small autonomous bombs that seek out living beings. Can also stick bombs onto nearby zombies.";
        public string z_Summoner_bd_sa = "Throws small autonomous bombs that seek out living beings. Can hurt other zombies.";
        public string z_Summoner_ed_sa = "Throws small autonomous bombs that seek out living beings. Can also stick bombs onto nearby zombies.";
        public string z_Summoner_md_sa = "Throws small autonomous bombs that seek out living beings. Can also stick bombs onto nearby zombies.";

        public string z_Ooze_Poison_n = "The Poison";
        //zombie description
        public string z_Ooze_Poison_bd = "Leaves a trail of ooze that shrinks the ball when it touches it.";
        public string z_Ooze_Poison_ed = "Leaves a trail of ooze that shrinks the ball when it touches it. Also throws ooze balls, creating small puddles randomly.";
        public string z_Ooze_Poison_md = "Leaves a trail of ooze that shrinks the ball when it touches it. Also throws ooze balls, creating small puddles randomly.";
        public string z_Ooze_Poison_bd_sa = "Leaves a trail of ooze that shrinks the ball when it touches it.";
        public string z_Ooze_Poison_ed_sa = "Leaves a trail of ooze that shrinks the ball when it touches it. Also throws ooze balls, creating small puddles randomly.";
        public string z_Ooze_Poison_md_sa = "Leaves a trail of ooze that shrinks the ball when it touches it. Also throws ooze balls, creating small puddles randomly.";

        public string z_Ooze_Slow_n = "The Mud";
        //zombie description
        public string z_Ooze_Slow_bd = "Leaves a trail of ooze that slows the ball when it touches it.";
        public string z_Ooze_Slow_ed = "Leaves a trail of ooze that slows the ball when it touches it. Also throws ooze balls, creating small puddles randomly.";
        public string z_Ooze_Slow_md = "Leaves a trail of ooze that slows the ball when it touches it. Also throws ooze balls, creating small puddles randomly.";
        public string z_Ooze_Slow_bd_sa = "Leaves a trail of ooze that slows the ball when it touches it.";
        public string z_Ooze_Slow_ed_sa = "Leaves a trail of ooze that slows the ball when it touches it. Also throws ooze balls, creating small puddles randomly.";
        public string z_Ooze_Slow_md_sa = "Leaves a trail of ooze that slows the ball when it touches it. Also throws ooze balls, creating small puddles randomly.";

        public string z_Mole_n = "The Digger";
        //zombie description
        public string z_Mole_bd = "Periodically digs under the ground, making it unhittable. Has a ranged attack.";
        public string z_Mole_ed = "Periodically digs under the ground, making it unhittable. Has a ranged attack.";
        public string z_Mole_md = "Periodically digs under the ground, making it unhittable. Has a ranged attack.";
        public string z_Mole_bd_sa = "Periodically digs under the ground, making it unhittable. Has a ranged attack.";
        public string z_Mole_ed_sa = "Periodically digs under the ground, making it unhittable. Has a ranged attack.";
        public string z_Mole_md_sa = "Periodically digs under the ground, making it unhittable. Has a ranged attack.";

        public string z_Devourer_n = "The Devourer";
        //zombie description
        public string z_Devourer_bd = "Devours nearby zombies to regain health, can also spit their skulls out to deal damage.";
        public string z_Devourer_ed = "Elite";
        public string z_Devourer_md = "Elite";
        public string z_Devourer_bd_sa = "Devours nearby zombies to regain health, can also spit their skulls out to deal damage.";
        public string z_Devourer_ed_sa = "Elite";
        public string z_Devourer_md_sa = "Elite";

        public string z_Heavy_Z_n = "The Heavy-Z";
        //zombie description
        public string z_Heavy_Z_bd = "A large hulking zombie with multiple attacks.";
        public string z_Heavy_Z_ed = "Elite";
        public string z_Heavy_Z_md = "Elite";
        public string z_Heavy_Z_bd_sa = "A large hulking zombie with multiple attacks.";
        public string z_Heavy_Z_ed_sa = "Elite";
        public string z_Heavy_Z_md_sa = "Elite";

        public string z_Boss_PoisonCannoneer_n = "Poison Cannoneer";
        //zombie description
        public string z_Boss_PoisonCannoneer_bd = "Shoots poisonous and petrifying ooze with its chest cannon. Creates petrifying ooze that makes zombies invulnerable to damage.";
        public string z_Boss_PoisonCannoneer_ed = "Elite";
        public string z_Boss_PoisonCannoneer_md = "Elite";
        public string z_Boss_PoisonCannoneer_bd_sa = "Shoots poisonous and petrifying ooze with its chest cannon. Creates petrifying ooze that makes zombies invulnerable to damage.";
        public string z_Boss_PoisonCannoneerr_ed_sa = "Elite";
        public string z_Boss_PoisonCannoneer_md_sa = "Elite";


        public string z_Goblin_n = "The Goblin";
        //zombie description
        public string z_Goblin_bd = "Base";
        public string z_Goblin_ed = "Elite";
        public string z_Goblin_md = "Elite";
        public string z_Goblin_bd_sa = "Base";
        public string z_Goblin_ed_sa = "Elite";
        public string z_Goblin_md_sa = "Elite";

        public string z_Troy_n = "The Troy";
        //zombie description
        public string z_Troy_bd = "A large rolling barrel containing many zombies inside.";
        public string z_Troy_ed = "Elite";
        public string z_Troy_md = "Elite";
        public string z_Troy_bd_sa = "A large rolling barrel containing many zombies inside.";
        public string z_Troy_ed_sa = "Elite";
        public string z_Troy_md_sa = "Elite";

        public string z_Tomb_n = "The Factory";
        //zombie description
        public string z_Tomb_bd = "Creates zombies periodically.";
        public string z_Tomb_ed = "Elite";
        public string z_Tomb_md = "Elite";
        public string z_Tomb_bd_sa = "Creates zombies periodically.";
        public string z_Tomb_ed_sa = "Elite";
        public string z_Tomb_md_sa = "Elite";

        // HUMANS 
        public string z_HumanRanger_n = "zombCardName"; // HUMAN RANGER
        //zombie description
        public string z_HumanRanger_bd = "Base";
        public string z_HumanRanger_ed = "Elite";
        public string z_HumanRanger_md = "Elite";
        public string z_HumanRanger_bd_sa = "Base";
        public string z_HumanRanger_ed_sa = "Elite";
        public string z_HumanRanger_md_sa = "Elite";

        // HUMANS 
        public string z_HumanBomber_n = "zombCardName"; // HUMAN BOMBER
        //zombie description
        public string z_HumanBomber_bd = "Base";
        public string z_HumanBomber_ed = "Elite";
        public string z_HumanBomber_md = "Elite";
        public string z_HumanBomber_bd_sa = "Base";
        public string z_HumanBomber_ed_sa = "Elite";
        public string z_HumanBomber_md_sa = "Elite";

        // HUMANS 
        public string z_HumanMage_n = "zombCardName"; // HUMAN MAGE
        //zombie description
        public string z_HumanMage_bd = "Base";
        public string z_HumanMage_ed = "Elite";
        public string z_HumanMage_md = "Elite";
        public string z_HumanMage_bd_sa = "Base";
        public string z_HumanMage_ed_sa = "Elite";
        public string z_HumanMage_md_sa = "Elite";

        //for event announcements
        public string ea_events = "EVENTS";
        public string ea_time = "Time:";
        public string ea_rules = "RULES";
        public string ea_info = "Info:";

        public string ea_weeklyEvent = "Weekly Event";

        public string ea_allComplete = "All Events Completed";

        public string ea_globalbonus_CoinDropRate = "Coin Drop Rate";
        public string ea_globalbonus_GemDropRate = "Gem Drop Rate";
        public string ea_globalbonus_HeroUpgradeBonus = "Hero Upgrade Bonus";
        public string ea_globalbonus_XPGainBonus = "XP Gain Bonus";
        public string ea_globalbonus_ItemDropChance = "Item Drop Chance";
        public string ea_globalbonus_ItemDropAmount = "Item Drop Amount";

        /// <summary>
        /// Event progress texts, each with one target value.
        /// </summary>
        public string ea_progress_level = "Get to level {0}";
        public string ea_progress_starCount = "Obtain {0} stars";
        public string ea_progress_heroCount = "Recruit {0} heroes";
        public string ea_progress_highestHeroLevel = "Highest Hero Level is {0}";
        public string ea_progress_highestHeroTier = "Highest Hero Tier is {0}";
        public string ea_progress_powerupCount = "Obtain {0} powerups";
        public string ea_progress_highestPowerupLevel = "Highest Powerup Level is {0}";
        public string ea_progress_highestPowerupTier = "Highest Powerup Tier is {0}";
        public string ea_progress_login = "Login for {0} days";
        /// <summary>
        /// Two arguments, the hero name and the level: a name and 20 give that name followed by "is
        /// at least level 20".
        /// </summary>
        public string ea_progress_specificHeroLevel = "{0} is at least level {1}";
        public string ea_progress_changeNickname = "Change your nickname {0} times";
        public string ea_progress_levelStarCount = "Obtain 3 stars from {0} levels";
        public string ea_progress_sequentialLevelTriStarCount = "Obtain 3 stars from the first {0} levels";
        public string ea_progress_facebookShareCount = "Facebook share {0} times";
        public string ea_progress_eventLeaderboard = "Score {0} points on the leaderboard";
        public string ea_progress_accountRegistration = "Register your account";
        public string ea_progress_currentSurvivalTier = "Current Survival Tier is {0} or higher";

        /// <summary>
        /// Three arguments in order: count, level and rarity. The shorter variants drop the level,
        /// the rarity or both.
        /// </summary>
        public string ea_skillOwnership_rarityLevel = "Own {0} level {1} {2} skills";
        public string ea_skillOwnership_rarity = "Own {0} {1} skills";
        public string ea_skillOwnership_level = "Own {0} level {1} skills";
        public string ea_skillOwnership_all = "Own {0} skills";
        public string ea_CompleteLevel = "Complete {0} levels with conditions";

        public string ea_KillZombie_any = "Kill {0} Zombies";
        public string ea_KillZombie_specific = "Kill {0} {1} Zombies";
        public string ea_KillZombie_tier = "Kill {0} {1}Zombies";
        public string ea_KillZombie_specificTier = "Kill {0} {1}{2} Zombies";

        public string ea_consume_gold = "Consume {0} gold";
        public string ea_consume_gems = "Consume {0} gems";
        public string ea_consume_vitality = "Consume {0} vitality";
        public string ea_consume_gacha = "Use {0} gacha";
        public string ea_consume_gachaType = "Use {0} {1}";

        public string ea_drinkXP = "Gain {0} xp from potions";

        public string ea_collect_gold = "Collect {0} gold";
        public string ea_collect_gems = "Collect {0} gems";
        public string ea_collect_vitality = "Collect {0} vitality";
        public string ea_collect_SuperDust = "Collect {0} magicite";

        public string ea_collectCostumeTier = "Obtain the {0}";

        public string ea_noLimit = "No Limit";
        /// <summary>
        /// Time-left texts for each unit. The caller chooses the unit, and the value is shown as
        /// given.
        /// </summary>
        public string ea_secLeft = "{0} seconds left";
        public string ea_minLeft = "{0} minutes left";
        public string ea_hourLeft = "{0} hours left";
        public string ea_dayLeft = "{0} days left";

        public string challenge = "Challenge";
        public string eliteBasicChallenge = "Finish the level";

        /// <summary>
        /// The 3-second calibration time is literal text.
        /// </summary>
        public string challenge_gyro_hint = "Please hold the device stable for 3 sec to calibrate.";
        public string challenge_gyro_countdown = "Calibrating... ";

        public string challenge_PrebattleDescription = "Challenges are modifiers applied to the level that can change the way the level will need to be played. Pay attention to the challenges in order to build a proper team.";
        public string challenge_Information = "Challenge Info";

        public string challenge_Primary = "Primary";
        public string challenge_Secondary = "Secondary";
        public string challenge_SuperText = " Adv";

        public string lb_Zombies_Killed = "Zombie Killed";
        public string lb_Zombie_Score = "Zombie Score";
        public string lb_Highest_Survival_Phase = "Highest Survival Phase";
        public string lb_Highest_Survival_Score = "Highest Survival Score";
        public string lb_Battle_Power = "Battle Power";



        public string lb_SpecialEvent_Score = "Head Hunter";
        public string lb_Halloween_Score = "Pumpkin Hunter";
        public string lb_ChineseNewYear_Score = "Lion Hunter";
        public string lb_Christmas_Score = "Festival Hunter";

        public string playerinfo = "Player Info";
        public string theirteam = "Their Team";

        /// <summary>
        /// "No." followed by the rank: 4 gives "No.4".
        /// </summary>
        public string ranking_format = "No.{0}";

        public string ranking_rewards = "Ranking Rewards";

        /// <summary>
        /// One plain day count and three D2 fields: 3, 4, 5 and 6 give "Season Time Left: 3 Day(s),
        /// 04:05:06". The D2 arguments must be integers.
        /// </summary>
        public string ranking_seasonTime = "Season Time Left: {0} Day(s), {1:D2}:{2:D2}:{3:D2}";

        public string ranking_rewards_survivalDesc = "Achieve a high ranking by clearing a more difficult Survival Tiers and surviving through more phases, you will receive the following rewards based on your ranking.";
        public string ranking_rewards_eventDesc = "Achieve a high ranking by hunting special zombies and earning points from those zombies, you will receive the following rewards based on your ranking.";


        public string newstitle = "News";

        //for dailies
        public string checkinrewards = "CHECK-IN REWARDS";
        public string checkinrewardsrule = "Rewards are refreshed on the 1st of every month.";
        /// <summary>
        /// The day is padded to two digits: 7 gives "DAY 07".
        /// </summary>
        public string checkinrewards_day_format = "DAY {0:D2}";
        public string checkinrewards_today = "TODAY";

        public string notenoughgolds = "Not Enough Gold";
        public string notenoughgems = "Not Enough Gem";

        public string restartGame = "Please restart the game.";
        public string resetData = "The player data is reset";

        // Errors
        public string error_incompleteSignOut = "Sorry, in current version, we only support complete sign out in the map scene. Please restart the game and keep playing.";
        public string error_resetCurrency = "Failed to reset currency";
        public string error_resetInventory = "Failed to reset inventory";
        public string error_gc_connection = "Oops! There is something wrong with your connection to Game Center. Please examine your Internet connection, or sign out your Game Center Account in Settings/Game Center, and restart the game. Or you can use a custom account to log in.";
        public string error_gc_cancel = "Oops! If you cancel Game Center login for too many times, you will disable Game Center authentiation. If you still want to use Game Center, please sign in Game Center in Settings, and restart the game";
        public string skip_video = "Video was skipped.";
        public string error_video = "Failed to play the video.";
        public string error_video_notReady = "What a pity, the video is not ready.";
        public string fake_video = "What a pity, the video can not be played! But you will still get the reward.";
        public string error_subtractCurrency = "Failed to substract virtual currency.";
        public string error_subtractCurrency_vitality = "Failed to enter the battle.";
        public string error_internet = "Error! Check your Internet and try again.";
        public string error_internet_initFail = "Failed to init purchase. Please try again.";
        public string error_friendlimit = "You have already have 50 friends. Unfriend some to get new friends!";
        public string error_dataUploading = "Data uploading fails. Please restart and try again.";
        public string error_claim = "Failed to claim.";
        public string error_dataForSurvival = "Failed to download necessary data for entering survival mode.";
        public string error_openGacha = "Failed to open gacha.";
        public string error_getStore = "Failed to get store data.";
        public string error_purchase = "Failed to purchase.";
        public string error_addCurrency = "Failed to obtain items.";
        public string error_login = "Failed to login.";
        public string error_convertDust = "Failed to process Magicite.";
        public string error_levelfinish = "Failed to finish this level.";
        public string error_getAdsData = "Failed to fetch necessary data for playing videos.";
        public string error_initPlayer = "Failed to initiaze.";
        public string error_acceptGift = "error_acceptGift";
        public string error_getInventory = "Failed to fetch inventory.";
        public string error_getAdsReward = "Failed to claim video reward.";
        public string hasBorrowHero = "Unable to borrow new Hero, when you have borrowed Hero.";
        public string borrowedToday = "You have already borrowed a Hero today. Try again tomorrow!";

        public string borrowedHeroBecomeWeak = "The hero becomes weaker because he is away from the master.";
        public string warning_connecttocontinue = "You have to connect Internet to continue your adventure.";
        public string warning_pleaseinputcode = "Please input your gift code first.";
        public string warning_pleaseinputnumber = "Please input your phone number first.";
        public string info_waittosee = "You will receive your gift later.";
        public string info_waitToReSend = "Wait for {0}s to re-send captcha...";
        public string info_iapfailbutmightsuccess = "The server is processing your request. Restart your game after 10 minutes and check your inventory. If anything goes wrong, please contact us.";
        public string resetpassword = "Reset password";
        public string error_enterBattle_noHero = "Failed to enter battle with no hero prepared";

        public string error_registerDeviceIdAccount = "We cannot creat an account for you due to some internet issue. To continue the adventure, please retry.";

        //Notifications
        public string notification_inactivity = "The princess needs your help!";
        public string notification_vitalifyFull = "Your vitality is full!";

        public string error_iap_noProduct = "BuyProductID: FAIL. Not purchasing product, not found";
        public string error_iap_notAvailable = "BuyProductID: FAIL. Not purchasing product, not available for purchase";
        public string error_enterLevel_normal = "Failed to subtract admission/virtual currency and enter the battle.";
        public string error_enterLevel_weekly = "Failed to enter weekly level.";
        /// <summary>
        /// error_useXpPotion, error_evolve and sendReport end with "code: ", so a code appended
        /// after them reads directly after the colon.
        /// </summary>
        public string error_useXpPotion = "Failed to use xp potion. code: ";
        public string error_evolve = "Failed to evolve the hero. code: ";
        public string error_evolve_internet = "Failed to evolve the hero due to Internet connection issue.";
        public string error_bundle_exceedLimit = "Failed to purchase this product. You have exceeded the purchase limit.";
        public string t_existedDisplayName = "Failed to change displayname. This name is already used";
        public string sendReport = "Take a screenshot to send error report. Error code: ";

        // FOR VERSION CONTROL
        public string bepatient = "Wow... this is really a lot of work...";
        public string pleaseupdate = "We have exciting update now! Update and continue your journey.";

        public string error_purchasedisable = "Sorry, but we don't support In-app purchase in your region.";
        public string redeemDuplicatedHero = "The duplicated hero items are redeemed to equivalent {0} gems!";
        public string link_gc_success = "You have linked with your Game Center account";
        public string link_gc_failed = "Failed to link with your Game Center account";
        public string link_gc_failed_alreadyLinked = "The Game Center account is already linked to another account";
        public string link_fullaccount_success = "You have created a full account. You can use that account to log in in different devices.";
        public string quitGameConfirmation = "Are you sure you want to quit the game?";

        public string info_registerFullAccount = "A guest account is risky. We highly recommended you to reigster a full account in the setting menu";

        //survival infos
        public string survivalMode_description = "Each week's Survival Mode starts on {0} {1}, and ends on the next {2} at {3}. Ranking rewards will be calculated after Survival Mode ends.";
        /// <summary>
        /// Read by Init and split on commas into weekNamesDict, where the first name becomes key 0.
        /// Empty pieces are skipped. Because Split does not trim, a space after a comma becomes
        /// part of the following name.
        /// </summary>
        public string weekNames = "Sunday,Monday,Tuesday,Wednesday,Thursday,Friday,Saturday";
        public string error_survivalMode_serverNotUpdated = "The configuration of survival mode needs to be updated.";
        public string error_survivalMode_weekNotMatch = "Sorry, the survival mode of this week is not open yet.";
        public string error_survivalMode_waitForDelay = "Sorry, you need to wait for {0} more hours to play this level.";
        public string error_survivalMode_tierTooHigh = "Sorry, you must complete lower tiers to play this level.";
        public string error_survivalMode_closed = "Sorry, the survival mode of this week is closed.";
        /// <summary>
        /// Three arguments in order: last week's tier, the reward amount and this week's starting
        /// tier.
        /// </summary>
        public string survivalMode_weeklyInfo = "Congratulation, you achieved tier {0} in the survival mode last week, and earned {1} skill dust as your reward! This week, you will start from tier {2}.";
        /// <summary>
        /// Three arguments: the percentage of the tier that is kept, then the reward amount and the
        /// reward name.
        /// </summary>
        public string survivalMode_resetRule = "After each week, your highest tier of the survival mode will be reset. You can keep {0}% of the tier, and get {1} {2} as your weekly reward.";

        public string info_internet_noAccess = "There is no Internet access. Connet your device to Internet and retry.";
        /// <summary>
        /// Three arguments in order: an error, a message and a channel code.
        /// </summary>
        public string info_login_fail = "The player failed log in. Error: {0}. Msg: {1}. Channel code {2}";
        public string info_pay_success = "Payment completed.";
        public string info_pay_fail = "Payment failed. Message: {0}.";
        public string info_pay_cancel = "Payment canceled. Message: {0}.";
        public string info_pay_cancel_xg = "Payment canceled. Message: {0}.";
        public string info_pay_other = "Payment unknown. Message: {0}.";

        public string info_verifyOrder_fail = "Failed to verify the order. Code {0}. Error: {1}";
        public string info_verifyOrder_timeout = "Verify order timeout.";
        public string info_playfab_verifySession_fail = "Faied to log in. The account is logged in on another device.";
        public string info_playfab_verifySession_fail_internet = "Faied to verify session due to some Internet issue";
        public string info_playfab_verifySession_restart = "This account is used in another device last time. For the safety of your account, please restart the game.";
        public string info_playfab_verifySession_serverRestart = "For the safety of your account, please restart the game.";

        public string t_sensitiveWord = "The content contains sensitive word. Please re-type";

        public string d_redeemcode = "Some special gifts for the special you!";
        public string d_bindphone = "Get special gifts by binding phone number!";
        public string input_redeemcode = "Input gift code here:";
        public string input_bindphone = "Input your phone number here.";
        public string getcaptcha = "Get captcha";
        public string input_captcha = "Input captcha...";
        public string invalidGiftCode = "Sorry. Your code is invalid.";

        public string end_c1 = "Chapter 1 Ends";
        public string end_c2 = "Chapter 2 Ends";
        public string end_c3 = "Chapter 3 Ends";
        public string end_c4 = "Chapter 4 Ends";

        public string title_c1 = "Chapter 1";
        public string title_c2 = "Chapter 2";
        public string title_c3 = "Chapter 3";
        public string title_c4 = "Chapter 4";

        public string continueornot = "Continue your adventure?";
        public string yes = "Yes";
        public string no = "No";

        public string chapterwarning = "With great power there must also come great responsibility";

        //unlock message based on condition
        public string Condition_BadgeAmount = "Unlock this costume after obtaining {0} badges.";
        /// <summary>
        /// Unlock conditions, each taking a count or a level. The AlwaysFail conditions have no
        /// format item.
        /// </summary>
        public string Condition_FinishLevel = "Unlock this costume after finishing level {0}.";
        public string Condition_MaxEnergy = "the player has 99 energy";
        public string Condition_AlwaysFail_ChineseNewYear_2019 = "Win the 2019 lunar new year competition.";
        public string Condition_AlwaysFail_WeeklyCompetition = "Achieve top 3 rank in specific weekly survival mode competition.";
        public string Condition_AlwaysFail_IAP = "Get this costume as a gift from special bundles.";
     
        public string Buff_None = string.Empty;
        public string Buff_HeroAttribute_All = "All heros {0}.";
        public string Buff_HeroAttribute_Limited = "{0} {1}";

        /// <summary>
        /// The three attribute formats end with a space, so several of them can be concatenated and
        /// still read apart: Attack and 5 give "Attack+5 ".
        /// </summary>
        public string Buff_Attribute_Addition = "{0}+{1} ";
        public string Buff_Attribute_Linear = "{0}x{1}% ";
        public string Buff_Attribute_Equal = "{0}={1} ";
        public string Buff_SkillDuration = "Skill duration {0}{1}";
        public string Buff_AutoHeal = "Every {0} seconds, heal all heros by {1} hp";
        public string Buff_HumanRangerSpecialAttackChance = "The human ranger has {0}% more chance to throw a {1}";
        public string Buff_MaxEnergy_DamageMultiplier = "If {0}, the zombie will suffer {1}% additional damage";


        public string Buff_Combo_DamageMultiplier = "Extra damage from combo x {0}%";
        public string Buff_UltimateSkill_EnergyCost = "Reduce all ultimate skill energy cost by {0}%";
        public string Buff_CoinMaker = "When killing a burning enemy, has a chance to get lucky gold, and a low chance to get lucky gem.";
        public string Buff_SteamPunk = "Heroes convert {0}% elemental attack to physical attack. When using an ultimate skill, summon a huge gear at the main pinball's location.";
        /// <summary>
        /// The custom "0" format rounds all three values to whole numbers: 12.6 shows as 13.
        /// </summary>
        public string Buff_Combo_Infinite = "{0:0}% chance to recover {1:0}% combo when combo stops, and reloading will not break the combo. Every {2:0} combo will also reduce reloading cooldown by 1 sec.";
        public string Buff_Bullseye_ContinuousHit = "Bullseye adds {0} combo and roll the ball back to the closet flipper. It also has {1}% chance to hit target for {2} extra times, and reset the cooldown of ballista.";
        public string Buff_Pirate = "Equip extra passive skills based on the elements of other heroes in the team.";
        public string ballMod_antigravity_appendElement = "If the pinball hits an enemy immune to antigravity effect, it will append element damage.";

        public string effect_burn_crit = "The burn effect can deal critical damage.";
        public string effect_frozen_reduceDef = "The frozen effect can reduce 1 defense.";
        public string effect_exorcised_damageOnMovement = "An enemy with maximum charm stacks will be damage when it moves";

     

        /// <summary>
        /// Inits the challenge data.
        /// </summary>

        public void InitChallengeData()
        {
            // Replaces challenges with a new list holding one entry per LevelChallenge.Type value,
            // discarding any challenges loaded from data.
            challenges = new List<ChallengeTextData>();
            // Enum.GetValues returns the values sorted by their unsigned magnitude, not in
            // declaration order, so the list follows the numeric order of the enum.
            var sourceChallenges = System.Enum.GetValues(typeof(LevelChallenge.Type));
            foreach (LevelChallenge.Type item in sourceChallenges)
            {
                // The enum name goes into both type and name, the description is a fixed text, and
                // the progress format {0}/{1} turns 3 and 10 into 3/10.
                TextDatabase.ChallengeTextData element = new TextDatabase.ChallengeTextData(item.ToString(), item.ToString(), "challenge description.", "{0}/{1}");
                // Each challenge is added once, in the order given by GetValues.
                challenges.Add(element);
            }
        }
    }
}
