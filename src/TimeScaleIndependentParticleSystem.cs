using UnityEngine;


//用于类似 time辐射这种特效
public class TimeScaleIndependentParticleSystem : MonoBehaviour {

    [HideInInspector]
	public ParticleSystem[] ps;

	void Awake()
	{
		ps = GetComponentsInChildren<ParticleSystem>();
	}

	// Update is called once per frame
	protected virtual void Update () 
	{
		for(int i = 0; i < ps.Length; i++) {
			ps[i].Simulate(Time.unscaledDeltaTime, false, false);
		}
	}

}
