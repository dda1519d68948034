/*
 * Moves a 2D physics UI object from a random initial push toward a fixed screen target. On arrival
 * it pops whichever currency or score image sits at that target and destroys itself. Start applies
 * the push, and FixedUpdate waits out initialDelay before steering with a constant-size force each
 * physics step.
 */
using UnityEngine;

public class UI_FlyingObject : MonoBehaviour
{
	public Vector3 destinationPosition;

	public float gravityStrength;

	public float initialForce;

	public float initialDelay;

	/// <summary>
	/// Seconds of homing allowed before the object counts as arrived anyway, so it is removed even
	/// if it never gets within range.
	/// </summary>
	private float maxWaitTime = 4f;

	private Rigidbody2D m_Rigidbody;

	private void Awake()
	{
		m_Rigidbody = GetComponent<Rigidbody2D>();
	}

	private void Start()
	{
		// Each axis gets its own random value in [-initialForce, initialForce], so push direction
		// and strength vary per object.
		m_Rigidbody.AddForce(new Vector2(Random.Range(0f - initialForce, initialForce), Random.Range(0f - initialForce, initialForce)));
	}

	private void FixedUpdate()
	{
		// The test is strictly below zero, so an initialDelay of 0 still spends one physics step
		// counting down before homing starts.
		if (initialDelay < 0f)
		{
			maxWaitTime -= Time.fixedDeltaTime;
			m_Rigidbody.AddForce(((Vector2)(destinationPosition - base.transform.position)).normalized * gravityStrength);
			// 3600 is a squared distance, so arrival means being within 60 units of the target.
			if ((destinationPosition - base.transform.position).sqrMagnitude <= 3600f || maxWaitTime < 0f)
			{
				// Targets are matched with Vector3 ==, which Unity treats as approximate equality,
				// so more than one image pops if targets coincide.
				if (SingleInstance<MapCanvas>.Instance.QuestPanel.QuestScorePanel != null && destinationPosition == SingleInstance<MapCanvas>.Instance.QuestPanel.QuestScorePanel.dScoreTicketImage.transform.position)
				{
					SingleInstance<MapCanvas>.Instance.FXValueAdder.popImage(SingleInstance<MapCanvas>.Instance.QuestPanel.QuestScorePanel.dScoreTicketImage);
				}
				if (destinationPosition == SingleInstance<MapCanvas>.Instance.FXValueAdder.coinPosition.position)
				{
					SingleInstance<MapCanvas>.Instance.FXValueAdder.popImage(SingleInstance<MapCanvas>.Instance.FXValueAdder.coinImage);
				}
				if (destinationPosition == SingleInstance<MapCanvas>.Instance.FXValueAdder.gemPosition.position)
				{
					SingleInstance<MapCanvas>.Instance.FXValueAdder.popImage(SingleInstance<MapCanvas>.Instance.FXValueAdder.gemImage);
				}
				if (destinationPosition == SingleInstance<MapCanvas>.Instance.FXValueAdder.vitPosition.position)
				{
					SingleInstance<MapCanvas>.Instance.FXValueAdder.popImage(SingleInstance<MapCanvas>.Instance.FXValueAdder.vitImage);
				}
				if (destinationPosition == SingleInstance<MapCanvas>.Instance.FXValueAdder.qScorePosition.position)
				{
					SingleInstance<MapCanvas>.Instance.FXValueAdder.popImage(SingleInstance<MapCanvas>.Instance.FXValueAdder.qScoreImage);
				}
				Object.Destroy(base.gameObject);
			}
		}
		else
		{
			initialDelay -= Time.fixedDeltaTime;
		}
	}
}
