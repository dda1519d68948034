/*
 * Fills a hero management screen with three button panels: the battle deck (up to three slots),
 * the recruited heroes not in the deck, and a hidden panel that holds a skill book and one fixed
 * hero button. The loaders run as coroutines and yield a frame per button. loadRecruited waits on
 * battledeckLoaded, so it compares against the freshly rebuilt player.heroSequence. Deck edits go
 * through addToBattleDeck and updatePlayerSave, which write hero IDs and powerup indexes back into
 * the player's save. A replace mode, entered when the deck is full, shakes the deck buttons and
 * hides the other panels until endReplacingBattleDeck restores them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System;

public class UI_HeroPanelContentFiller : MonoBehaviour
{
    #region Public Variables

    //The three lists that each panel will handle
    public enum listName
    {
        BattleDeck,
        Recruited,
        Hidden
    }

    #region Inspector Stuff

    //The objects that will contain the buttons
    [Header("Panels")]
    public GameObject BattleDeckPanel;
    public GameObject RecruitedPanel;
    public GameObject ToFindPanel;
    public UI_Ark_SkillBookButton skillBookButton;

    //The dividers, there for keeping a good UI flow
    [Header("Dividers")]
    public GameObject BattleDeckDivider;
    public GameObject RecruitedDivider;
    public GameObject ToFindDivider;

    //The prefabs so I can instantiate onto the panels
    [Header("Prefabs")]
    public GameObject BattleDeckPrefab;
    public GameObject HeroButtonPrefab;
    public GameObject SkillBookPrefab;

    //Other random stuff

    [Header("Other")]
    public Text heroPowerText;
    public GameObject replacementBackground;
    #endregion

    //Editor Settings
    [HideInInspector]
    public bool isReplacingBattleDeck = false;
    [HideInInspector]
    public bool isLoaded = false;
    [HideInInspector]
    public int replacementID;
    [HideInInspector]
    public PowerUp.Genre replacementGenre;

    /// <summary>
    /// updateCoroutine reads these flags to decide which panels to rebuild; loadBattleDeck and
    /// loadRecruited reset their own flag when they finish.
    /// </summary>
    public bool battledeckWasChanged = false;
    public bool heroInventoryWasChanged = false;
    public bool heroHiddenWasChanged = false;
    #endregion

    #region Private Variables
    //The lists.
    private List<GameObject> battleDeckList = new List<GameObject>();
    private List<GameObject> recruitedList = new List<GameObject>();
    private List<GameObject> toFindList = new List<GameObject>();
    //The player
    private Player player;
    #endregion

    public void loadAll()
    {
        StartCoroutine(loadAllCoroutine());
    }
    /// <summary>
    /// Each loader finishes before the next starts, so the deck is built before the recruited
    /// heroes are filtered against it.
    /// </summary>
    public IEnumerator loadAllCoroutine()
    {
        yield return StartCoroutine(loadBattleDeck());
        yield return StartCoroutine(loadRecruited());
        yield return StartCoroutine(loadHidden());

        isLoaded = true;
    }

    public void loadInventory()
    {
        StartCoroutine(updateCoroutine());

    }
    /// <summary>
    /// Rebuilds only the panels whose change flag is set, in deck, recruited, hidden order.
    /// </summary>
    public IEnumerator updateCoroutine()
    {
        if (battledeckWasChanged)
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.LOW))
            {
                Debug.Log("<color=red>[Hero Panel]</color> Hero Panel detected a change in battledeck");
            }
            yield return StartCoroutine(loadBattleDeck());
        }

        if (heroInventoryWasChanged)
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.LOW))
            {
                Debug.Log("<color=red>[Hero Panel]</color> Hero Panel detected a change in recruited, update recruited");
            }
            yield return StartCoroutine(loadRecruited());
        }
        if (heroHiddenWasChanged)
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.LOW))
            {
                Debug.Log("<color=red>[Hero Panel]</color> Hero Panel detected a change in hidden, update hidden");
            }
            yield return StartCoroutine(loadHidden());
        }

    }


    #region Loaders
    //Load the list into the correct panels.
    public IEnumerator loadBattleDeck()
    {
        // Cleared first so that a loadRecruited started during this rebuild waits instead of
        // filtering against a half-built sequence.
        battledeckLoaded = false;
        // With no saved sequence, the deck falls back to the first heroes in the save's hero list,
        // at most three. It passes save false, so nothing is written back.
        if (player.currentSave.heroData.heroSequenceIDs == null || player.currentSave.heroData.heroSequenceIDs.Length == 0)
        {
            destroyAndClearList(battleDeckList, BattleDeckPanel);
            player.heroSequence.heros.Clear();
            for (int i = 0; i < player.currentSave.heroData.heros.Count && i < 3; i++)
            {
                HeroMetaData heroMeta = player.currentSave.heroData.heros[i];
                addToBattleDeck(heroMeta.id, i, false);
                Hero deckHero = player.heroInventory.GetHero(heroMeta.id);
                if (deckHero != null)
                {
                    player.heroSequence.heros.Add(deckHero);
                }
                // Drops any recruited button for the same hero so that it doesn't show in both
                // panels.
                removeFromList(heroMeta.id, recruitedList);
                yield return null;
            }
        }
        else
        {
            destroyAndClearList(battleDeckList, BattleDeckPanel);
            player.heroSequence.heros.Clear();
            if (player.heroSequence != null)
            {
                for (int i = 0; i < player.currentSave.heroData.heroSequenceIDs.Length; i++)
                {
                    int id = player.currentSave.heroData.heroSequenceIDs[i];
                    Hero hero = player.heroInventory.GetHero(id);
                    if (hero != null)
                    {
                        player.heroSequence.heros.Add(hero);
                    }
                    yield return null;
                }
            }
            // index is the slot position, which addToBattleDeck uses to pick the matching entry of
            // the saved powerup sequence; it advances even past a null entry so slots stay
            // aligned.
            int index = 0;
            foreach (Hero hero in player.heroSequence.heros)
            {
                if (hero != null)
                {
                    addToBattleDeck(hero.ID, index, false);
                }
                index++;
                yield return null;
            }
        }
        setHeroRating();
        battledeckWasChanged = false;
        battledeckLoaded = true;
    }

    public IEnumerator loadRecruited()
    {
        destroyAndClearList(recruitedList, RecruitedPanel);
        // Polls once per frame until loadBattleDeck sets battledeckLoaded, so the deck is always
        // rebuilt before recruited is filtered.
        while (!battledeckLoaded)
        {
            yield return null;
        }
        // Each saved hero gets a recruited button unless its ID is in the current deck; for
        // example, saved heroes 3, 5 and 8 with 5 in the deck give buttons for 3 and 8.
        foreach (HeroMetaData hero in player.currentSave.heroData.heros)
        {
            bool exists = false;
            // loadBattleDeck rebuilds heroSequence in both branches, so this compares against the
            // current deck.
            foreach (Hero h in player.heroSequence.heros)
            {
                if (hero.id == h.ID)
                {
                    exists = true;
                }
            }

            if (!exists)
            {
                addToRecruited(hero.id);
            }

            yield return null;
        }

        heroInventoryWasChanged = false;
    }

    public IEnumerator loadHidden()
    {
        // The panel sweep also removes the skill book and the fixed hero button from a previous
        // load, so both are added again each time.
        destroyAndClearList(toFindList, ToFindPanel);

        addSkillBook(ToFindPanel.transform);

        // Loads a fixed hero ID as a recruited-style button that is not added to toFindList.
        addPrincess(ToFindPanel.transform);

        yield return null;
    }
    #endregion

    #region Remove and Destroy
    public void removeFromList(Hero h, List<GameObject> theList)
    {
        removeFromList(h.ID, theList);
    }

    /// <summary>
    /// Collects matches first and removes them in a second pass, because removing from theList
    /// while enumerating it would throw. Every button with the ID goes, not just the first.
    /// </summary>
    public void removeFromList(int id, List<GameObject> theList)
    {
        List<GameObject> removeObjects = new List<GameObject>();
        foreach (GameObject g in theList)
        {
            if (g.GetComponent<UI_Ark_HeroButton>().myID == id)
            {
                removeObjects.Add(g);
            }
        }

        foreach (GameObject g in removeObjects)
        {
            theList.Remove(g);
            Destroy(g);
        }
    }


    /// <summary>
    /// When the player is replacing someone in the battledeck, we want to darken and shake the panels that can be replaced.
    /// </summary>
    public void beginReplacingBattleDeck(int id, PowerUp.Genre genre)
    {
        // With a free slot, the hero goes straight into the next slot with save true, which writes
        // the save, and loadRecruited then rebuilds the recruited panel without it.
        if (battleDeckList.Count < 3)
        {
            AnalyticsManager.addToDeckTutorial(id);
            addToBattleDeck(id, battleDeckList.Count, true).loadHeroReplacer(id, UI_HeroInformationPanel.infoType.battleDeck);
            StartCoroutine(loadRecruited());
        }
        else
        {
            // Deck full: remembers which hero is waiting to come in and its powerup genre while
            // the player picks a slot.
            isReplacingBattleDeck = true;
            replacementID = id;
            replacementGenre = genre;
            RecruitedPanel.GetComponent<GridLayoutGroup>().childAlignment = TextAnchor.UpperCenter;
            foreach (GameObject g in battleDeckList)
            {
                g.GetComponent<UI_Ark_HeroButton>().beginQuiver();
            }

            // Only the incoming hero's recruited button stays, shaking along with the deck
            // buttons; every other recruited button is destroyed.
            for (int i = 0; i < recruitedList.Count; i++)
            {
                if (recruitedList[i].GetComponent<UI_Ark_HeroButton>().myHero.ID != replacementID)
                {
                    Destroy(recruitedList[i].gameObject);
                }
                else
                {
                    recruitedList[i].GetComponent<UI_Ark_HeroButton>().beginQuiver();
                }
            }

            // Hides the other panels and shows the replacement background; endReplacingBattleDeck
            // reverses each of these steps.
            RecruitedDivider.SetActive(false);
            ToFindDivider.SetActive(false);
            ToFindPanel.SetActive(false);
            replacementBackground.GetComponent<UI_ToggleGameObject>().Activate();
        }
    }

    /// <summary>
    /// When we are done replacing, return the panels back to normal.
    /// </summary>
    public void endReplacingBattleDeck()
    {
        isReplacingBattleDeck = false;
        RecruitedPanel.GetComponent<GridLayoutGroup>().childAlignment = TextAnchor.UpperLeft;
        foreach (GameObject g in battleDeckList)
        {
            g.GetComponent<UI_Ark_HeroButton>().endQuiver();
        }

        // Rebuilds the recruited buttons that were destroyed when replacement began.
        StartCoroutine(loadRecruited());

        RecruitedDivider.SetActive(true);
        ToFindDivider.SetActive(true);
        ToFindPanel.SetActive(true);
        replacementBackground.GetComponent<UI_ToggleGameObject>().Deactivate();
        setHeroRating();
    }

    /// <summary>
    /// Function for destroying the panel's children and clearing a list.
    /// </summary>
    public void destroyAndClearList(List<GameObject> theList, GameObject thePanel)
    {
		// Destroys every child of the panel, including buttons that theList does not hold.
		foreach (Transform button in thePanel.transform) {
			Destroy (button.gameObject);
		}

        if (theList != null)
        {
            foreach (GameObject g in theList)
            {

                if (g != null)
                    Destroy(g);
            }
            theList.Clear();
        }
        else
        {
            theList = new List<GameObject>();
        }
    }
    #endregion

    #region Add To Lists
    public void addToRecruited(int id)
    {
        GameObject h = Instantiate(HeroButtonPrefab, transform.position, transform.rotation);
        h.transform.SetParent(RecruitedPanel.transform);
        recruitedList.Add(h);
        h.transform.localScale = Vector3.one;
        h.GetComponent<UI_Ark_HeroButton>().loadHero(id, UI_HeroInformationPanel.infoType.recruited);
    }

    /// <summary>
    /// Creates a deck button and gives its hero the powerup stored for slot index. The save's
    /// powerupSequence holds indexes into powerupsSaveData, with -1 meaning none. Example: with the
    /// sequence {2, -1}, index 0 takes powerupsSaveData[2], while index 1 and any index of 2 or
    /// more get a none-genre powerup.
    /// </summary>
    public UI_Ark_HeroButton addToBattleDeck(int id, int index, bool save)
    {
        GameObject h = Instantiate(BattleDeckPrefab, transform.position, transform.rotation);
        h.transform.SetParent(BattleDeckPanel.transform);
        battleDeckList.Add(h);
        h.transform.localScale = Vector3.one;
        h.GetComponent<UI_Ark_HeroButton>().loadHero(id, UI_HeroInformationPanel.infoType.battleDeck);
        if (player.currentSave.upData.powerupSequence == null)
        {
            player.currentSave.upData.powerupSequence = new int[0];
        }

        if (index < player.currentSave.upData.powerupSequence.Length
            && player.currentSave.upData.powerupSequence[index] >= 0)
        {
            int powerUpID = player.currentSave.upData.powerupSequence[index];
            // A stored index that is non-negative but past the end of powerupsSaveData leaves the
            // powerup that loadHero set unchanged.
            if (powerUpID >= 0 && powerUpID < player.currentSave.upData.powerupsSaveData.Count)
            {

                h.GetComponent<UI_Ark_HeroButton>().myHero.powerupData = player.currentSave.upData.powerupsSaveData[powerUpID];
            }
        }
        else
        {
            h.GetComponent<UI_Ark_HeroButton>().myHero.powerupData = new PowerupMetaData(PowerUp.Genre.none);
        }
        h.GetComponent<UI_Ark_HeroButton>().setPowerup();
        // The loaders pass false because they rebuild from the save itself.
        if (save)
        {
            updatePlayerSave();
        }
        return h.GetComponent<UI_Ark_HeroButton>();
    }

    /// <summary>
    /// Writes the deck back into the save as three slots. Empty slots keep hero ID 0 and powerup
    /// -1, and a powerup missing from powerupsSaveData also gives -1 through IndexOf. Example:
    /// heroes 5 and 7, where 7 holds powerupsSaveData[1] and 5 holds an unsaved powerup, give IDs
    /// {5, 7, 0} and powerups {-1, 1, -1}.
    /// </summary>
    public void updatePlayerSave()
    {
        Hero[] heroes = createHeroArray();
        player.currentSave.heroData.heroSequenceIDs = new int[heroes.Length];

        player.currentSave.upData.powerupSequence = new int[heroes.Length];

        for (int i = 0; i < player.currentSave.upData.powerupSequence.Length; i++)
        {
            player.currentSave.heroData.heroSequenceIDs[i] = 0;
            player.currentSave.upData.powerupSequence[i] = -1;
        }

        for (int i = 0; i < heroes.Length; i++)
        {
            if (heroes[i] != null)
            {
                player.currentSave.heroData.heroSequenceIDs[i] = heroes[i].ID;
                player.currentSave.upData.powerupSequence[i] = player.currentSave.upData.powerupsSaveData.IndexOf(heroes[i].powerupData);
            }
        }

        // Called only after both arrays are fully written.
        player.InitHeroSequence();

    }

    public void addPrincess(Transform parentPanel)
    {
        GameObject h = Instantiate(HeroButtonPrefab, transform.position, transform.rotation);
        h.transform.SetParent(parentPanel);
        h.transform.localScale = Vector3.one;
        h.GetComponent<UI_Ark_HeroButton>().loadHero(10000, UI_HeroInformationPanel.infoType.recruited);
    }

    /// <summary>
    /// The skill book is not added to any list; skillBookButton keeps the newest one.
    /// </summary>
    public void addSkillBook(Transform parentPanel)
    {
        GameObject h = Instantiate(SkillBookPrefab, transform.position, transform.rotation);
        h.transform.SetParent(parentPanel);
        h.transform.localScale = Vector3.one;
        
        skillBookButton = h.GetComponent<UI_Ark_SkillBookButton>();
    }
    /// <summary>
    /// Builds a greyed, not-yet-found hero button: the level and friend shields and the level text
    /// are hidden, but the button stays clickable.
    /// </summary>
    public void addToHidden(int id)
    {
        GameObject h = Instantiate(HeroButtonPrefab, transform.position, transform.rotation);
        h.transform.SetParent(ToFindPanel.transform);
        toFindList.Add(h);
        h.transform.localScale = Vector3.one;
        UI_Ark_HeroButton heroButton = h.GetComponent<UI_Ark_HeroButton>();
        heroButton.displayStars = true;
        heroButton.loadHero(id, UI_HeroInformationPanel.infoType.hidden);
        //removes the shield due to not leveling
        heroButton.levelShieldObject.SetActive(false);
        heroButton.HeroLevelTMP.gameObject.SetActive(false);
        heroButton.friendShieldObject.SetActive(false);
        heroButton.setHiddenHero(true);
        h.GetComponent<Button>().interactable = true;
		// If UIToggleImageGreyScale is missing on the root, this throws; the catch logs it when UI
		// logging allows and leaves the button in colour.
		try {
			//This sets the sprite on the button to greyscale
			h.GetComponent<UIToggleImageGreyScale>().SetGreyScale (1f);
			//this makes the main anchor of all images grey, which is getting all the children
			foreach (var image in heroButton.GetComponentsInChildren<UIToggleImageGreyScale>()) {
				image.SetGreyScale (1f);
			}
		} catch (System.NullReferenceException) {
			if(DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI,DebugLogUtility.Degree.MEDIUM))
			{
				Debug.LogErrorFormat ("Failed to find UIToggleImageGreyScale on hero icon {0}", id);
			}
		}
    }

    #endregion

    #region Public Functions

    /// <summary>
    /// Collects the heroes of the battle deck into an array of three slots; empty slots stay null.
    /// </summary>
    /// <returns>The heroes in the battle deck.</returns>
    public Hero[] createHeroArray()
    {
        // Fixed at three slots, so battleDeckList is expected to hold at most three buttons; slots
        // past its count stay null.
        Hero[] result = new Hero[3];
        for (int i = 0; i < battleDeckList.Count; i++)
        {
            result[i] = battleDeckList[i].GetComponent<UI_Ark_HeroButton>().myHero;
        }
        return result;
    }

    /// <summary>
    /// Set the hero rating in the lower corner.
    /// </summary>
    public void setHeroRating()
    {
        // Shows the localized label and the sequence rating as "label:rating".
        heroPowerText.text = string.Format("{0}:{1}", Singleton<TextDatabase>.Instance.uielementData.yourbattlelevel, player.heroSequence.Rating);
    }

    private bool battledeckLoaded = false;
    #endregion
    #region Unity Events
    void Awake()
    {
        player = Singleton<GlobalGameController>.Instance.CurrentPlayer;
    }

    //Enables
    void OnEnable()
    {
        // Subscribes to the static events only while the panel is enabled; OnDisable removes the
        // same handlers, so re-enabling doesn't add a second subscription.
        UI_PowerupSelectionPanel.OnPowerupReplaced += UI_PowerupSelectionPanel_OnPowerupReplaced;
        Player.OnPlayerAddHero += playerGetsNewHero;
    }
    //disabes
    void OnDisable()
    {
        UI_PowerupSelectionPanel.OnPowerupReplaced -= UI_PowerupSelectionPanel_OnPowerupReplaced;
        Player.OnPlayerAddHero -= playerGetsNewHero;
    }
    #endregion

    #region Event Handlers

    /// <summary>
    /// When a player replaces one powerup with another.
    /// </summary>
    /// <param name="heroButton">Hero button.</param>
    /// <param name="pmd">Pmd.</param>
    private void UI_PowerupSelectionPanel_OnPowerupReplaced(UI_Ark_HeroButton heroButton, PowerupMetaData pmd)
    {
        // Keeps a powerup on at most one deck hero. Any other deck button holding the same powerup
        // gets a none-genre one, and the save is rewritten only if something changed.
        if (!isLoaded) return;
        bool needsUpdate = false;
        foreach (Transform c in BattleDeckPanel.transform)
        {
            UI_Ark_HeroButton battlebutton = c.GetComponent<UI_Ark_HeroButton>();
            if (battlebutton == heroButton)
                continue;

            if (battlebutton.myHero.powerupData == pmd)
            {
                needsUpdate = true;
                battlebutton.setPowerup(new PowerupMetaData(PowerUp.Genre.none));
            }
        }
        if (needsUpdate)
            updatePlayerSave();
        setHeroRating();
    }
    /// <summary>
    /// A newly gained hero leaves the hidden list and gets a recruited button.
    /// </summary>
    public void playerGetsNewHero(Player p,Hero h)
    {
        removeFromList(h, toFindList);
        addToRecruited(h.ID);
    }

    #endregion

}
