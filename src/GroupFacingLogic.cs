/*
 * Counts frames while input is held. On the 60th frame it places a marker where the ray through
 * the hold position hits and sends OnFollowStim to every Zombie-tagged object, then resets the
 * count on release.
 */
using UnityEngine;

public class GroupFacingLogic : MonoBehaviour {
	public GameObject particle;
	private GameObject particleClone;
	private int holdTimer = 0;
	private int holdTime = 60;
	// Use this for initialization
	
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		if(SingleInstance<InputController>.Instance.IsHolding){
			holdTimer ++;
		}
		// Uses equality rather than >=, so a long hold fires only once; the counter keeps rising
		// until release.
		if(holdTimer == holdTime){
			SetDestination();
			GameObject[] gos = GameObject.FindGameObjectsWithTag("Zombie");
			foreach(GameObject go in gos){
				go.SendMessage("OnFollowStim",null,SendMessageOptions.DontRequireReceiver);
			}
		}
		if(SingleInstance<InputController>.Instance.IsHoldingUp){
			holdTimer = 0;
		}
	}
	
	void SetDestination(){
		Ray ray = Camera.main.ScreenPointToRay(SingleInstance<InputController>.Instance.HoldPosition);
		RaycastHit hit = new RaycastHit();
		if(Physics.Raycast(ray,out hit)){
			// Only one marker exists at a time; the previous one is destroyed first.
			if(particleClone!=null){
				Destroy(particleClone);
				particleClone = null;
			}
			Quaternion rot = new Quaternion();
			rot.SetLookRotation(hit.normal,Vector3.forward);
			particleClone = (GameObject)Instantiate(particle,hit.point,rot);
			particleClone.gameObject.name = "ZombieStimulant";
		}
	}
}
