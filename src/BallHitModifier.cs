using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Hit hook that starts inactive. ModifyBallHitEffect reports true only after SetActive(true).
/// </summary>
public class BallHitModifier : IActive
{
	public string id;
	protected bool isActivated = false;

	public BallHitModifier() {

	}

	/// <summary>
	/// 當道具碰觸任何物體前, 經過BallModifier處理
	/// </summary>
	/// <param name="hitObject">Hit object.</param>
	/// <param name="ball">Ball.</param>
	/// <param name="ballHitPosition">Ball hit position.</param>
	public virtual bool ModifyBallHitEffect(GameObject hitObject, GameObject ball, Vector3 ballHitPosition) {
		if(!isActivated) {
			return false;
		}

		return true;
	}

	public void SetActive(bool active) {
		isActivated = active;
	}

	public bool IsActivated {
		get { return isActivated; }
	}
}
