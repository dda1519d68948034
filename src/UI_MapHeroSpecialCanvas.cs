/*
 * Drives the map's hero celebration overlay. ShowHeroLevelUpText and ShowHeroEvolveText each show
 * the hero group, set the level or tier text, rebuild the stat rows from UI_HeroLevelupStat
 * prefabs and start a reveal coroutine. The coroutine plays the level-up sound, then reveals the
 * level info and the detail text 0.2 seconds apart, with zoom animations and a camera shake.
 * HideHeroUI hides the parts and stops running coroutines. OnEnable hides the skip hint until
 * ShowSkipHint is called.
 */
using UnityEngine;
using System.Collections;
using TMPro;

public class UI_MapHeroSpecialCanvas : MonoBehaviour 
{
    [Header("Hero")]
    public GameObject ui_hero_group;
    public TextMeshProUGUI ui_heroName_text;

    public GameObject ui_levelInfo_group;
    public TextMeshProUGUI ui_lvl_text;

    public TextMeshProUGUI ui_detail_text;

    public TextMeshProUGUI ui_skip_text;

    [Header("LevelUpStat")]
    public RectTransform ui_levelupDetailGroup;
    public GameObject ui_levelupStatPrefab;


    void Awake()
    {
        ui_detail_text.enabled = false;
        // The returned id is discarded; the line only reads MapCanvas's MapHeroSpecialCanvas
        // reference.
        SingleInstance<MapCanvas>.Instance.MapHeroSpecialCanvas.GetInstanceID();
    }

    void Start()
    {
        // Start turns the canvas off, so the level-up method returns early until something
        // re-enables the object.
        gameObject.SetActive(false);	
	}

    void OnEnable()
    {
        ui_skip_text.gameObject.SetActive(false);
    }

	/// <summary>
	/// To show the hero has been leveled up
	/// </summary>
    public void ShowHeroLevelUpText(string heroName, int level, Hero hero, int upgradedLevelAmount)
	{
        // Unity cannot start a coroutine on an inactive object, so the level-up display is skipped
        // entirely while this one is inactive.
        if (!gameObject.activeSelf)
        {
            return;
        }
        ui_hero_group.SetActive(true);
        ui_lvl_text.text = level.ToString();
        for (int i = ui_levelupDetailGroup.childCount - 1; i >= 0; i--)
        {
            Destroy(ui_levelupDetailGroup.GetChild(i).gameObject);
        }
        ui_levelupDetailGroup.gameObject.SetActive(true);

        CharacterAttributeName attriName = CharacterAttributeName.HighLevelHealth;
        float attriValue = hero.BaseData.HealthGrowth;
        // Builds three rows: health, attack and magic. Each value is the attribute's upgrade unit
        // at the new level times upgradedLevelAmount, so a unit of 1.5 over 2 levels shows "+3.0".
        for (int i = 0; i < 3; i++)
        {
            GameObject item = Instantiate(ui_levelupStatPrefab, ui_levelupDetailGroup);

            if (i == 0)
            {
                attriName = CharacterAttributeName.HighLevelHealth;
            }

            if (i == 1)
            {
                attriName = CharacterAttributeName.HighLevelAttack;
            }
            else if (i == 2)
            {
                attriName = CharacterAttributeName.HighLevelMagic;
            }

            attriValue = hero.GetAttribute((int)attriName).GetUpgradeUnit(level);


            UI_HeroLevelupStat statItem = item.GetComponent<UI_HeroLevelupStat>();
            statItem.Init(attriName.ToString(), attriValue * upgradedLevelAmount);
        }

        StartCoroutine(HeroTextAnimationCoroutine());
	}

