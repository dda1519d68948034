/*
 * Shows one research card in the laboratory grid: the prop icon, the card level, and either an
 * upgrade badge, a new notice or nothing. init binds a ResearchData and looks up its save record.
 * updateLevelText later refreshes the frame sprite and the badges from that same cached record.
 * Pressing the card opens the shared prop card panel on this card's data and passes its parent, so
 * the panel can page through the sibling cards.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UI_PropCardButton : MonoBehaviour
{
    public Image myCardImage;
    public Image myPropImage;
    public ResearchData myResearchData;
    [HideInInspector]
    public researchMetaData myRMD;

    public TextMeshProUGUI levelText;

    public GameObject noticeObject;
    public TextMeshProUGUI noticeText;

    public GameObject upgradeObject;

    [HideInInspector]
    public bool isPropButton;

    public researchType GetResearchType()
    {
        return myResearchData.rType;
    }

    public void init(ResearchData rData)
    {
        myResearchData = rData;

        Sprite newSprite = null;
        // If the icon path has no sprite in the map list, the image keeps whatever sprite it had.
        if (Singleton<GlobalGameController>.Instance.spriteList_Map.dictionary.TryGetValue(rData.iconPath, out newSprite))
        {
            myPropImage.sprite = newSprite;
        }

        // The record is matched by research type and the first match wins; null means the player
        // has no record for this research yet.
        myRMD = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.researchSaveData.Find(delegate (researchMetaData rmd) { return rmd.rType == rData.rType; });

        if (myRMD != null)
        {
            levelText.text = myRMD.cardLevel.ToString();

            // An available upgrade takes priority, so the new notice is hidden even when the
            // record is still flagged new.
            if(myRMD.canUpgrade)
            {
                upgradeObject.SetActive(true);
                noticeObject.SetActive(false);
            }
            else
            {
                upgradeObject.SetActive(false);
                if (myRMD.isNew)
                {
                    noticeObject.SetActive(true);

                    noticeText.text = Singleton<TextDatabase>.Instance.uielementData.newNotice;
                }
                else
                {
                    noticeObject.SetActive(false);
                }
            }
        }
        else
        {
            // Without a save record the card reads level 0 and always shows the new notice.
            levelText.text = "0";

            noticeObject.SetActive(true);
            noticeText.text = Singleton<TextDatabase>.Instance.uielementData.newNotice;
        }
    }
    public void updateLevelText()
    {
        // The frame depends on the research level: 1 or less is normal, 2 to 4 is elite, 5 and 6
        // are master, and 7 and above is max. For example, level 5 gets the master frame.
        int researchLevel = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.getResearchLevel(myResearchData.rType);
        if(researchLevel <= 1)
        {
            setSprite(SingleInstance<MapCanvas>.Instance.LaboratoryPanel.normalCard);
        }
        if (researchLevel >= 2 && researchLevel < 5)
        {
            setSprite(SingleInstance<MapCanvas>.Instance.LaboratoryPanel.eliteCard);
        }
        if (researchLevel >= 5 && researchLevel < 7)
        {
            setSprite(SingleInstance<MapCanvas>.Instance.LaboratoryPanel.masterCard);
        }
        if (researchLevel >= 7)
        {
            setSprite(SingleInstance<MapCanvas>.Instance.LaboratoryPanel.maxCard);
        }

        // This uses the record cached by init and does not look it up again, so the badges and
        // level text stay unchanged while that record is null.
        if (myRMD != null)
        {
            if (myRMD.canUpgrade)
            {
                upgradeObject.SetActive(true);
                noticeObject.SetActive(false);
            }
            else
            {
                upgradeObject.SetActive(false);
                if (myRMD.isNew)
                {
                    noticeObject.SetActive(true);

                    noticeText.text = Singleton<TextDatabase>.Instance.uielementData.newNotice;
                }
                else
                {
                    noticeObject.SetActive(false);
                }
            }

            levelText.text = myRMD.cardLevel.ToString();
        }
    }
    public void onPressed()
    {
        noticeObject.SetActive(false);

        if (isPropButton)
        {
            SingleInstance<UI_CanvasOverlay>.Instance.PropCardPanel.showPanel();
            // The parent transform is passed so the panel can collect this card's siblings for its
            // left and right paging.
            SingleInstance<UI_CanvasOverlay>.Instance.PropCardPanel.initPanel(myResearchData, transform.parent);
        }
        else
        {
            SingleInstance<UI_CanvasOverlay>.Instance.PropCardPanel.showPanel();
            SingleInstance<UI_CanvasOverlay>.Instance.PropCardPanel.initPanel(myResearchData, transform.parent);
        }

        // Recounting runs last, after this card's notice has been hidden.
        SingleInstance<MapCanvas>.Instance.UIArkPanel.recountLaboratoryDots();
    }
    public void setSprite(Sprite newSprite)
    {
        myCardImage.sprite = newSprite;
    }
    public void setEmptySprite(Sprite newSprite)
    {
        myCardImage.sprite = newSprite;
        // An alpha of zero hides the prop icon while keeping its sprite.
        myPropImage.color = new Color(0f, 0f, 0f, 0f);
    }
}
