/*
 * Fills one challenge row: the name, with a TextMesh Pro sprite tag for level-1 challenges, and
 * the condition text. It then picks a primary or secondary label and background from the row's
 * position in the list.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class UI_ChallengeDescriptionItem : MonoBehaviour
{
    public TextMeshProUGUI challengeNameText;
    public Text descriptionText;
    public Text challengeTypeText;
    public Image bgImage;
    public Sprite normalChallengeBGSprite,
                  primaryChallengeBGSprite;
    public Color colorOne,
                 colorTwo,
                 primaryColor;
    
    public void setItem(LevelChallenge levelChallenge, int uiChildCount)
    {
        if(levelChallenge.level == 1)
            challengeNameText.text = "<SPRITE=4>" + levelChallenge.ChallengeName;
        else
            challengeNameText.text = levelChallenge.ChallengeName;
        descriptionText.text = levelChallenge.GetCondition();

        // uiChildCount is the 1-based row position passed by UI_ChallengeInfoPanel. Only row 1 is
        // primary, and it uses the sliced primary background.
        if(uiChildCount == 1){
            challengeTypeText.text = Singleton<TextDatabase>.Instance.uielementData.challenge_Primary;
            bgImage.sprite = primaryChallengeBGSprite;
            bgImage.color = primaryColor;
            bgImage.type = Image.Type.Sliced;
        }else{
            challengeTypeText.text = Singleton<TextDatabase>.Instance.uielementData.challenge_Secondary;
            bgImage.sprite = normalChallengeBGSprite;
            
            // Secondary rows alternate colors: rows 2 and 4 get colorOne, rows 3 and 5 get
            // colorTwo.
            if(uiChildCount%2 == 0)
                bgImage.color = colorOne;
            else
                bgImage.color = colorTwo;
        }
    }
}