	/// <summary>
	/// To show the hero has evolved
	/// </summary>
	public void ShowHeroEvolveText(string heroName, int tier)
	{
        ui_hero_group.SetActive(true);
        try
        {
            // A malformed tier format string falls back to "Tier " plus the number.
            ui_lvl_text.text = string.Format(Singleton<TextDatabase>.Instance.uielementData.tier_format, tier);
        }
        catch (System.FormatException)
        {
            ui_lvl_text.text = "Tier " + tier;
        }

        for (int i = ui_levelupDetailGroup.childCount - 1; i >= 0; i--)
        {
            Destroy(ui_levelupDetailGroup.GetChild(i).gameObject);
        }
        ui_levelupDetailGroup.gameObject.SetActive(true);


        CharacterAttributeName attriName = CharacterAttributeName.HighLevelHealth;

        GameObject newItem = Instantiate(ui_levelupStatPrefab, ui_levelupDetailGroup);
        UI_HeroLevelupStat newStatItem = newItem.GetComponent<UI_HeroLevelupStat>();
        // A centered, text-only row comes first and names the unlock level; tier 2 formats with (2
        // + 1) * 10 = 30.
        newStatItem.Init(string.Format(Singleton<TextDatabase>.Instance.uielementData.unlockLevel_format, ((tier + 1) * 10)));
        newStatItem.nameText.alignment = TextAlignmentOptions.Center;
        newStatItem.nameText.overflowMode = TextOverflowModes.Overflow;

        for (int i = 0; i < 3; i++)
		{
            GameObject item = Instantiate(ui_levelupStatPrefab, ui_levelupDetailGroup);


			// Row 0 keeps the HighLevelHealth default set above, so the rows are health, attack
			// and magic, each showing the same BonusBuffOfOneTier(tier) value.
			if (i == 1)
			{
				attriName = CharacterAttributeName.HighLevelAttack;
			}
			else if (i == 2)
			{
				attriName = CharacterAttributeName.HighLevelMagic;
			}

			UI_HeroLevelupStat statItem = item.GetComponent<UI_HeroLevelupStat>();
			statItem.Init(attriName.ToString(), Hero.BonusBuffOfOneTier(tier));
		}
        StartCoroutine(HeroTextAnimationCoroutine());
    }
		
    IEnumerator HeroTextAnimationCoroutine()
    {
        ui_levelInfo_group.SetActive(false);
        ui_detail_text.gameObject.SetActive(false);

		AudioManager.PlayAudio(
			Singleton<AudioManager>.Instance.audioSource_UI,
			SingleInstance<AudioDictionary>.Instance.getAudioClip(AudioDictionary.audioKey.ui_heroLevelUp)
		);


        // WaitForSeconds runs in scaled time, so multiplying by timeScale keeps the real delay
        // near 0.2 seconds. At timeScale 0.5 it waits 0.1 scaled seconds, which is 0.2 real
        // seconds.
        yield return new WaitForSeconds(0.2f * Time.timeScale);
        ui_levelInfo_group.SetActive(true);
        ui_levelInfo_group.GetComponent<UIAnimationLogic>().ZoomOut_Fast();

        yield return new WaitForSeconds(0.2f * Time.timeScale);
        ui_detail_text.gameObject.SetActive(true);

        ui_detail_text.GetComponent<UIAnimationLogic>().ZoomOut_Fast(
            delegate (GameObject gameObject) 
            {
                PinballUtility.CameraShake(SingleInstance<MapManager>.Instance.modelHandler.heroSpecialCamera.GetComponent<CameraShakeLanvirel>(), 0.4f, 0.3f, 60);
            }
        );
    }

    public void ShowSkipHint()
    {
        ui_skip_text.gameObject.SetActive(true);
    }

	public void HideHeroUI()
	{
        ui_hero_group.SetActive(false);
        ui_levelInfo_group.SetActive(false);
        ui_skip_text.gameObject.SetActive(false);
        ui_levelupDetailGroup.gameObject.SetActive(false);
        // Stopping coroutines keeps a pending reveal from re-showing the level info after the UI
        // has been hidden.
        StopAllCoroutines();
    }
}
