/*
 * Holds two ratio settings, width 3 and length 0.25 by default.
 */
using UnityEngine;

public class MapArrow : MonoBehaviour {

    public float widthRatio = 3f;
    public float lengthRatio = 0.25f;

	void Start () {
	    
	}
	
	void Update () {
	}
}
