using UnityEngine;

public class TextureAnimation : MonoBehaviour {

    public float animSpeed;
    public Vector2 direction;

	Material material;
	Vector2 curOffset;
	// Use this for initialization
	void Start () {
		// Renderer.material makes an instance for this object, so other objects using the material
		// do not scroll.
		material=GetComponent<Renderer>().material;
		curOffset=material.GetTextureOffset("_MainTex");
	}
	
	// Update is called once per frame
	void Update () {
		// The offset keeps growing with no wrap; direction times speed gives units per second.
		curOffset.x+=direction.x*animSpeed*Time.deltaTime;
		curOffset.y+=direction.y*animSpeed*Time.deltaTime;
		material.SetTextureOffset("_MainTex", curOffset);
	}
}
