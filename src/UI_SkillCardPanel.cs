/*
 * Shows one skill as a card: its frame, rarity, genre, element, level, coloured description, and
 * the heroes that can equip it, plus the equip buttons that fit the current context. loadSkill is
 * the entry point: it picks the overlay's CurrentHero when the card is a gacha reward, then fills
 * every visual part and rebuilds the equippable hero icons. The mySkillMetaData and
 * currentSkillLevel fields carry state from loadSkill to the button handlers and to the upgrade
 * animation. Equipping uses battleHero while a BattleController exists and the overlay's
 * CurrentHero otherwise. A successful equip fires the two static events and hides the panel.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Text.RegularExpressions;
using TMPro;
using System.Globalization;

public class UI_SkillCardPanel : SingleInstance<UI_SkillCardPanel>
{
    public delegate void UI_SkillChanged ();
    /// <summary>
    /// Raised by skillChange, with no arguments, after an equip or UnequipAll and just before the
    /// panel hides.
    /// </summary>
    public static event UI_SkillChanged OnSkillChanged;

    public delegate void UI_SkillCardClosed (string ID);
    /// <summary>
    /// Raised by skillChange with the ID of the loaded skill, and only when a skill has been
    /// loaded.
    /// </summary>
    public static event UI_SkillCardClosed OnSkillCardClosed;

    public Image skillIcon;
    public Image skillGenre;
    public TextMeshProUGUI titleText;
    public TextMeshProUGUI rarityText;
    public Text skillDescription;
    public Transform levelDiamondGroup;

    [Header("Background")]
    public Image cardFrame;
    public Image bgUpper;
    public Image bgLower;
    public GameObject godBackground;
    public GameObject godForeground;

    public Sprite frame_common;
    public Sprite frame_rare;
    public Sprite frame_legendary;

    [Header("Buttons")]
    public GameObject equipButton;
    public GameObject passiveIButton;
    public GameObject passiveIIButton;
    public GameObject infoButton;
    public GameObject skilldustButton;
    public Image skillDustButtonImage;
    public Sprite sprite_nonMaxedSkill;
    public Sprite sprite_maxedSkill;

    [Header("Equippable")]
    public Transform equippableGroup;
    public GameObject equippablePrefab;

    [Header("ElementObjects")]
    public Transform elementGroup;
    public GameObject fireElement;
    /// <summary>
    /// Rarity colours are applied by setElement after the element colours, so for normal, epic and
    /// legendary skills they replace the element background.
    /// </summary>
    public Color rarity_common_top;
    public Color rarity_common_bot;
    public Color rarity_epic_top;
    public Color rarity_epic_bot;
    public Color rarity_legendary_top;
    public Color rarity_legendary_bot;
    public Color grey_bgTop;
    public Color grey_bgBot;
    public Color fire_bgTop;
    public Color fire_bgBot;
    public GameObject waterElement;
    public Color water_bgTop;
    public Color water_bgBot;
    public GameObject electricElement;
    public Color electric_bgTop;
    public Color electric_bgBot;
    public GameObject natureElement;
    public Color nature_bgTop;
    public Color nature_bgBot;
    public Sprite passiveG;
    public Sprite ultimateG;
    public Sprite ballModG;
    public UISkillGodLevelIcon godLevelIcon;

    [Header("Shine Animation")]
    public GameObject shineGroup;
    public Image shine_SkillIcon;
    public Image shine_SkillGenre;
    public GameObject shine_Fire;
    public GameObject shine_Water;
    public GameObject shine_Electric;
    public GameObject shine_Nature;
    public GameObject shine_LevelDiamonds;
    public GameObject shine_godbackground;
    public AudioClip audio_diamondSpin;
    public AudioClip audio_shine;

    [Header("Other")]
    public GameObject background;
    public GameObject foreground;
    public Animator myAnimator;

    /// <summary>
    /// Skill on the card, assigned by loadSkill; its Level field is overwritten there and by
    /// updateLevel. Most handlers dereference it, so loadSkill must run before any of them.
    /// </summary>
    SkillMetaData mySkillMetaData;
    /// <summary>
    /// Level handed to EquipSkill by the equip handlers; loadSkill and updateLevel keep it equal to
    /// the level shown by the diamonds.
    /// </summary>
    int currentSkillLevel;
    /// <summary>
    /// Hero that receives equips while a BattleController exists; only SetHero assigns it, so it
    /// must be called before an equip press in battle.
    /// </summary>
    Hero battleHero;
    /// <summary>
    /// Set by loadSkill for each load; when true, setButtons hides every equip button and the dust
    /// button and shows only the info button.
    /// </summary>
    bool isBorrowed;

    /// <summary>
    /// Looks the skill up by ID in the pool and loads it as borrowed and not from a gacha, so the
    /// card is view-only.
    /// </summary>
    public void loadBorrowedSkill (string id, int level) {
        SkillMetaData _skill = Singleton<SkillPool>.Instance.GetSkill(id);
        loadSkill(_skill, level, false, true);
    }

    /// <summary>
    /// Fills the whole card for smd at the given level; CurrentHero is settled first because the
    /// description and setButtons both read it.
    /// </summary>
    public void loadSkill (SkillMetaData smd, int level, bool isFromGachaReward, bool _isBorrowed = false) {
        mySkillMetaData = smd;
        // The level is written onto the passed metadata object itself, so later reads of smd.Level
        // and mySkillMetaData.Level return this value.
        mySkillMetaData.Level = level;
        isBorrowed = _isBorrowed;
        // For a gacha reward the overlay hero is chosen here; a null hero later hides the equip
        // buttons and makes passive descriptions show percentages only.
        if (isFromGachaReward) {
            SingleInstance<UI_CanvasOverlay>.Instance.SkillPanel.CurrentHero = null;
            // The loop keeps overwriting, so the last owned hero that the skill is valid for wins;
            // with none, CurrentHero stays null.
            foreach (Hero h in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.Heros) {
                if (smd.IsValidForHero(h))
                    SingleInstance<UI_CanvasOverlay>.Instance.SkillPanel.CurrentHero = h;
            }

            // With a gacha shop open, a reward whose previous level was known and not lower than
            // the new one clears the hero, except after a fake gacha. For example, oldSkillLevel 3
            // and a reward at level 2 clears it.
            if (SingleInstance<MapCanvas>.Instance.GatchaShop != null) {
                if (SingleInstance<MapCanvas>.Instance.GatchaShop.oldSkillLevel > 0) {
                    if (SingleInstance<MapCanvas>.Instance.GatchaShop.oldSkillLevel >= smd.Level) {
                        if (SingleInstance<MapCanvas>.Instance.GatchaShop.openedFakeGacha) {
                        } else {
                            SingleInstance<UI_CanvasOverlay>.Instance.SkillPanel.CurrentHero = null;
                        }
                    }
                }
            } else {
                // Without a gacha shop the saved progress decides: if the player already owns this
                // skill at this level or higher, the hero is cleared.
                SkillMetaData.ProgressData pd = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.skillData.ownedSkills.Find((SkillMetaData.ProgressData data) => {
                    return data.id == smd.ID;
                });
                if (pd != null)
                    if (pd.level >= level && (SingleInstance<MapCanvas>.Instance.GatchaShop == null || !SingleInstance<MapCanvas>.Instance.GatchaShop.openedFakeGacha))
                        SingleInstance<UI_CanvasOverlay>.Instance.SkillPanel.CurrentHero = null;
            }
        }
        // Rendering steps; setElement and setLevel read mySkillMetaData, so the assignment at the
        // top must come before them.
        titleText.text = smd.DisplayName;
        setRarity(smd.SkillRarity);
        setGenre(smd.SkillGenre);
        setLevel(level);
        currentSkillLevel = level;

        // The attribute markers are expanded first, and the bracket colouring runs on that result.
        skillDescription.text = skillDescriptionAttributeReplacer(smd.Description(level));
        skillDescription.text = skillDescriptionColorReplacer(skillDescription.text);
        skillIcon.sprite = smd.Icon;
        setElement(smd.Element);
        setButtons(smd, isFromGachaReward);

        // The old icons are removed before the loop adds one icon per eligible hero.
        clearEquippables();

        Hero testDupes = null;

        // Each available pool hero the skill fits gets one icon. When the pool hero is not
        // borrowed and the inventory holds a hero with the same ID, the inventory copy is shown in
        // colour; otherwise the pool hero is shown greyscale.
        foreach (Hero h in Singleton<HeroPool>.Instance.heros) {
            if (smd.IsValidForHero(h) && h.IsAvailable) {
                testDupes = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.Heros.Find((Hero hero) => {
                    return hero.ID == h.ID && !h.IsBorrowed;
                });

                if (testDupes != null)
                    addEquippable(testDupes, false);
                else
                    addEquippable(h, true);

            }
        }

        // Sent on every load, for borrowed and gacha cards too.
        AnalyticsManager.openSkillCardTutorial(mySkillMetaData);
    }

    /// <summary>
    /// Cards without shine objects skip the animation and leave the level display unchanged.
    /// </summary>
    public void animateUpgrade(int level) {
        if (shineGroup == null)
            return;
        StartCoroutine(animateShine(level));
    }

    /// <summary>
    /// Plays the upgrade sequence: optional diamond spin (0.4 s), a sound and a 0.6 s wait, the
    /// shine, a 0.25 s wait, the level update, then a 0.25 s fade. Waits use WaitForSeconds, while
    /// the fade runs on unscaled time.
    /// </summary>
    public IEnumerator animateShine(int level) {
        if (level <= 5) {
            shine_godbackground.SetActive(false);
            yield return new WaitForSeconds(0.4f);
            // Only the diamond for the new level spins; for level 3 the child at sibling index 2
            // is enabled and the others are hidden.
            foreach (Transform t in shine_LevelDiamonds.transform) {
                if (t.GetSiblingIndex() == level - 1) {
                    t.gameObject.SetActive(true);
                    t.GetComponent<Animator>().Play("UI_StarSpin");
                } else {
                    t.gameObject.SetActive(false);
                }
            }
        }

        // play sound
        AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, audio_diamondSpin, false);

        // Wait until the diamond are done spinning, and start the shine effect
        yield return new WaitForSeconds(0.6f);

        // play sound
        AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, audio_shine, false);

        setShineObjects();

        // The group must be active before its UISpriteShine children are gathered and told to
        // shine.
        shineGroup.SetActive(true);
        foreach (UISpriteShine shine in shineGroup.GetComponentsInChildren<UISpriteShine>()) {
            shine.Shine(new UISpriteShine.Param(false, true));
        }

        yield return new WaitForSeconds(0.25f);
        // The level is applied under the shine so the new diamonds or god icon appear while the
        // overlay still covers them.
        updateLevel(level);

        // Above level 5 the diamonds are replaced by the god background and the god icon's own
        // upgrade animation.
        if (level > 5) {
            shine_godbackground.SetActive(true);
            godLevelIcon.StartCoroutine(godLevelIcon.PlayUpgradeAnim(level));
        }
        // Alpha is first reset to 1, because a previous run may have left these images faded out.
        Image[] imageGroup = shineGroup.GetComponentsInChildren<Image>();
        foreach (Image im in imageGroup) {
            im.color = new Color(im.color.r, im.color.g, im.color.b, 1);
        }

        // Linear fade over 0.25 s of unscaled time, so it ignores Time.timeScale; after a 0.1 s
        // frame the timer is 0.15 and alpha is 0.6.
        float timer = 0.25f;
        while (timer > 0) {
            timer -= Time.unscaledDeltaTime;
            foreach (Image im in imageGroup) {
                im.color = new Color(im.color.r, im.color.g, im.color.b, timer / 0.25f);
            }
            yield return null;
        }
        // The second updateLevel runs after the group is hidden; for levels up to 5, setLevel
        // hides the shine diamonds again.
        shineGroup.SetActive(false);
        updateLevel(level);
    }

    /// <summary>
    /// Sets a new level on the loaded skill and refreshes the diamonds or god icon, the description
    /// text and the dust button sprite, without rebuilding the rest of the card.
    /// </summary>
    public void updateLevel(int level) {
        mySkillMetaData.Level = level;
        setLevel(mySkillMetaData.Level);
        currentSkillLevel = mySkillMetaData.Level;
        skillDescription.text = skillDescriptionAttributeReplacer(mySkillMetaData.Description(mySkillMetaData.Level));
        skillDescription.text = skillDescriptionColorReplacer(skillDescription.text);
        if (mySkillMetaData.Level >= mySkillMetaData.MaxLevel) {
            skillDustButtonImage.sprite = sprite_maxedSkill;
        } else {
            skillDustButtonImage.sprite = sprite_nonMaxedSkill;
        }
    }

    /// <summary>
    /// Mirrors the live card into the shine overlay, so the shine matches the current icon, genre
    /// and single active element.
    /// </summary>
    public void setShineObjects () {
        shine_SkillIcon.sprite = skillIcon.sprite;
        shine_SkillGenre.sprite = skillGenre.sprite;
        shine_Electric.SetActive(electricElement.activeSelf);
        shine_Fire.SetActive(fireElement.activeSelf);
        shine_Nature.SetActive(natureElement.activeSelf);
        shine_Water.SetActive(waterElement.activeSelf);
    }

    /// <summary>
    /// Colours each bracketed section on its own new line; the brackets stay in the text. "Hit [10]
    /// once" becomes "Hit \r\n&lt;color=green&gt;[10]&lt;/color&gt; once".
    /// </summary>
    public string skillDescriptionColorReplacer (string theText) {
        if (string.IsNullOrEmpty(theText))
            return string.Empty;

        int count = 0;
        // The loop condition re-reads theText.Length, so characters added by the inserts are still
        // covered by the scan.
        for (int i = 0; i < theText.Length; i++) {
            if (theText [i] == '[') {
                string insert = "\r\n<color=green>";
                // Colour by order of the '[': green, purple, red, brown, navy, black; the seventh
                // and later fall back to the green default.
                if (count == 0) {
                    insert = "\r\n<color=green>";
                }
                if (count == 1) {
                    insert = "\r\n<color=purple>";
                }
                if (count == 2) {
                    insert = "\r\n<color=red>";
                }
                if (count == 3) {
                    insert = "\r\n<color=brown>";
                }
                if (count == 4) {
                    insert = "\r\n<color=navy>";
                }
                if (count == 5) {
                    insert = "\r\n<color=black>";
                }
                theText = theText.Insert(i, insert);
                // Moves i back onto the '[' that was shifted right, so the inserted tag is not
                // scanned; the loop's i++ then continues inside the brackets.
                i += insert.Length;
                count++;
            }
            // The closing tag goes right after ']', and the scan then passes over it, as it
            // contains no brackets.
            if (theText [i] == ']')
                theText = theText.Insert(i + 1, "</color>");
        }
        return theText;
    }

    /// <summary>
    /// Replaces numeric markers with percentages of a hero stat. "&lt;n&gt;" uses element damage,
    /// "&gt;n&lt;" uses damage, and "~n~" uses the health attribute. With a hero,
    /// "&lt;50&gt;" and element damage 200 show 100 alongside the 50%. With no hero, only the
    /// percentage is shown.
    /// </summary>
    public string skillDescriptionAttributeReplacer (string theText){
        // Null or empty input returns an empty string, so the card never shows a null description.
        if (string.IsNullOrEmpty (theText))
            return string.Empty;

        // Each pattern captures a whole or decimal number between its delimiters, such as
        // "<12.5>", ">40<" or "~30~". All three match lists are built from the unchanged input
        // text.
        MatchCollection m1 = Regex.Matches(theText, "<([0-9]\\d*(\\.\\d+)?)>");
        MatchCollection m2 = Regex.Matches(theText, ">([0-9]\\d*(\\.\\d+)?)<");
        MatchCollection m3 = Regex.Matches(theText, "~([0-9]\\d*(\\.\\d+)?)~");

        float ttvMod = 0;
        string txtvalue;
        RegexOptions opt = new RegexOptions ();

        // Ball modifiers and ultimates scale from their associated hero. Other genres use the
        // overlay's CurrentHero, which loadSkill may have set or cleared just before.
        Hero h = null;
        if (mySkillMetaData.SkillGenre == SkillMetaData.Genre.ballModifier ||
            mySkillMetaData.SkillGenre == SkillMetaData.Genre.ultimate) {
            h = mySkillMetaData.getAssociatedHero();
        } else {
            if (SingleInstance<UI_CanvasOverlay>.Instance.SkillPanel != null) {
                h = SingleInstance<UI_CanvasOverlay>.Instance.SkillPanel.CurrentHero;
            }
        }

        // Scaling Text (For percentage)
        foreach (Match m in m1) {
            // Strips the delimiters and parses with the invariant culture, so "12.5" reads the
            // same on any device locale.
            ttvMod = float.Parse(m.Value.Replace("<", string.Empty).Replace(">", string.Empty), NumberStyles.Any, CultureInfo.InvariantCulture);
            // "##.##" drops leading and trailing zeros: 50% of 200 gives "100", 10% of 123.45
            // gives "12.35", and a result of 0 prints nothing.
            if (h != null)
                txtvalue = string.Format(Singleton<TextDatabase>.Instance.uielementData.skillcardactualvalue, string.Format("<color=blue>{0:##.##}</color>", ttvMod / 100f * h.Attribute_ElementDamage.CurrentValue), ttvMod, Singleton<TextDatabase>.Instance.uielementData.elementattack);
            else
                txtvalue = string.Format(Singleton<TextDatabase>.Instance.uielementData.skillcardpercent, ttvMod, Singleton<TextDatabase>.Instance.uielementData.elementattack);
            // Regex.Replace swaps every occurrence of this marker, so a repeated marker is handled
            // on its first match and later passes find nothing.
            theText = Regex.Replace(theText, m.Value, txtvalue, opt);
        }

        foreach (Match m in m2) {
            ttvMod = float.Parse(m.Value.Replace("<", string.Empty).Replace(">", string.Empty), NumberStyles.Any, CultureInfo.InvariantCulture);
            if (h != null)
                txtvalue = string.Format(Singleton<TextDatabase>.Instance.uielementData.skillcardactualvalue, string.Format("<color=blue>{0:##.##}</color>", ttvMod / 100f * h.Attribute_Damage.CurrentValue), ttvMod, Singleton<TextDatabase>.Instance.uielementData.attack);
            else
                txtvalue = string.Format (Singleton<TextDatabase>.Instance.uielementData.skillcardpercent, ttvMod, Singleton<TextDatabase>.Instance.uielementData.attack);
            theText = Regex.Replace(theText, m.Value, txtvalue, opt);
        }

        foreach (Match m in m3) {
            ttvMod = float.Parse(m.Value.Replace("~", string.Empty), NumberStyles.Any, CultureInfo.InvariantCulture);
            if (h != null)
                txtvalue = string.Format (Singleton<TextDatabase>.Instance.uielementData.skillcardactualvalue, string.Format("<color=blue>{0:##.##}</color>", ttvMod / 100f * h.GetAttribute((int)CharacterAttributeName.Health).CurrentValue), ttvMod, Singleton<TextDatabase>.Instance.uielementData.health);
            else
                txtvalue = string.Format(Singleton<TextDatabase>.Instance.uielementData.skillcardpercent, ttvMod, Singleton<TextDatabase>.Instance.uielementData.health);
            theText = Regex.Replace(theText, m.Value, txtvalue, opt);
        }
        return theText;
    }
        
    /// <summary>
    /// Called by battle UI before an equip press, because the battle branches of the equip handlers
    /// use this hero.
    /// </summary>
    public void SetHero(Hero h) {
        battleHero = h;
    }

    /// <summary>
    /// Ball modifiers go to slot 0 and ultimates to slot 1; a passive does nothing here and the
    /// panel stays open.
    /// </summary>
    public void OnPressEquip() {
        // In battle the hero from SetHero is used and the method returns before the overlay hero
        // is touched.
        if (SingleInstance<BattleController>.Instance != null){
            if (mySkillMetaData.SkillGenre == SkillMetaData.Genre.ballModifier) {
                battleHero.EquipSkill(mySkillMetaData, 0, currentSkillLevel);
                AnalyticsManager.equipSkillTutorial(mySkillMetaData);
                skillChange();
            }
            if (mySkillMetaData.SkillGenre == SkillMetaData.Genre.ultimate){
                battleHero.EquipSkill(mySkillMetaData, 1, currentSkillLevel);
                AnalyticsManager.equipSkillTutorial(mySkillMetaData);
                skillChange();
            }
            return;
        }
        // Outside battle, CurrentHero must be non-null for a ball modifier or ultimate; setButtons
        // hides this button when it is null.
        if (mySkillMetaData.SkillGenre == SkillMetaData.Genre.ballModifier) {
            SingleInstance<UI_CanvasOverlay>.Instance.SkillPanel.CurrentHero.EquipSkill(mySkillMetaData, 0, currentSkillLevel);
            AnalyticsManager.equipSkillTutorial(mySkillMetaData);
            skillChange();
        }
        if (mySkillMetaData.SkillGenre == SkillMetaData.Genre.ultimate){
            SingleInstance<UI_CanvasOverlay>.Instance.SkillPanel.CurrentHero.EquipSkill(mySkillMetaData, 1, currentSkillLevel);
            AnalyticsManager.equipSkillTutorial(mySkillMetaData);
            skillChange();
        }
    }

    /// <summary>
    /// Equips a passive into slot 2, using the battle hero in battle and the overlay hero
    /// elsewhere.
    /// </summary>
    public void OnPressPassiveI() {
        if (SingleInstance<BattleController>.Instance != null){
            if (mySkillMetaData.SkillGenre == SkillMetaData.Genre.passive) {
                battleHero.EquipSkill(mySkillMetaData, 2, currentSkillLevel);
                AnalyticsManager.equipSkillTutorial(mySkillMetaData);
                skillChange();
            }
            return;
        }
        if (mySkillMetaData.SkillGenre == SkillMetaData.Genre.passive) {
            SingleInstance<UI_CanvasOverlay>.Instance.SkillPanel.CurrentHero.EquipSkill(mySkillMetaData, 2, currentSkillLevel);
            AnalyticsManager.equipSkillTutorial(mySkillMetaData);
            skillChange();
        }
    }

    /// <summary>
    /// Same as OnPressPassiveI, but into slot 3.
    /// </summary>
    public void OnPressPassiveII () {
        if (SingleInstance<BattleController>.Instance != null){
            if (mySkillMetaData.SkillGenre == SkillMetaData.Genre.passive) {
                battleHero.EquipSkill(mySkillMetaData, 3, currentSkillLevel);
                AnalyticsManager.equipSkillTutorial(mySkillMetaData);
                skillChange();
            }
            return;
        }
        if (mySkillMetaData.SkillGenre == SkillMetaData.Genre.passive) {
            SingleInstance<UI_CanvasOverlay>.Instance.SkillPanel.CurrentHero.EquipSkill(mySkillMetaData, 3, currentSkillLevel);
            AnalyticsManager.equipSkillTutorial(mySkillMetaData);
            skillChange();
        }
    }

    /// <summary>
    /// The description panel is shown before it is filled with the loaded skill.
    /// </summary>
    public void OnPressInfoButton () {
        SingleInstance<UI_SkillDescriptionPanel>.Instance.showPanel();
        SingleInstance<UI_SkillDescriptionPanel>.Instance.initPanel(mySkillMetaData);
    }

    /// <summary>
    /// Opens the description panel in its dust mode for the loaded skill.
    /// </summary>
    public void OnPressSkillDustButton () {
        SingleInstance<UI_SkillDescriptionPanel>.Instance.showPanel();
        SingleInstance<UI_SkillDescriptionPanel>.Instance.initDustPanel(mySkillMetaData);
    }

    /// <summary>
    /// Unequips each skill listed on the overlay hero, then fires the change events and closes the
    /// card.
    /// </summary>
    public void UnequipAll () {
        foreach (HeroSkilData skill in SingleInstance<UI_CanvasOverlay>.Instance.SkillPanel.CurrentHero.Skills) {
            SingleInstance<UI_CanvasOverlay>.Instance.SkillPanel.CurrentHero.UnequipSkill(skill);
        }
        skillChange();
    }

    /// <summary>
    /// Notifies listeners and then closes the card; it is reached only after an equip or an
    /// unequip, never from a press that changed nothing.
    /// </summary>
    public void skillChange () {
        if (OnSkillChanged != null) {
            OnSkillChanged();
        }
        if (OnSkillCardClosed != null && mySkillMetaData != null) {
            OnSkillCardClosed(mySkillMetaData.ID);
        }
        hidePanel();
    }

    /// <summary>
    /// Unity's Destroy is deferred to the end of the frame, so the old icons stay children of the
    /// group until then.
    /// </summary>
    public void clearEquippables () {
        foreach (Transform eChild in equippableGroup) Destroy(eChild.gameObject);
    }

    /// <summary>
    /// Adds one hero icon under the equippable group, greyscale when greyscale is true, with an
    /// "equipped" notice when the hero already has this skill.
    /// </summary>
    public void addEquippable (Hero h, bool greyscale) {
        GameObject eqpItem = Instantiate(equippablePrefab) as GameObject;
        // SetParent keeps the world transform, so the scale is reset to keep the prefab's size
        // inside the layout.
        eqpItem.transform.SetParent(equippableGroup);
        eqpItem.transform.localScale = Vector3.one;

        // Child 0 is the notice text, hidden unless the loop below finds this skill on the hero
        // outside battle.
        eqpItem.transform.GetChild(0).gameObject.SetActive(false);

        foreach (HeroSkilData hsd in h.Skills) {
            if (hsd.id == mySkillMetaData.ID) {
                if (SingleInstance<BattleController>.Instance == null) {
                    eqpItem.transform.GetChild(0).gameObject.SetActive(true);
                    eqpItem.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = Singleton<TextDatabase>.Instance.uielementData.equippableNotice;
                }
            }
        }

        // 1 turns the greyscale on and 0 turns it off.
        if (greyscale)
            eqpItem.GetComponent<UIToggleImageGreyScale>().SetGreyScale(1);
        else
            eqpItem.GetComponent<UIToggleImageGreyScale>().SetGreyScale(0);

        eqpItem.GetComponent<Image>().sprite = h.DialogIcon;
    }

    /// <summary>
    /// Any rarity other than normal or epic, legendary included, gets the legendary frame and text;
    /// epic uses the rare frame and the "rare" label.
    /// </summary>
    public void setRarity (SkillMetaData.Rarity rarity) {
        if (rarity == SkillMetaData.Rarity.normal) {
            cardFrame.sprite = frame_common;
            rarityText.text = Singleton<TextDatabase>.Instance.uielementData.normal;
        } else if (rarity == SkillMetaData.Rarity.epic) {
            cardFrame.sprite = frame_rare;
            rarityText.text = Singleton<TextDatabase>.Instance.uielementData.rare;
        } else {
            cardFrame.sprite = frame_legendary;
            rarityText.text = Singleton<TextDatabase>.Instance.uielementData.legendary;
        }
    }


    /// <summary>
    /// loadSkill passes its gacha-reward flag as isFromSkillReplacer. Later steps override earlier
    /// ones, so the order of the blocks decides what is shown.
    /// </summary>
    public void setButtons (SkillMetaData smd, bool isFromSkillReplacer) {

        // Default state: info hidden and dust shown; the borrowed and battle cases change both.
        infoButton.SetActive(false);
        if (skilldustButton != null)
            skilldustButton.SetActive(true);

        // Borrowed cards return here, before the maxed sprite and the equipped check.
        if (isBorrowed) {
            equipButton.SetActive(false);
            passiveIButton.SetActive(false);
            passiveIIButton.SetActive(false);
            infoButton.SetActive(true);
            if (skilldustButton != null)
                skilldustButton.SetActive(false);
            return;
        }
        // Passives use the two slot buttons, hidden for gacha rewards; ball modifiers and
        // ultimates use the single equip button.
        if (smd.SkillGenre == SkillMetaData.Genre.passive) {
            equipButton.SetActive(false);
            if (isFromSkillReplacer) {
                passiveIButton.SetActive(false);
                passiveIIButton.SetActive(false);
            } else {
                passiveIButton.SetActive(true);
                passiveIIButton.SetActive(true);
            }
        } else {
            equipButton.SetActive(true);
            passiveIButton.SetActive(false);
            passiveIIButton.SetActive(false);
        }

        // Picks the maxed or non-maxed dust sprite from the level set on smd by loadSkill.
        if (smd.Level >= smd.MaxLevel) {
            skillDustButtonImage.sprite = sprite_maxedSkill;
        } else {
            skillDustButtonImage.sprite = sprite_nonMaxedSkill;
        }

        // disable button if it's already equippied
        if (SingleInstance<UI_CanvasOverlay>.Instance != null && SingleInstance<UI_CanvasOverlay>.Instance.SkillPanel != null) {
            // A missing hero hides every equip button; otherwise any match with a skill already on
            // the hero hides them, whatever its slot.
            if (SingleInstance<UI_CanvasOverlay>.Instance.SkillPanel.CurrentHero == null) {
                equipButton.SetActive(false);
                passiveIButton.SetActive(false);
                passiveIIButton.SetActive(false);
            } else {
                foreach (HeroSkilData hsd in SingleInstance<UI_CanvasOverlay>.Instance.SkillPanel.CurrentHero.Skills) {
                    if (hsd.id.Equals(mySkillMetaData.ID)) {
                        equipButton.SetActive(false);
                        passiveIButton.SetActive(false);
                        passiveIIButton.SetActive(false);
                    }
                }
            }
        } else {
            // is in battle instance : is in skill replacement interface
            equipButton.SetActive(true);
            // The battle case shows the single equip button for every genre, passives included,
            // and hides the dust button.
            passiveIButton.SetActive(false);
            passiveIIButton.SetActive(false);
            infoButton.SetActive(true);
            if (skilldustButton != null)
                skilldustButton.SetActive(false);
        }
    }

    /// <summary>
    /// Hides every element badge, then shows the one for eType; an unmatched element leaves all
    /// badges hidden and the background colours unchanged.
    /// </summary>
    public void setElement (ElementType eType) {
        foreach (Transform child in elementGroup)
            child.gameObject.SetActive(false);
        if (eType == ElementType.Fire) {
            fireElement.SetActive(true);
            bgUpper.color = fire_bgTop;
            bgLower.color = fire_bgBot;
        }
        if (eType == ElementType.Water) {
            waterElement.SetActive(true);
            bgUpper.color = water_bgTop;
            bgLower.color = water_bgBot;
        }
        if (eType == ElementType.Electricity) {
            electricElement.SetActive(true);
            bgUpper.color = electric_bgTop;
            bgLower.color = electric_bgBot;
        }
        if (eType == ElementType.Nature) {
            natureElement.SetActive(true);
            bgUpper.color = nature_bgTop;
            bgLower.color = nature_bgBot;
        }
        // These rarity checks run after the element checks, so a matching rarity replaces the
        // element colours; both read mySkillMetaData, not the argument.
        if (mySkillMetaData.SkillRarity == SkillMetaData.Rarity.normal) {
            bgUpper.color = rarity_common_top;
            bgLower.color = rarity_common_bot;
        }
        if (mySkillMetaData.SkillRarity == SkillMetaData.Rarity.epic) {
            bgUpper.color = rarity_epic_top;
            bgLower.color = rarity_epic_bot;
        }
        if (mySkillMetaData.SkillRarity == SkillMetaData.Rarity.legendary) {
            bgUpper.color = rarity_legendary_top;
            bgLower.color = rarity_legendary_bot;
        }
    }

    /// <summary>
    /// Levels 1 to 5 are shown as diamonds, and higher levels as the god background with a god
    /// level icon.
    /// </summary>
    public void setLevel (int level) {
        if (level <= 5) {
            levelDiamondGroup.gameObject.SetActive(true);
            godBackground.SetActive(false);
            godForeground.SetActive(false);
            godLevelIcon.gameObject.SetActive(false);
            foreach (Transform t in levelDiamondGroup) {
                // Diamonds below the level are coloured and the rest greyed; level 3 colours
                // indices 0 to 2 and greys 3 and 4, and level 0 greys all of them.
                if (t.GetSiblingIndex() < level) {
                    t.GetComponent<UIToggleImageGreyScale>().SetGreyScale(0);
                } else {
                    t.GetComponent<UIToggleImageGreyScale>().SetGreyScale(1);
                }
            }

            // forcefully deactivating animator
            if (shine_LevelDiamonds != null) {
                foreach (Transform t in shine_LevelDiamonds.transform) {
                    t.gameObject.SetActive(false);
                }
            }
        } else {
            // The god icon is built from the loaded skill's element, so mySkillMetaData must
            // already be set.
            levelDiamondGroup.gameObject.SetActive(false);
            godBackground.SetActive(true);
            godForeground.SetActive(true);
            godLevelIcon.gameObject.SetActive(true);
            godLevelIcon.Init(mySkillMetaData.Element, level, false);
        }
    }

    /// <summary>
    /// An unmatched genre leaves the previous sprite on the card.
    /// </summary>
    public void setGenre (SkillMetaData.Genre genre) {
        if (genre == SkillMetaData.Genre.ballModifier) {
            skillGenre.sprite = ballModG;
        }
        if (genre == SkillMetaData.Genre.ultimate){
            skillGenre.sprite = ultimateG;
        }
        if (genre == SkillMetaData.Genre.passive) {
            skillGenre.sprite = passiveG;
        }
    }

    /// <summary>
    /// Plays the open sound, restarts the focus animation from its start on the default layer, and
    /// pushes the panel onto the panel stack.
    /// </summary>
    public void showPanel () {
        AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, SingleInstance<AudioDictionary>.Instance.getAudioClip(AudioDictionary.audioKey.ui_windowOpen), false);
        myAnimator.Play("Panel_Focus", -1, 0);
        background.SetActive(true);
        foreground.SetActive(true);
        SingleInstance<UI_PanelController>.Instance.addPanelToStack(new UI_Panel(UI_Panel.panelType.skillCardPanel));
    }

    /// <summary>
    /// Hides both layers and pops this panel type from the stack; skillChange calls it after each
    /// equip.
    /// </summary>
    public void hidePanel () {
        background.SetActive(false);
        foreground.SetActive(false);
        SingleInstance<UI_PanelController>.Instance.removePanelFromStack(UI_Panel.panelType.skillCardPanel);
    }
}
