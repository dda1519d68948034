/*
 * Plays one of four bounce animations on a child Animator, depending on which side of the object
 * the ball is on. Start caches the Animator and the state hashes that OnBallHit later plays, so
 * Start must run before any hit.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DirectionalBounceAnimLogic : MonoBehaviour, IBallHit {
		
	protected Animator anim;

	protected int anim_hash_hit_front;
	protected int anim_hash_hit_back;
	protected int anim_hash_hit_left;
	protected int anim_hash_hit_right;

	public void Start () {
        anim = GetComponentInChildren<Animator>();
        if(anim==null && DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY,DebugLogUtility.Degree.MEDIUM))  
        		Debug.LogError("Cannot find the animator");

        anim_hash_hit_front = Animator.StringToHash("Bounce_Front");
		anim_hash_hit_back = Animator.StringToHash("Bounce_Back");
		anim_hash_hit_left = Animator.StringToHash("Bounce_Left");
		anim_hash_hit_right = Animator.StringToHash("Bounce_Right");
	}
 
    /// <summary>
    /// Uses the direction from this object to the ball. For example, a ball straight ahead gives a
    /// front dot of 1 and a side dot of 0, so Bounce_Front plays. Each Play restarts the state from
    /// time 0.
    /// </summary>
    public virtual void OnBallHit(Collider ball, Vector3 position){
		
		Vector3 hitnormal = ( ball.transform.position - transform.position).normalized;

		// compare hit normal with forward vector to determind whether it is on the front or the back
		// > 0: front
		// < 0: back
		float frontBackCompareVal = Vector3.Dot(hitnormal,transform.forward);

		// Same for left or right
		// > 0 right
		// < 0 left
		float leftRightCompareVal = Vector3.Dot(hitnormal,transform.right);

		// The larger absolute dot picks the axis; an exact tie goes to left/right.
		if(Mathf.Abs(frontBackCompareVal)> Mathf.Abs(leftRightCompareVal)){
			if (frontBackCompareVal>=0)
				anim.Play(anim_hash_hit_front,-1,0f);
			else
				anim.Play(anim_hash_hit_back,-1,0f);
		}
		else{
			if (leftRightCompareVal>=0)
				anim.Play(anim_hash_hit_right,-1,0f);
			else
				anim.Play(anim_hash_hit_left,-1,0f);
		}
	}
}
