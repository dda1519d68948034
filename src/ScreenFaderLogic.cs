/*
 * Drives a screen-fade Animator and keeps callbacks to run when a fade finishes. Each fade request
 * resets the opposing trigger, sets its own, and stores one callback of its kind, replacing any
 * earlier one. The public Handle_ methods invoke the stored callback, and the fade-in and fade-out
 * handlers also update isFadeOut.
 */
using UnityEngine;

public class ScreenFaderLogic : SingleInstance<ScreenFaderLogic> 
{

	Animator anim;
	string targetScene;
	int hash_black, hash_normal;
	System.Action OnCompleteFadeIn;
	System.Action<string> OnCompleteFadeOut;
	System.Action OnCompleteFadeWhite;
	System.Action OnBackFromFadeWhite;

	public bool isFadeOut;

	protected ScreenFaderLogic() { }

	void Awake()
	{
		anim = GetComponent<Animator>();
		hash_black = Animator.StringToHash("Black");
		hash_normal = Animator.StringToHash("Normal");
	}


	public void FadeOutAndLoadScene(string sceneName, float time = 0.5f)
	{
		// Clearing a pending fade-in trigger keeps it from firing after this fade-out.
		anim.ResetTrigger("trigFadeIn");
		// When the Animator is already in the Black state, the scene loads at once with no fade.
		if (anim.GetCurrentAnimatorStateInfo(0).shortNameHash == hash_black) 
		{
			Singleton<GlobalGameController>.Instance.GoToScene(sceneName);
		}
		else
		{
			anim.SetTrigger("trigFadeOut");
			targetScene = sceneName;
			// The lambda ignores its argument and reads targetScene when it runs, so a later call
			// that changes targetScene changes which scene loads.
			OnCompleteFadeOut = (a) =>
			{
				Singleton<GlobalGameController>.Instance.GoToScene(targetScene);
			};
		}

	}

	public void FadeOutImmediatelly()
	{
        // Starts the Black state from its beginning with no transition.
        anim.Play(hash_black, -1, 0f);
	}


	public void FadeOut()
	{
		FadeOut(null);
	}

    public void FadeOut(System.Action<string> onCompleteFadeout)
    {
        anim.ResetTrigger("trigFadeIn");
        anim.SetTrigger("trigFadeOut");
        OnCompleteFadeOut = onCompleteFadeout;
    }

	public void FadeIn(System.Action _onCompleteFadeIn = null)
	{
		anim.ResetTrigger("trigFadeOut");
		anim.SetTrigger("trigFadeIn");
		OnCompleteFadeIn = _onCompleteFadeIn;

	}


	public void FadeWhite(System.Action _OnCompleteFadeWhite = null, System.Action _OnBackFromFadeWhite = null)
	{
		anim.Play("FadeWhiteAndBack");
		OnCompleteFadeWhite = _OnCompleteFadeWhite;
		OnBackFromFadeWhite = _OnBackFromFadeWhite;
	}
	
	
	public void Handle_OnFadeIn()
	{
		if (OnCompleteFadeIn != null) 
		{
			OnCompleteFadeIn();
		}
		isFadeOut = false;
	}
	
	public void Handle_OnFadeOut()
	{
		if (OnCompleteFadeOut != null) 
		{
			// targetScene is set only by FadeOutAndLoadScene.
			OnCompleteFadeOut(targetScene);	
		}
		isFadeOut = true;
	}
	
	public void Handle_OnFadeWhite()
	{
		if(OnCompleteFadeWhite != null)
		{
			OnCompleteFadeWhite();
		}
	}
	
	public void Handle_OnBackFromFadeWhite()
	{
		if(OnBackFromFadeWhite != null)
		{
			OnBackFromFadeWhite();
		}
	}
}
