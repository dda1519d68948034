using UnityEngine.UI;
using UnityEngine;

//This scripts is to control the score record in the map
public class UIStarRatingItemLogic : MonoBehaviour {

    public Text descr;
    public Text score;

    /// <summary>
    /// Shows the given description string as it is.
    /// </summary>
    public void SetDescription(string d){
        descr.text = d;
    }
    /// <summary>
    /// Score text comes from the rating's ToString.
    /// </summary>
    public void SetScore(StarRatingCollectiveData.Rating rating){
        score.text = rating.ToString();
    }
}
