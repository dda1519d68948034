/*
 * Shows one hero from another player's deck as a button. A click opens the shared hero information
 * panel in a read-only setup. For friends, it wires the panel's borrow button to
 * OnBorrowBtnClicked, which refuses while a borrowed hero is held or after one was borrowed today,
 * and otherwise calls BorrowHero. BorrowHero marks the daily borrow, caps the hero's level and
 * skills, and adds the metadata to the player as a borrowed hero.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using PlayFab;
using TMPro;

public class UIPersonalPageHeroIcon : MonoBehaviour {

    public bool isFriend = false;
    private HeroMetaData metaData;

    public Button heroButton;
    public Image heroIcon;
    public Image bgImage;
    public TextMeshProUGUI levelText;

    /// <summary>
    /// Built from the metadata by HeroPool in Init, so Init must run before any click handler.
    /// </summary>
    private Hero m_Hero;

    public int GetHeroID(){
		return metaData.id;
	}

    public void Init(HeroMetaData _metaData){
        metaData = _metaData;
        m_Hero = Singleton<HeroPool>.Instance.GetHero(_metaData);
        heroIcon.sprite = m_Hero.Icon;
        bgImage.color = SingleInstance<UI_Global_PriceColorImage>.Instance.elementColor(m_Hero.Element);
        levelText.text = _metaData.Level.ToString();
    }

    public void OnHeroButtonClicked(){

		// Each click reconfigures the shared panel: it marks the panel as not the player's own and
		// hides the skin, use, upgrade and potion controls.
		SingleInstance<UI_CanvasOverlay>.Instance.HeroInformationPanel.showPanel();
		SingleInstance<UI_CanvasOverlay>.Instance.HeroInformationPanel.setHero(m_Hero);
		SingleInstance<UI_CanvasOverlay>.Instance.HeroInformationPanel.overrideBorrowFlag = true;
        SingleInstance<UI_CanvasOverlay>.Instance.HeroInformationPanel.skillchangehintText.text = Singleton<TextDatabase>.Instance.uielementData.skillchangehint_friend;
		SingleInstance<UI_CanvasOverlay>.Instance.HeroInformationPanel.setPanel(UI_HeroInformationPanel.infoType.unlocked);
		SingleInstance<UI_CanvasOverlay>.Instance.HeroInformationPanel.skinButton.gameObject.SetActive(false);//friend cant change skin :)
		SingleInstance<UI_CanvasOverlay>.Instance.HeroInformationPanel.isMine = false;
		SingleInstance<UI_CanvasOverlay>.Instance.HeroInformationPanel.useButton.gameObject.SetActive(false);

		SingleInstance<UI_CanvasOverlay>.Instance.HeroInformationPanel.upgradeButton.gameObject.SetActive(false);
		SingleInstance<UI_CanvasOverlay>.Instance.HeroInformationPanel.tab_PotionButton.gameObject.SetActive(false);

		if(isFriend){ //button to borrow already added to canvas if viewing this panel from side hero slot
			SingleInstance<UI_CanvasOverlay>.Instance.HeroInformationPanel.borrowButton.gameObject.SetActive(true);
			// Listeners are cleared before adding, so repeated clicks do not stack borrow handlers
			// on the shared button.
			SingleInstance<UI_CanvasOverlay>.Instance.HeroInformationPanel.borrowButton.onClick.RemoveAllListeners();
			SingleInstance<UI_CanvasOverlay>.Instance.HeroInformationPanel.borrowButton.onClick.AddListener(delegate{
				OnBorrowBtnClicked();
			});
		}

    }

	public void OnBorrowBtnClicked(){ //friend hero that is borrowed in UIPersonalInfoPage
		
		if(Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.HasBorrowedHero()){
			Singleton<UIGlobalCanvas>.Instance.ShowLog(Singleton<TextDatabase>.Instance.uielementData.hasBorrowHero, this, false, false, false);
		}
		else if(Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.heroData.borrowedHero){
			Singleton<UIGlobalCanvas>.Instance.ShowLog(Singleton<TextDatabase>.Instance.uielementData.borrowedToday, this, false, false, false);
		}else{
			BorrowHero();
		}
		// Whatever the outcome, the listener is removed and the button hidden, so one panel view
		// allows one borrow attempt.
		SingleInstance<UI_CanvasOverlay>.Instance.HeroInformationPanel.borrowButton.onClick.RemoveAllListeners ();
		SingleInstance<UI_CanvasOverlay>.Instance.HeroInformationPanel.borrowButton.gameObject.SetActive(false);
	}

	private void BorrowHero() { //ONLY when canvas show in UIFriendPersonalPage
		if (!Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.heroData.borrowedHero){
			// The flag is set before the caps are applied, so an exception in the try still counts
			// as today's borrow. Remaining uses start at 3.
			Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.heroData.borrowedHero = true;
			Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.heroData.borrowedHeroRemainingUse = 3;

			try{
				bool isDeduct = false;

				// A level above 50 becomes 50 and each skill above 5 becomes 5. For example, level
				// 62 with skills 7 and 3 becomes 50 with 5 and 3, and one notice is shown.
				if(m_Hero.Level > 50){
					isDeduct = true;
					m_Hero.Level = 50;
				}

				for(int i = 0; i < m_Hero.Skills.Length; i++){
					HeroSkilData skill = m_Hero.Skills[i];
					if(skill.level > 5){
						isDeduct = true;
						skill.level = 5;
					}
					m_Hero.Skills[i] = skill;
				}
				
				if(isDeduct){ //logged when at least one level or skill deducts
					Singleton<UIGlobalCanvas>.Instance.ShowLog(Singleton<TextDatabase>.Instance.uielementData.borrowedHeroBecomeWeak, this, false, false, false);
				}
            }catch(Exception e){
                if(DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.HIGH)){
                    Debug.LogErrorFormat("Failed to clamp borrowed hero's level and skill level. Exception: {0}", e);
                }
            }			
			// The metadata takes the capped values from the hero and is flagged as borrowed before
			// being added to the player's heroes.
			metaData.UpdateFromHero(this.m_Hero);
			metaData.isBorrowed = true;

			Singleton<GlobalGameController>.Instance.CurrentPlayer.AddHero(metaData);				
		}
    }
}
