using UnityEngine;

/// <summary>
/// Holds anchor transforms, set in the editor, that mark where reward, key, HP and other UI attach.
/// </summary>
public class Dummy3DUITransform : MonoBehaviour
{
	public Transform rewardAnchor;
    public Transform enenrgyAnchor;
	public Transform keyAnchor;
	public Transform hpAnchor;

	protected Dummy3DUITransform()
	{
	}
}
