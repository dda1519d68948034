/*
 * Trigger zone that hands the player ball back to BattleController when it enters, then notifies
 * any OnBallRetrieved listeners.
 */
using UnityEngine;
using System;

public class RetrieveBallZone : MonoBehaviour {
  public Action<RetrieveBallZone> OnBallRetrieved;
  // Use this for initialization
  void Start () {
	
	}
  void OnTriggerEnter(Collider other)
  {
    if (!enabled)
      return;
    if (CustomMethods.HasLayer(other.gameObject, GlobalSettings.ballLayer)
      && other.gameObject.CompareTag(GlobalSettings.tag_player)
      ) {
      PinballGameLogic pinballGameLogic = other.gameObject.GetComponent<PinballGameLogic>();
      // Balls flagged as clones are ignored, so only the original ball is retrieved.
      if (!pinballGameLogic.IsClone)
      {
        BattleController.Instance.RetrieveBall(other.gameObject.GetComponent<PinballGameLogic>(), true, true);
        if (OnBallRetrieved != null)
        {
          OnBallRetrieved(this);
        }
      }
    }
  }

}
