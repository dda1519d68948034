/*
 * Chooses at startup, from the global shadow quality and the current scene, whether an object
 * shows its dedicated shadow meshes, its renderers' real shadows, or neither. Awake caches every
 * Renderer under the object and an optional FS_ShadowSimple child. Start then calls the two
 * setters with several shadow types, and each setter acts only when the type equals myShadowType.
 * setNormalShadows hides the meshes in myMR, while setFauxShadows turns off shadow casting on the
 * cached renderers and makes myMR cast shadows only. A quality value matched by no branch leaves
 * the object unchanged.
 */
using UnityEngine;
 
public class FauxShadowHandler : MonoBehaviour {
    //quality - none = normal shadows
    public enum  fauxShadowType
    {
        none,
        smallZombie,
        largeZombie,
        bossZombie,
        prop,
        scenery
    }

    /// <summary>
    /// Selects which setter calls in Start apply to this object; calls made with any other type do
    /// nothing.
    /// </summary>
    public fauxShadowType myShadowType;

    /// <summary>
    /// Dedicated shadow meshes that are either disabled or switched to shadows-only casting; null
    /// entries are skipped wherever this array is walked.
    /// </summary>
    public MeshRenderer[] myMR;
    /// <summary>
    /// Every Renderer on this object and its children, so it can include the myMR meshes
    /// themselves.
    /// </summary>
    Renderer[] mrList;
    /// <summary>
    /// Null when no child has the component; each use checks for that first.
    /// </summary>
    FS_ShadowSimple fastShadow;
	
	// Use this for initialization
	void Awake () 
	{
        mrList = GetComponentsInChildren<Renderer>();
        fastShadow = GetComponentInChildren<FS_ShadowSimple>();
	}

	void Start () 
	{
        // Real quality: the six calls cover every shadow type, so the matching one hides myMR
        // while renderer shadows keep their own settings.
        if (GlobalGameController.MyShadowQuality == GlobalGameController.ShadowQuality.real)
        {
            setNormalShadows(fauxShadowType.none);
            setNormalShadows(fauxShadowType.bossZombie);
            setNormalShadows(fauxShadowType.prop);
            setNormalShadows(fauxShadowType.scenery);
            setNormalShadows(fauxShadowType.smallZombie);
            setNormalShadows(fauxShadowType.largeZombie);
            // Only this branch disables the component; the other branches leave it enabled.
            enabled = false; //turn off script
            if (fastShadow != null)
                fastShadow.enabled = false;
           
        }
        else if (GlobalGameController.MyShadowQuality == GlobalGameController.ShadowQuality.faux)
        {
            //faux shadows
            if (GlobalGameController.currentScene.Equals("MapCore"))
            {
                //for meeting with funnel, don't render any shadows please
                setNormalShadows(fauxShadowType.none);
                setNormalShadows(fauxShadowType.bossZombie);
                setNormalShadows(fauxShadowType.prop);
                setNormalShadows(fauxShadowType.scenery);
                setNormalShadows(fauxShadowType.smallZombie);
                setNormalShadows(fauxShadowType.largeZombie);
            }
            else
            {
                	// Outside MapCore, none, boss and prop objects lose their shadow meshes, while
                	// scenery and zombie objects switch from real renderer shadows to the
                	// shadow-only meshes.
                	setNormalShadows(fauxShadowType.none);
					setNormalShadows(fauxShadowType.bossZombie);
					setNormalShadows(fauxShadowType.prop);
					setFauxShadows(fauxShadowType.scenery);
					setFauxShadows(fauxShadowType.smallZombie);
					setFauxShadows(fauxShadowType.largeZombie);
            }
            if (fastShadow != null)
                fastShadow.enabled = false;

        }
        else if (GlobalGameController.MyShadowQuality == GlobalGameController.ShadowQuality.fast)
        {
            //fast shadows
            if (GlobalGameController.currentScene.Equals("MapCore"))
            {
                //for meeting with funnel, please show regular shadows
                setNormalShadows(fauxShadowType.none);
                setNormalShadows(fauxShadowType.bossZombie);
                setNormalShadows(fauxShadowType.prop);
                setNormalShadows(fauxShadowType.scenery);
                setNormalShadows(fauxShadowType.smallZombie);
                setNormalShadows(fauxShadowType.largeZombie);

                // In MapCore the fast shadow is turned off, so only regular renderer shadows
                // remain.
                if (fastShadow != null)
                    fastShadow.enabled = false;
            }
            else
            {
                //set all regular shadows and faux shadows to none
                for(int i = 0; i < myMR.Length; i++)
                {
                    // This loop ignores myShadowType and hides the meshes for every type of
                    // object.
                    if (myMR[i] == null)
                        continue;

                    myMR[i].enabled = false;
                }

                //turn off regular shadows on scene - regular shadows seems to look better on the map call.
                foreach (Renderer r in mrList)
                {
                    // With the meshes and renderer shadow casting both off, any remaining shadow
                    // comes from fastShadow, which this branch leaves as it is.
                    r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                }
            }
        }
       

	}

    /// <summary>
    /// When shadowType matches, swaps real shadows for the dedicated meshes; an empty myMR returns
    /// early and keeps the real shadows.
    /// </summary>
    public void setFauxShadows(fauxShadowType shadowType)
    {
        if (myShadowType == shadowType)
        {
            if (myMR.Length == 0)
                return;

            // This runs before myMR is set because mrList can hold the myMR renderers; in the
            // other order their ShadowsOnly setting would be overwritten with Off.
            foreach (Renderer r in mrList)
            {
                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }


            for (int i = 0; i < myMR.Length; i++)
            {
                if (myMR[i] == null)
                    continue;

                myMR[i].shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
            }
        }
    }

    /// <summary>
    /// Despite its name, it only hides the myMR meshes when shadowType matches and leaves shadow
    /// casting on the other renderers unchanged.
    /// </summary>
    public void setNormalShadows(fauxShadowType shadowType)
    {
        if (myShadowType == shadowType)
        {
            for (int i = 0; i < myMR.Length; i++)
            {
                if (myMR[i] == null)
                    continue;

                myMR[i].enabled = false;
            }
        }
    }

    /// <summary>
    // disable all faux shadows
    /// </summary>
    public void disableAllFauxShadows()
    {
        // Same loop as setNormalShadows without the type check, so it hides the meshes whatever
        // myShadowType is.
        for (int i = 0; i < myMR.Length; i++)
        {
            if (myMR[i] == null)
                continue;

            myMR[i].enabled = false;
        }
    }
	
}
