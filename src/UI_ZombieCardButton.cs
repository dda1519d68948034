/*
 * A laboratory card for one zombie at one tier. init shows the zombie art and looks up the
 * player's saved card record for that name and tier; with a record the card gets stars, a level,
 * and either an upgrade badge or a new notice, and without one it is blank and cannot be pressed.
 * updateLevelText picks the card frame by level and refreshes the badges. Pressing a valid card
 * opens the shared zombie card panel, clears the record's new flag and recounts the laboratory
 * notice dots.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ZombieRollerz;

public class UI_ZombieCardButton : MonoBehaviour
{
    public Image myCardImage;
    public Image myZombieImage;
    public ZombieData myZombieData;
    public int myTier;
    public Transform starPanel;
    public GameObject starPrefab;
    public TextMeshProUGUI levelText;

    public GameObject noticeObject;
    public TextMeshProUGUI noticeText;

    public GameObject upgradeObject;
    
    public ZombieCardMetaData myZCMD;

    public bool isValidCard;
    public void init(ZombieData zombData, int tier)
    {
        myZombieData = zombData;
        myTier = tier;

        Sprite cardSprite;
        // If the icon path has no sprite in the map list, the zombie image keeps its current
        // sprite.
        if (Singleton<GlobalGameController>.Instance.spriteList_Map.dictionary.TryGetValue(zombData.getZombieCardStructure(tier).iconPath, out cardSprite))
        {
            myZombieImage.sprite = cardSprite;
        }
        myZCMD = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.zombieData.knownZombies.Find(zcmd => zcmd.zombieName == zombData.name && zcmd.zombieTier == tier);
        if (myZCMD != null)
        {
            // Regular zombies show one star per tier; bosses show their star value minus one.
            if (!zombData.isBoss)
            {
                initStarPanel(tier);
            }
            else
            {
                initStarPanel(zombData.star - 1);
            }
            levelText.text = myZCMD.cardLevel.ToString();
            // The upgrade badge takes priority; the new notice shows only when no upgrade is
            // available.
            if (myZCMD.canUpgrade)
            {
                upgradeObject.SetActive(true);
                noticeObject.SetActive(false);
            }
            else
            {
                upgradeObject.SetActive(false);
                if (myZCMD.isNew)
                {
                    noticeObject.SetActive(true);
                    noticeText.text = Singleton<TextDatabase>.Instance.uielementData.newNotice;
                }
                else
                {
                    noticeObject.SetActive(false);
                }
            }
            isValidCard = true;
        }
        else
        {
            levelText.text = string.Empty;
            initStarPanel(0);
            upgradeObject.SetActive(false);
            noticeObject.SetActive(false);
            // Only cards with a saved record can be pressed.
            isValidCard = false;
        }

    }

    public void updateLevelText()
    {
        if (myZCMD != null)
        {
            int lv = myZCMD.cardLevel;
            // Levels 1 or lower use the normal frame, 2 to 4 elite, 5 and 6 master, 7 and up max;
            // level 6, for example, gets the master frame.
            if (lv <= 1)
                setSprite(SingleInstance<MapCanvas>.Instance.LaboratoryPanel.normalCard);
            if (lv >= 2 && lv < 5)
                setSprite(SingleInstance<MapCanvas>.Instance.LaboratoryPanel.eliteCard);
            if (lv >= 5 && lv < 7)
                setSprite(SingleInstance<MapCanvas>.Instance.LaboratoryPanel.masterCard);
            if (lv >= 7)
                setSprite(SingleInstance<MapCanvas>.Instance.LaboratoryPanel.maxCard);


            if (myZCMD.canUpgrade)
            {
                upgradeObject.SetActive(true);
                noticeObject.SetActive(false);
            }
            else
            {
                upgradeObject.SetActive(false);
                // Only toggles the notice; its text is the one set in init.
                if (myZCMD.isNew)
                {
                    noticeObject.SetActive(true);
                }
                else
                {
                    noticeObject.SetActive(false);
                }
            }
            levelText.text = myZCMD.cardLevel.ToString();
        }
    }
    
    public void onPressed()
    {
        if (!isValidCard)
            return;
        SingleInstance<UI_CanvasOverlay>.Instance.ZombieCardPanel.showPanel();
        SingleInstance<UI_CanvasOverlay>.Instance.ZombieCardPanel.initPanel(myZombieData, myTier);
        // Searches the saved records again by the same name and tier that init used, and clears
        // the new flag there.
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.zombieData.knownZombies.Find(zcmd => zcmd.zombieName == myZombieData.name && zcmd.zombieTier == myTier).isNew = false;
        noticeObject.SetActive(false);
        SingleInstance<MapCanvas>.Instance.UIArkPanel.recountLaboratoryDots();
    }
    
    public void initStarPanel(int amount)
    {
        // Unity's Destroy takes effect at the end of the frame, so old stars stay as children
        // until then.
        foreach (Transform child in starPanel)
        {
            Destroy(child.gameObject);
        }
        // An amount of 0 or less adds no stars.
        for (int i = 0; i < amount; i++)
        {
            GameObject tempStar = Instantiate(starPrefab, this.transform.position, this.transform.rotation);
            tempStar.transform.SetParent(starPanel);
            // Reset to 1 after reparenting, because SetParent keeps world scale by default and the
            // star would otherwise take on the panel's scaling.
            tempStar.transform.localScale = Vector3.one;
        }
    }

    public void setSprite(Sprite newSprite)
    {
        myCardImage.sprite = newSprite;
    }

    public void setEmptySprite(Sprite newSprite)
    {
        myCardImage.sprite = newSprite;
        // The zombie art is made fully transparent, so only the card frame shows.
        myZombieImage.color = new Color(0, 0, 0, 0);
    }
}
