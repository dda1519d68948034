/*
 * Controls how a reward ball looks and how it opens. The ball type picks which marker images are
 * shown, and the state picks the open or closed image. setImageAsBallType hides everything first,
 * so a state has to be applied after the type. animateOpen shakes the ball, pops it through
 * UISpritePop, then after openDelay shows the open image and plays sfx_open. In edit mode,
 * OnDrawGizmos previews simulateBallType and simulateBallState.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UI_RewardBall : MonoBehaviour
{	
	public enum ballType { all, oneStar, twoStar, threeStar, 
			elite, master, random }
	public enum ballState { all, open, closed }

	[Header("Images")]
	public Image baseImage;
	public Image openImage;
	public Image closedImage;
	public Image oneStarImage;
	public Image twoStarImage;
	public Image threeStarImage;
	public Image eliteImage;
	public Image masterImage;
	public Image randomImage;

	[Header("Animation")]
	public float shakeDuration;
	public float shakeMagnitude;
	public float shakeFrequency;
	public float openDelay;

	[Header("VFX/SFX")]
	public GameObject vfx_open;
    public AudioClip sfx_open;
	protected AudioSource m_Audio;

	[Header("Gizmo")]
	public ballType simulateBallType;
	public ballState simulateBallState;

	void OnEnable()
    {
        m_Audio = GetComponent<AudioSource>();
    }

	/// <summary>
	/// Matches the waits in openCoroutine: the shake loop for shakeDuration, then openDelay. For
	/// example, 0.5 + 0.3 gives about 0.8 s before the ball shows open.
	/// </summary>
	public float totalDelay
	{
		get { return shakeDuration + openDelay; }
	}

	public void disableAll()
	{
		openImage.gameObject.SetActive(false);
		closedImage.gameObject.SetActive(false);
		// Every direct child of baseImage is hidden, not only the marker images held in fields.
		foreach (Transform child in baseImage.transform)
		{
			child.gameObject.SetActive(false);
		}
	}

	public void setImageAsBallState(ballState bState)
	{
		// all is the only state that leaves both the open and the closed image on.
		if(bState == ballState.all)
		{
			openImage.gameObject.SetActive(true);
			closedImage.gameObject.SetActive(true);
		}
		if(bState == ballState.open)
			setImageAsOpen();
		if(bState == ballState.closed)
			setImageAsClosed();
	}

	public void setImageAsStarNum(int starCount)
	{
		if(starCount == 1)
			setImageAsBallType(ballType.oneStar);
		else if(starCount == 2)
			setImageAsBallType(ballType.twoStar);
		else if(starCount == 3)
			setImageAsBallType(ballType.threeStar);
		else
			setImageAsBallType(ballType.oneStar);
	}

	public void setImageAsBallType(ballType bType)
	{
		disableAll();

		switch(bType)
		{
			case ballType.all:
				oneStarImage.gameObject.SetActive(true);
                twoStarImage.gameObject.SetActive(true);
				threeStarImage.gameObject.SetActive(true);
				eliteImage.gameObject.SetActive(true);
				masterImage.gameObject.SetActive(true);
				randomImage.gameObject.SetActive(true);
				break;
			case ballType.oneStar:
				oneStarImage.gameObject.SetActive(true);
				break;
			// Star types are cumulative: twoStar shows the first two star images, and threeStar
			// shows all three.
			case ballType.twoStar:
				oneStarImage.gameObject.SetActive(true);
                twoStarImage.gameObject.SetActive(true);
				break;
			case ballType.threeStar:
				oneStarImage.gameObject.SetActive(true);
                twoStarImage.gameObject.SetActive(true);
				threeStarImage.gameObject.SetActive(true);
				break;
			case ballType.elite:
				eliteImage.gameObject.SetActive(true);
				break;
			case ballType.master:
				masterImage.gameObject.SetActive(true);
				break;
			// random, and any value not matched above, shows only randomImage.
			default:
				randomImage.gameObject.SetActive(true);
				break;
		}
	}

	public void animateOpen()
	{
		StartCoroutine(openCoroutine());
	}

	IEnumerator openCoroutine()
	{	
		float timer = 0;
		Quaternion normalRotation = transform.localRotation;

		while(timer < shakeDuration)
		{
			// Each frame, the rotation eases a fraction shakeFrequency*deltaTime toward a fresh
			// random Z angle in ±shakeMagnitude, which gives a jitter. It uses scaled time, as
			// does the later WaitForSeconds, so both follow Time.timeScale.
			transform.localRotation = Quaternion.Lerp(transform.localRotation, Quaternion.Euler(Vector3.forward*Random.Range(-shakeMagnitude,shakeMagnitude)), shakeFrequency*Time.deltaTime);
			timer += Time.deltaTime;
			yield return null;
		}
		// Restoring the rotation saved before the shake removes any leftover tilt.
		transform.localRotation = normalRotation;
		// Needs a UISpritePop component on the same object, since the GetComponent result is used
		// directly.
		GetComponent<UISpritePop>().Pop();
		yield return new WaitForSeconds(openDelay);
		setImageAsOpen();
		AudioManager.PlayAudio(m_Audio, sfx_open, false);
	}

	public void setImageAsOpen()
	{
		openImage.gameObject.SetActive(true);
		closedImage.gameObject.SetActive(false);
	}

	public void setImageAsClosed()
	{
		openImage.gameObject.SetActive(false);
		closedImage.gameObject.SetActive(true);
	}

	public void OnDrawGizmos()
	{
		// Runs only outside play mode, so runtime images are left alone. Type is applied before
		// state because setImageAsBallType also hides the open and closed images.
		if(Application.isPlaying == false)
		{
			setImageAsBallType(simulateBallType);
			setImageAsBallState(simulateBallState);
		}
	}
}
