/*
 * Places a ring of swords around a ball and spins it. SetEquipment must run first. It stores the
 * ball, activates one sword group, sets how many of its swords show and which layer they hit, and
 * picks a random start angle. Update then moves the ring to the ball each frame and turns it by
 * rotateSpeed full turns per second.
 */
using UnityEngine;

/// <summary>
/// Swords that circle a ball. SetEquipment shows the group of the chosen type with count swords,
/// gives them the hit layer and starts following the ball.
/// </summary>
public class BallEquipment : MonoBehaviour
{
    public enum EquipmentType
    {
        SmallSword,
        BigSword
    }

    public GameObject smallSwordGroup;
    public GameObject bigSwordGroup;

    public EquipmentType equipmentType;
    /// <summary>
    /// Turns per second.
    /// </summary>
    public float rotateSpeed = 1f;
    public float attackMultiplier = 1f;
    public float piercingMultiplier = 1f;

    private PinballGameLogic ball;

    public void SetEquipment(PinballGameLogic _ball, EquipmentType type, float _rotateSpeed, int count, LayerMask hitLayer, float _attackMultiplier, float _piercingMultiplier)
    {
        ball = _ball;
        equipmentType = type;
        rotateSpeed = _rotateSpeed;
        attackMultiplier = _attackMultiplier;
        piercingMultiplier = _piercingMultiplier;

        // Any type other than BigSword uses the small group.
        GameObject group = type == EquipmentType.BigSword ? bigSwordGroup : smallSwordGroup;
        // Only the chosen group stays active. A group left unassigned is skipped.
        if (smallSwordGroup != null)
        {
            smallSwordGroup.SetActive(group == smallSwordGroup);
        }
        if (bigSwordGroup != null)
        {
            bigSwordGroup.SetActive(group == bigSwordGroup);
        }
        if (group != null)
        {
            // Inactive swords are included, so a later call with a larger count can show them
            // again.
            SwordLogicMetalBall[] swords = group.GetComponentsInChildren<SwordLogicMetalBall>(true);
            for (int i = 0; i < swords.Length; i++)
            {
                swords[i].hitLayer = hitLayer;
                // The first count swords show, by switching on each sword's parent. For example,
                // with 4 swords and count 2, swords 0 and 1 show. A count of 0 hides them all.
                swords[i].transform.parent.gameObject.SetActive(i < count);
            }
        }
        RandomRotation();
    }

    public void RandomRotation()
    {
        transform.rotation = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f);
    }

    private void Update()
    {
        // Before SetEquipment, the ring stays where it is.
        if (ball == null)
        {
            return;
        }
        transform.position = ball.transform.position;
        // Degrees per second are rotateSpeed × 360. For example, a rotateSpeed of 0.5 turns 180° a
        // second, or 3.6° in a 0.02 s frame.
        transform.Rotate(Vector3.up, rotateSpeed * 360f * Time.deltaTime);
    }
}
