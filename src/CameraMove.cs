/*
 * Moves the object back and forth along each world axis whose flag is set. Each enabled axis keeps
 * its own timer: the object moves +1 unit per second for the first two seconds, −1 unit per second
 * for the next two, and then the cycle restarts. Clearing a flag zeroes that axis's timer, so
 * turning the axis on again starts a fresh cycle.
 */
using UnityEngine;

public class CameraMove : MonoBehaviour {
	
	//获得从编辑器上传过来的值
	public bool XMove;
	public bool YMove;
	public bool ZMove;
	//声明time
	private float XTimer;
	private float YTimer;
	private float ZTimer;
	
	void Start () {
		XTimer = 0f;
		YTimer = 0f;
		ZTimer = 0f;
	}
	
	void Update () {
		if (XMove == true) {
			XAxisMove ();
		} else {
			XTimer = 0;
		}
		
		if (YMove == true) {
			YAxisMove ();
		} else {
			YTimer = 0;
		}
		
		if (ZMove == true) {
			ZAxisMove ();
		} else {
			ZTimer = 0;
		}
	}
	
	public void XAxisMove ()//x轴摄像机移动
	{
		// At 60 fps each frame adds about 0.0167 s and moves about 0.0167 units. After 2 s the
		// object is about 2 units out, and the next 2 s bring it back.
		XTimer = XTimer + Time.deltaTime;
		if (XTimer < 2) {
			transform.position += new Vector3 (1, 0, 0) * Time.deltaTime;
		} else if (XTimer > 2 && XTimer < 4) {
			transform.position -= new Vector3 (1, 0, 0) * Time.deltaTime;
		} else if (XTimer > 4) {
			XTimer = 0;
		}
	}
	
	public void YAxisMove ()//y轴摄像机移动
	{
		YTimer = YTimer + Time.deltaTime;
		if (YTimer < 2) {
			transform.position += new Vector3 (0, 1, 0) * Time.deltaTime;
		} else if (YTimer > 2 && YTimer < 4) {
			transform.position -= new Vector3 (0, 1, 0) * Time.deltaTime;
		} else if (YTimer > 4) {
			YTimer = 0;
		}
	}
	
	public void ZAxisMove ()//z轴摄像机移动
	{
		ZTimer = ZTimer + Time.deltaTime;
		if (ZTimer < 2) {
			transform.position += new Vector3 (0, 0, 1) * Time.deltaTime;
		} else if (ZTimer > 2 && ZTimer < 4) {
			transform.position -= new Vector3 (0, 0, 1) * Time.deltaTime;
		} else if (ZTimer > 4) {
			ZTimer = 0;
		}
	}
}
