/*
 * Shows one 3D model at a time on a stand point, seen through its own camera, and runs the hero
 * level-up and evolve cutscenes. The model can be a hero from HeroPool, a zombie from ZombiePool
 * or a prop loaded from Resources. activate() saves the scene's current ambient light and fog,
 * applies this viewer's values and hides the map's main light; deactivate() puts them back. Each
 * of setHero, setCustomModel and setPropModel destroys the previous currentModel and parents a new
 * one under modelStandPoint. The cutscene coroutines fade to white, switch to heroSpecialCamera,
 * and drive that camera with helper coroutines that also change Time.timeScale. They wait for a
 * mouse press, then restore cameras, canvases and timeScale and call StopAllCoroutines. Awake
 * caches the starting poses that these methods reset to, so it must run before any of them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UI_3DModelHandler : MonoBehaviour
{
    /// <summary>
    /// Parent of the displayed model. Awake reads an AutoRotate from it, and playAnimIdle and the
    /// cutscenes switch that component on and off; the setters move its local position per model.
    /// </summary>
    public Transform modelStandPoint;
    /// <summary>
    /// Holds at most one model, because every setter destroys the old one before creating the next.
    /// </summary>
    public GameObject currentModel;

    public float idleTime = 10;
    public float specialTime = 5;
    public float timer = 10;

    /// <summary>
    /// activate enables this camera only when the prop camera is off, so a prop view keeps its own
    /// camera.
    /// </summary>
    public GameObject mainModelCameraObject;
    public GameObject propModelCameraObject;
    public GameObject modelGroup;
    public GameObject otherDirectionalLight;

    /// <summary>
    /// Read again from the current map in both activate and deactivate, so it follows map changes.
    /// </summary>
    private GameObject mapDirectionalLight;

    #region Hero Leveling and Evolving
    [Header("Hero Levelup & Evolve")]
    public GameObject heroSpecialCamera;
    public GameObject heroBackground;
    public GameObject fx_hero_levelup;
    /// <summary>
    /// Visited in list order by CameraMoveCoroutine during the fancy level-up cutscene.
    /// </summary>
    public List<CameraPoint> cameraPoints_levelup;
    /// <summary>
    /// Evaluated on orbit progress from 0 to 1 to set Time.timeScale on every frame of the evolve
    /// orbit.
    /// </summary>
    public AnimationCurve evolve_timescale_curve;
    /// <summary>
    /// Local pose of heroSpecialCamera captured in Awake and written back when each cutscene ends.
    /// </summary>
    private Vector3 heroSpecialCameraInitPos;
    private Quaternion heroSpeicalCameraInitRot;
    public Vector3 hero_rotation_afterLvlUp = new Vector3(0, 300, 0);
    /// <summary>
    /// Orbit length equals the evolve clip length times this, e.g. a 4 s clip × 0.3 = a 1.2 s
    /// orbit, before timeScale stretches it.
    /// </summary>
    public float evolve_rotateDuration_multiplier = 0.3f;
    /// <summary>
    /// Created by SpawnHeroPinball and destroyed near the end of PlayHeroEvolve.
    /// </summary>
    private GameObject heroPinballGroup;
    /// <summary>
    /// The null check in PlayHeroEvolve keeps this to one instance while hero data is transferring.
    /// </summary>
    private GameObject pendingIcon;
    #endregion

    [Header("Zombie Specific")]
    public GameObject moleGround;

    [Header("Lighting")]
    public Color skyColor, nSkyColor;
    public Color equatorColor, nEquatorColor;
    public Color groundColor, nGroundColor;
    public float ambientIntensity, nAmbientIntensity;

    [Header("Audio")]
    public AudioClip sfx_levelup;
    private AudioSource m_Audio;

    /// <summary>
    /// Local pose of the stand point from Awake; setHero and the cutscenes return the stand point
    /// to it.
    /// </summary>
    private Vector3 initModelStandPoint;
    private Quaternion initModelStandPointRotation;

    private AutoRotate modelStandPointAutoRotate;

    private Character m_Character;

    private Action<int> OnCameraPointEntered;
    private Action<int> OnCameraPointExited;

    [Header("Fog")]
    public int fogStartDistance = 10;
    public int fogEndDistance = 50;
    float previousFogStartDisatnce = 10;
    float previousFogEndDistance = 24;
    
	/// <summary>
	/// Caches the starting poses before any setter moves the stand point. heroSpecialCamera and
	/// modelStandPoint must already be assigned, or this throws.
	/// </summary>
	void Awake()
	{
        initModelStandPoint = modelStandPoint.localPosition;
        initModelStandPointRotation = modelStandPoint.localRotation;
        heroSpecialCameraInitPos = heroSpecialCamera.transform.localPosition;
        heroSpeicalCameraInitRot = heroSpecialCamera.transform.localRotation;
        modelStandPointAutoRotate = modelStandPoint.GetComponent<AutoRotate>();
        m_Audio = GetComponent<AudioSource>();
    }

    /// <summary>
    /// Undoes any spin that AutoRotate added by restoring the rotation cached in Awake.
    /// </summary>
    public void resetModelRotation()
    {
        modelStandPoint.transform.localRotation = initModelStandPointRotation;
    }

    /// <summary>
    /// m_Character is cast to Hero for the pool and the costume, so passing any other Character
    /// subtype throws InvalidCastException.
    /// </summary>
    public void setHero(Character _character = null)
    {
        m_Character = _character;
        // The mole ground belongs only with mole zombies (see setUniqueZombieBackground), so a
        // hero never shows it.
        moleGround.SetActive(false);

        mainModelCameraObject.GetComponent<Camera>().clearFlags = CameraClearFlags.SolidColor;
        // setCustomModel and setPropModel move the stand point by a per-model offset; heroes
        // always stand at the Awake position.
        modelStandPoint.localPosition = initModelStandPoint;

        if (currentModel != null) // delete old model
        {
            Destroy(currentModel);
        }

        // instantiate new model and set its parent
        currentModel = HeroPool.Instance.InstantiateHero((Hero)m_Character);
        // Copies the stand point's world pose first; SetParent keeps world pose by default, so the
        // model ends up exactly on the stand point.
        currentModel.transform.position = modelStandPoint.position;
        currentModel.transform.rotation = modelStandPoint.rotation;
        currentModel.transform.SetParent(modelStandPoint);

        // play idle animation
        if (currentModel.GetComponent<CharacterAnim>() != null 
            || currentModel.GetComponentInChildren<CharacterAnim>() != null)
        {
            // ExecuteEvents.Execute sends the idle call to CharacterAnim handlers on
            // currentModel's own GameObject.
            ExecuteEvents.Execute<CharacterAnim>
                (currentModel.gameObject, null, (x, y) => x.OnAnimIdle(IdleAnimWay.map));
        }
        // Normal update mode makes the animators follow Time.timeScale, so the slow-motion set by
        // the cutscene camera coroutines slows the hero's animation too. Inactive children are
        // included.
        foreach(var animator in currentModel.GetComponentsInChildren<Animator>(true))
        {
            animator.updateMode = AnimatorUpdateMode.Normal;
        }

        // equip costume if needed
        var handler = currentModel.GetComponent<CostumeHandler>();
        if (handler != null)
        {
            // Runs as a coroutine on this component, so a later StopAllCoroutines here would also
            // end an equip that is still in progress.
            StartCoroutine(handler.EquipCostume(((Hero)m_Character).Costume));
        }
    }

    /// <summary>
    /// A null or empty prefabName still destroys the old model and spawns nothing, which leaves the
    /// viewer empty. The spawned zombie is turned -90° about Y so it faces sideways relative to the
    /// stand point.
    /// </summary>
    public void setCustomModel(string prefabName, Vector3 modelOffset, int tier, float scale)
    {
        mainModelCameraObject.SetActive(true);
        modelGroup.SetActive(true);

        // The offset is kept until the next setter; setHero resets it.
        modelStandPoint.localPosition = modelOffset;

        if (currentModel != null) // delete old model
        {
            Destroy(currentModel);
        }

        if (!string.IsNullOrEmpty(prefabName))
        {
            // instantiate new model and set its parent
            currentModel =
                ZombiePool.Instance.Spawn(prefabName, Vector3.zero, Quaternion.Euler(new Vector3(0, -90, 0)), modelStandPoint, 1, tier, ElementType.None);
            // Turns off appearFromUnderground on a TombLogic model before it is shown.
            if (currentModel.GetComponent<TombLogic>() != null)
            {
                currentModel.GetComponent<TombLogic>().appearFromUnderground = false;
            }
            // Parenting and position are set again after the spawn so the model sits at the stand
            // point's origin. Scale is uniform, e.g. 0.5 gives (0.5, 0.5, 0.5).
            currentModel.transform.SetParent(modelStandPoint);
            currentModel.transform.localPosition = Vector3.zero;
            currentModel.transform.localScale = Vector3.one * scale;

            // if has rigidbody disable it
            var rigidbody = currentModel.GetComponent<Rigidbody>();
            if (rigidbody != null)
            {
                // Kinematic keeps physics from moving the model off the stand while it walks in
                // place.
                rigidbody.isKinematic = true;
            }

            // play walk animation
            ExecuteEvents.Execute<CharacterAnim>
                (currentModel.gameObject, null, (x, y) => x.OnAnimWalk(WalkAnimWay.normal));

            // do unique model background
            setUniqueZombieBackground(currentModel);
        }
    }

    /// <summary>
    /// Resources.Load returns null for an unknown path, and Instantiate then throws. The old model
    /// is destroyed either way.
    /// </summary>
    public void setPropModel(string prefabName, Vector3 modelOffset, float scale)
    {
        propModelCameraObject.SetActive(true);
        modelGroup.SetActive(true);

        modelStandPoint.localPosition = modelOffset;

        if (currentModel != null) // delete old model
        {
            Destroy(currentModel);
        }

        if (!string.IsNullOrEmpty(prefabName))
        {
            // instantiate new model and set its parent
            var prefab = Resources.Load<GameObject>(prefabName);
            currentModel =
                Instantiate(prefab, Vector3.zero, Quaternion.Euler(new Vector3(0, 0, 0)));
            currentModel.transform.SetParent(modelStandPoint);
            currentModel.transform.localPosition = Vector3.zero;
            currentModel.transform.localRotation = Quaternion.identity;
            currentModel.transform.localScale = Vector3.one * scale;

            // disable scripts
            foreach(var script in currentModel.GetComponentsInChildren<MonoBehaviour>())
            {
                if (script != null)
                {
                    script.enabled = false;
                }
            }
        }
    }

    /// <summary>
    /// Hides the mole ground first, then shows it only when the model's root carries
    /// ZombieMoleLogic, so a switch away from a mole model clears it.
    /// </summary>
    public void setUniqueZombieBackground(GameObject model)
    {
        moleGround.SetActive(false);

        if (model.GetComponent<ZombieMoleLogic>() != null)
        {
            moleGround.SetActive(true);
        }
    }

    /// <summary>
    /// Plays the hit animation on the root's CharacterAnim handlers; currentModel must exist.
    /// </summary>
    public void playUniqueZombieAnimation()
    {
        ExecuteEvents.Execute<CharacterAnim>
            (currentModel.gameObject, null, (x, y) => x.OnAnimHit(HitAnimWay.normal, false, false));
    }

    /// <summary>
    /// Uses the first Animator found on the model or its children and plays the state named
    /// "Bounce".
    /// </summary>
    public void playUniquePropAnimation()
    {
        if (currentModel.GetComponentInChildren<Animator>() != null)
        {
            currentModel.GetComponentInChildren<Animator>().Play("Bounce");
        }
    }

    /// <summary>
    /// The cutscenes turn the stand point's AutoRotate off, and this switches it back on. The idle
    /// call reaches only HeroAnimLogic handlers on the root object.
    /// </summary>
    public void playAnimIdle(IdleAnimWay idleWay = IdleAnimWay.map)
    {
        if (!modelStandPointAutoRotate.enabled)
        {
            modelStandPointAutoRotate.enabled = true;
        }

        ExecuteEvents.Execute<HeroAnimLogic>
            (currentModel.gameObject, null, (x, y) => x.OnAnimIdle(idleWay));
    }

    #region Hero Leveling and Evolving
    /// <summary>
    /// Builds a group 0.5 units above the stand point and spawns the hero's ball in it, moved 3
    /// units along the group's local x. Physics is turned off and the collider becomes a trigger,
    /// so the ball neither falls nor pushes anything. An AutoRotate with rotateSpeed 180 about
    /// Vector3.up is added to the group, so any rotation of the group carries the offset ball on a
    /// circle around the hero.
    /// </summary>
    private void SpawnHeroPinball()
    {
        heroPinballGroup = new GameObject("PinballGroup");
        heroPinballGroup.transform.SetParent(modelStandPoint);
        heroPinballGroup.transform.localPosition = new Vector3(0, 0.5f, 0);
        heroPinballGroup.transform.localRotation = Quaternion.identity;

        Hero hero = (Hero)m_Character;
        SpawnPinballParam param = new SpawnPinballParam()
        {
            name = hero.BallName,
            position = heroPinballGroup.transform.position,
            parent = heroPinballGroup.transform,
        };
        var target = PinballPool.Instance.Spawn(param);
        target.transform.localPosition += Vector3.right * 3;
        var rigid = target.GetComponent<Rigidbody>();
        rigid.isKinematic = true;
        rigid.useGravity = false;
        var collider = target.GetComponent<Collider>();
        collider.isTrigger = true;

        var autorotate = heroPinballGroup.AddComponent<AutoRotate>();
        autorotate.rotateSpeed = 180;
        autorotate.axis = Vector3.up;
    }

    /// <summary>
    /// WaitForSeconds counts scaled time, so multiplying by timeScale keeps the effect visible
    /// about 1.5 real seconds while timeScale stays constant, e.g. 0.75 scaled seconds at timeScale
    /// 0.5.
    /// </summary>
    IEnumerator PlayLevelUpFx()
    {
        if (fx_hero_levelup != null)
        {
            fx_hero_levelup.SetActive(true);
            yield return new WaitForSeconds(1.5f * Time.timeScale);
            fx_hero_levelup.SetActive(false);
        }
    }

    /// <summary>
    /// The delay is scaled the same way as in PlayLevelUpFx. The rotation advances on unscaled
    /// time, so slow-motion does not stretch it; e.g. with time 2 the model is halfway after 1 real
    /// second. The model then snaps to endRot to remove any overshoot of the last frame.
    /// </summary>
    IEnumerator CharcterRotateCoroutine(Quaternion initRot, Quaternion endRot, float time, float delay = 0)
    {
        yield return new WaitForSeconds(delay* Time.timeScale);

        float timer = 0;
        yield return new WaitUntil(() =>
        {
            if (timer > time)
            {
                return true;
            }
            currentModel.transform.localRotation = Quaternion.Lerp(initRot, endRot, timer/time);
            timer += Time.unscaledDeltaTime;
            return false;
        });
        currentModel.transform.localRotation = endRot;
    }

    /// <summary>
    /// One stop on a camera path. moveTime is the real time spent moving to the point,
    /// timeScaleCurve is sampled over that move from 0 to 1, and stayTime is the real time held at
    /// the point.
    /// </summary>
    [Serializable]
    public class CameraPoint
    {
        public Transform point;
        public AnimationCurve timeScaleCurve;
        public float stayTime = 1f;
        public float moveTime = 0.5f;
    }

    /// <summary>
    /// Handles the points one at a time: move there, call onEnter, hold for stayTime in unscaled
    /// seconds, call onExit. During the hold, timeScale stays at that point's curve value at 1. The
    /// lambda can read points[i] safely because the wait ends before the loop advances. An empty
    /// list only resets timeScale.
    /// </summary>
    IEnumerator CameraMoveCoroutine(Transform camera, List<CameraPoint> points, Action<int> onEnter = null, Action<int> onExit = null)
    {
        for(int i = 0; i < points.Count; ++i)
        {
            yield return StartCoroutine(AttachCameraToPoint(camera, points[i]));
            if (onEnter != null)
            {
                onEnter(i);
            }

            float t = 0;
            yield return new WaitUntil(() =>
            {
                if (t > points[i].stayTime)
                {
                    return true;
                }
                t += Time.unscaledDeltaTime;
                return false;
            });
            
            if (onExit != null)
            {
                onExit(i);
            }
        }
        // Ends the path's slow-motion. Callers that stop this coroutine early must reset timeScale
        // themselves.
        Time.timeScale = 1.0f;
    }

    /// <summary>
    /// Moves the camera one full turn around the target at a fixed radius while looking at it.
    /// timer advances with scaled deltaTime while the curve sets timeScale, so the curve also slows
    /// the orbit; the curve must stay above zero for the orbit to finish. E.g. with time 1.2, angle
    /// is -180° once timer reaches 0.6.
    /// </summary>
    IEnumerator CameraRotateAround(Transform camera, Transform target, float time, AnimationCurve curve)
    {
        Vector3 initPos = camera.position;
        Vector3 initVec = (camera.position - target.position);
        Vector3 curVec = initVec;
        float timer = 0, angle = 0;
        yield return new WaitUntil(() => {
            if (timer > time)
            {
                return true;
            }

            Time.timeScale = curve.Evaluate(timer/time);
            timer += Time.deltaTime;
            angle = -timer / time * 360;
            curVec = Quaternion.AngleAxis(angle, Vector3.up) * initVec;
            camera.position = target.position + curVec;
            camera.LookAt(target);
            return false;
        });

        // Afterwards heroSpecialCamera is blended back to its Awake pose over 0.3 real seconds.
        // timer/0.3 can pass 1 on the last frame, and Lerp clamps it.
        Vector3 pos = heroSpecialCamera.transform.localPosition;
        Quaternion rot = heroSpecialCamera.transform.localRotation;

        timer = 0;
        yield return new WaitUntil(() =>
        {
            if (timer < 0.3f)
            {
                timer += Time.unscaledDeltaTime;
                heroSpecialCamera.transform.localPosition = Vector3.Lerp(pos, heroSpecialCameraInitPos, timer / 0.3f);
                heroSpecialCamera.transform.localRotation = Quaternion.Lerp(rot, heroSpeicalCameraInitRot, timer / 0.3f);
                return false;
            }
            return true;
        });
        heroSpecialCamera.transform.localPosition = heroSpecialCameraInitPos;
        heroSpecialCamera.transform.localRotation = heroSpeicalCameraInitRot;
    }

    /// <summary>
    /// A null point ends at once and leaves timeScale unchanged. If moveTime is 0 or less, the
    /// camera snaps to the point. t is added before sampling, so the first frame already uses t =
    /// deltaTime.
    /// </summary>
    IEnumerator AttachCameraToPoint(Transform target, CameraPoint cameraPoint)
    {
        if (cameraPoint == null)
        {
            yield break;
        }

        Vector3 initPos = target.position;
        Quaternion initRot = target.rotation;

        float time = cameraPoint.moveTime;

        if (time > 0)
        {
            float t = 0;
            yield return new WaitUntil(() =>
            {
                if (t >= time)
                {
                    return true;
                }
                t += Time.unscaledDeltaTime;

                Time.timeScale = cameraPoint.timeScaleCurve.Evaluate(t / time);
                target.transform.position = Vector3.Lerp(initPos, cameraPoint.point.position, t / time);
                target.transform.rotation = Quaternion.Lerp(initRot, cameraPoint.point.rotation, t / time);
                return false;
            });
        }

        // Snaps to the exact pose. timeScale is left at the curve's end value, and
        // CameraMoveCoroutine keeps it there through the stay.
        Time.timeScale = cameraPoint.timeScaleCurve.Evaluate(1);
        target.transform.position = cameraPoint.point.position;
        target.transform.rotation = cameraPoint.point.rotation;
    }

    /// <summary>
    /// The plain path celebrates and plays the sound. It installs a callback that returns to idle
    /// after "Celebrate" and is never cleared. The fancy path also expects a HeroAnimLogic on
    /// currentModel's root.
    /// </summary>
    public IEnumerator PlayHeroLevelUp(bool fancyCutscene, int upgradedLevel = 1)
    {
        var animLogic = currentModel.GetComponent<HeroAnimLogic>();
        if (!fancyCutscene)
        {
            // do regular Level UP animation
            animLogic.ClearAnimationProps();
            animLogic.OnAnimCelebrate();

            // play a sound
            AudioManager.PlayAudio(m_Audio, sfx_levelup, false);

            // after level up, resume idle animation
            animLogic.onHeroAnimFinished = delegate (HeroAnimLogic _animLogic, string animStateName)
            {
                if (animStateName.Equals("Celebrate"))
                {
                    playAnimIdle();
                }
            };
            yield break;
        }

        // prepare canvas mask
        Singleton<UIGlobalCanvas>.Instance.mask.enabled = true;

        // do the fancy pinballs and cutscene and camera dynamics
        bool fadedWhite = false;
        // The first callback runs once the screen is white, hiding the swap to the special camera
        // and background and the zeroing of three canvas alphas. The second sets the flag awaited
        // below.
        Singleton<UIGlobalCanvas>.Instance.screenFader.FadeWhite(() => {
            mainModelCameraObject.SetActive(false);
            heroSpecialCamera.SetActive(true);
            heroBackground.SetActive(true);
            SingleInstance<MapCanvas>.Instance.GetComponent<CanvasGroup>().alpha = 0;
            SingleInstance<UI_CanvasMainArk>.Instance.GetComponent<CanvasGroup>().alpha = 0;
            SingleInstance<UI_CanvasOverlay>.Instance.GetComponent<CanvasGroup>().alpha = 0;
        }, () => { fadedWhite = true; });

        // disable auto rotation if its active
        if (modelStandPointAutoRotate.enabled)
        {
            modelStandPointAutoRotate.enabled = false;
            modelStandPoint.transform.localRotation = initModelStandPointRotation;
        }

        currentModel.transform.localRotation = Quaternion.Euler(0, 300, 0);

        // do camera dynamics first
        StartCoroutine(CameraMoveCoroutine(heroSpecialCamera.transform,
                                            cameraPoints_levelup,
                                            null,
                                            null));

        // play level up animation
        animLogic.ClearAnimationProps();
        animLogic.OnAnimCelebrate();

        // when hero's level up animation is finished
        animLogic.onHeroAnimFinished = delegate (HeroAnimLogic _animLogic, string animStateName)
        {
            if (!animStateName.Equals("Celebrate"))
            {
                return;
            }
            _animLogic.onHeroAnimFinished = null;

            // set text to be displayed later
            string heroName = "fireknight";
            int heroLv = 1;

            if (m_Character != null && m_Character is Hero)
            {
                Hero hero = m_Character as Hero;
                // hero name
                Singleton<TextDatabase>.Instance.uielementDict
                    .TryGetValue(m_Character.Name.KeepAlphabeticalAndTransToLower(), out heroName);

                // hero level
                heroLv = hero.Level;
            }
                                                                                                    
            // display hero level up ui
            SingleInstance<MapCanvas>.Instance.MapHeroSpecialCanvas.ShowHeroLevelUpText(heroName, heroLv, (Hero)m_Character, upgradedLevel);

            // play a sound
            AudioManager.PlayAudio(m_Audio, sfx_levelup, false);

            // spawn levelup fx
            StartCoroutine(PlayLevelUpFx());
        };

        // wait until city fade out
        yield return new WaitUntil(() => {
            return fadedWhite;
        });

        // CurvatureManager on the main camera stays off for the rest of the cutscene and is turned
        // back on after the fade-out.
        Camera.main.GetComponent<CurvatureManager>().enabled = false;
        SingleInstance<MapCanvas>.Instance.MapHeroSpecialCanvas.gameObject.SetActive(true);
        SingleInstance<MapCanvas>.Instance.MapHeroSpecialCanvas.ShowSkipHint();

        // wait for input to continue
        yield return new WaitUntil(() => {
            // GetMouseButton is true while the button is held, so a press that is still held when
            // the hint appears continues at once.
            return Input.GetMouseButton(0);
        });

        SingleInstance<MapCanvas>.Instance.MapHeroSpecialCanvas.HideHeroUI();
        SingleInstance<MapCanvas>.Instance.MapHeroSpecialCanvas.gameObject.SetActive(false);

        bool fadedOut = false;
        Singleton<UIGlobalCanvas>.Instance.screenFader.FadeOut((string obj) => { fadedOut = true; });
        yield return new WaitUntil(() => {
            return fadedOut;
        });
        Camera.main.GetComponent<CurvatureManager>().enabled = true;

        // Counted in scaled time, so the length depends on the timeScale in effect here.
        yield return new WaitForSeconds(0.1f);

        SingleInstance<MapManager>.Instance.mapCamera.gameObject.SetActive(true);
        mainModelCameraObject.SetActive(true);

        heroSpecialCamera.SetActive(false);
        heroBackground.SetActive(false);
        SingleInstance<MapCanvas>.Instance.GetComponent<CanvasGroup>().alpha = 1f;
        SingleInstance<UI_CanvasMainArk>.Instance.GetComponent<CanvasGroup>().alpha = 1;
        SingleInstance<UI_CanvasOverlay>.Instance.GetComponent<CanvasGroup>().alpha = 1;

        // after level up, resume idle animation
        playAnimIdle();

        // fade back in
        Singleton<UIGlobalCanvas>.Instance.screenFader.FadeIn(null);

        // close backup mask
        Singleton<UIGlobalCanvas>.Instance.mask.enabled = false;

        // retoring camera values
        Time.timeScale = 1.0f;
        heroSpecialCamera.transform.localPosition = heroSpecialCameraInitPos;
        heroSpecialCamera.transform.localRotation = heroSpeicalCameraInitRot;
        currentModel.transform.localRotation = Quaternion.identity;

        // stop all coroutines
        StopAllCoroutines();
    }

    /// <summary>
    /// Follows the fade, camera and UI sequence of the fancy level-up. The camera is an orbit timed
    /// from the evolve clip, and the cutscene adds a pinball and tier text.
    /// </summary>
    public IEnumerator PlayHeroEvolve()
    {
        // prepare mask
        Singleton<UIGlobalCanvas>.Instance.mask.enabled = true;

        // do the fancy pinballs and cutscene and camera dynamics
        bool fadedWhite = false;
        Singleton<UIGlobalCanvas>.Instance.screenFader.FadeWhite(() => {
            mainModelCameraObject.SetActive(false);
            heroSpecialCamera.SetActive(true);
            heroBackground.SetActive(true);
            SingleInstance<MapCanvas>.Instance.GetComponent<CanvasGroup>().alpha = 0f;
            SingleInstance<UI_CanvasMainArk>.Instance.GetComponent<CanvasGroup>().alpha = 0;
            SingleInstance<UI_CanvasOverlay>.Instance.GetComponent<CanvasGroup>().alpha = 0;
        }, () => { fadedWhite = true; });
            
        // disable auto rotation if its active
        if (modelStandPointAutoRotate.enabled)
        {
            modelStandPointAutoRotate.enabled = false;
            modelStandPoint.transform.localRotation = initModelStandPointRotation;
        }
        currentModel.transform.localRotation = Quaternion.identity;

        // get Evolve Animation length
        var heroAnimLogic = currentModel.gameObject.GetComponent<HeroAnimLogic>();
        heroAnimLogic.ClearAnimationProps();
        heroAnimLogic.OnAnimEvolve();
        // One frame passes after OnAnimEvolve before the length of layer 0's current state is read
        // for the orbit duration.
        yield return null;
        float evolveAnimLength = heroAnimLogic.GetAnimator().GetCurrentAnimatorStateInfo(0).length;
        
        // wait until fade out complete
        yield return new WaitUntil(() => {
            return fadedWhite;
        });

        // disable curvature streaming
        Camera.main.GetComponent<CurvatureManager>().enabled = false;

        // prepare for camera dynamics
        bool isHeroEvolveAnimFinished = false;
        // Sets the flag only for "Evolve" and removes itself so it fires once.
        heroAnimLogic.onHeroAnimFinished = delegate (HeroAnimLogic heroAnim, string animName)
        {
            if (animName.Equals("Evolve"))
            {
                heroAnim.onHeroAnimFinished = null;
                isHeroEvolveAnimFinished = true;
            }
        };

        // do the camera dynamics followed by effects
        yield return StartCoroutine(CameraRotateAround(heroSpecialCamera.transform, 
                                                        currentModel.transform,
                                                        evolveAnimLength * evolve_rotateDuration_multiplier,
                                                        evolve_timescale_curve));
        
        // wait for evolve animation to be completely done
        yield return new WaitUntil(() => { return isHeroEvolveAnimFinished; });

        // play a sound
        AudioManager.PlayAudio(m_Audio, sfx_levelup, false);

        // spawn levelup fx
        StartCoroutine(PlayLevelUpFx());

        // spawn new pinball
        SpawnHeroPinball();

        // text
        string heroName = "fireknight";
        // The fallback name and tier 0 remain when m_Character is not a Hero.
        int tier = 0;
        if (m_Character != null && m_Character is Hero)
        {
            Hero hero = m_Character as Hero;
            // hero name
            Singleton<TextDatabase>.Instance.uielementDict
                .TryGetValue(m_Character.Name.KeepAlphabeticalAndTransToLower(), out heroName);
            tier = hero.Tier;
        }

        // display hero evolve ui
        SingleInstance<MapCanvas>.Instance.MapHeroSpecialCanvas.gameObject.SetActive(true);
        SingleInstance<MapCanvas>.Instance.MapHeroSpecialCanvas.ShowHeroEvolveText(heroName, tier);
        
        // About one real second while timeScale is constant and above zero; the orbit leaves
        // timeScale at its last curve value.
        yield return new WaitForSeconds(1f * Time.timeScale);

        // show hint
        SingleInstance<MapCanvas>.Instance.MapHeroSpecialCanvas.ShowSkipHint();

        // wait for input to continue
        yield return new WaitUntil(() => {
            return Input.GetMouseButton(0);
        });

        // hide the UI
        SingleInstance<MapCanvas>.Instance.MapHeroSpecialCanvas.HideHeroUI();
        SingleInstance<MapCanvas>.Instance.MapHeroSpecialCanvas.gameObject.SetActive(false);

        bool fadedOut = false;
        Singleton<UIGlobalCanvas>.Instance.screenFader.FadeOut((string obj) => { fadedOut = true; });
        yield return new WaitUntil(() => {
            return fadedOut;
        });
        Camera.main.GetComponent<CurvatureManager>().enabled = true;

        yield return new WaitForSeconds(0.1f);

        SingleInstance<MapManager>.Instance.mapCamera.gameObject.SetActive(true);
        mainModelCameraObject.SetActive(true);

        heroSpecialCamera.SetActive(false);
        heroBackground.SetActive(false);
        SingleInstance<MapCanvas>.Instance.GetComponent<CanvasGroup>().alpha = 1f;
        SingleInstance<UI_CanvasMainArk>.Instance.GetComponent<CanvasGroup>().alpha = 1;
        SingleInstance<UI_CanvasOverlay>.Instance.GetComponent<CanvasGroup>().alpha = 1;

        // after evolving, resume idle animation
        playAnimIdle();

        // fade back in
        Singleton<UIGlobalCanvas>.Instance.screenFader.FadeIn(null);

        // close backup mask
        Singleton<UIGlobalCanvas>.Instance.mask.enabled = false;

        // retoring camera values
        Time.timeScale = 1.0f;
        heroSpecialCamera.transform.localPosition = heroSpecialCameraInitPos;
        heroSpecialCamera.transform.localRotation = heroSpeicalCameraInitRot;
        // Removes the orbiting ball created by SpawnHeroPinball.
        Destroy(heroPinballGroup);

        // stop all coroutines
        StopAllCoroutines();

        // display pending icon
        if (Singleton<CommunicationController>.Instance.heroDataTransferring 
            && pendingIcon == null)
        {
            var pendingIconPrefab = Resources.Load<GameObject>("Prefabs/UI/UIPendingIcon");
            pendingIcon = Instantiate(pendingIconPrefab, SingleInstance<UI_CanvasOverlay>.Instance.HeroInformationPanel.transform);
            pendingIcon.transform.SetAsLastSibling();

            Singleton<CommunicationController>.Instance.heroDataPendingIconList.Add(pendingIcon);
        }
    }
    #endregion
    
    /// <summary>
    /// setNormalAmbientValues must run before setAmbientValues, or the snapshot would hold the
    /// viewer's values. Two activate calls without a deactivate between them have the same effect,
    /// so revert would then restore the viewer's lighting.
    /// </summary>
    public void activate()
    {
        SingleInstance<MapManager>.Instance.currentMap.mapZoneHandler.is3dModelHandlerActive = true;

        #region lighting
        setNormalAmbientValues();
        setAmbientValues();

        if (otherDirectionalLight != null)
        {
            otherDirectionalLight.SetActive(true);
        }

        mapDirectionalLight = SingleInstance<MapManager>.Instance.currentMap.mainLight.gameObject;
        if (mapDirectionalLight != null)
        {
            mapDirectionalLight.SetActive(false);
        }
        #endregion

        // Keeps a prop view on the prop camera rather than also enabling the main one.
        if (!propModelCameraObject.activeSelf)
        {
            mainModelCameraObject.SetActive(true);
        }
        modelGroup.SetActive(true);

        // Shows again a model that deactivate hid.
        if (currentModel != null)
        {
            currentModel.SetActive(true);
        }
    }

    /// <summary>
    /// Does anything only while a viewer camera is active, so a second call does not run the revert
    /// again. timer is set to 15 here.
    /// </summary>
    public void deactivate()
    {
        if (mainModelCameraObject.activeSelf || propModelCameraObject.activeSelf)
        { 
            #region lighting
            revertAmbientValues();
            if (otherDirectionalLight != null)
            {
                otherDirectionalLight.SetActive(false);
            }

            mapDirectionalLight = SingleInstance<MapManager>.Instance.currentMap.mainLight.gameObject;
            if (mapDirectionalLight != null)
            {
                mapDirectionalLight.SetActive(true);
            }
            #endregion

            timer = 15;
            mainModelCameraObject.SetActive(false);
            propModelCameraObject.SetActive(false);
            modelGroup.SetActive(false);
            if (otherDirectionalLight != null) otherDirectionalLight.SetActive(false);

            SingleInstance<MapManager>.Instance.currentMap.mapZoneHandler.is3dModelHandlerActive = false;

            if (currentModel != null)
            {
                currentModel.SetActive(false);
            }
        }
    }
    
    #region setting ambient lighting values
    /// <summary>
    /// Copies the scene's current ambient colours, intensity and fog distances.
    /// </summary>
    public void setNormalAmbientValues()
    {
        nSkyColor = RenderSettings.ambientSkyColor;
        nEquatorColor = RenderSettings.ambientEquatorColor;
        nGroundColor = RenderSettings.ambientGroundColor;
        nAmbientIntensity = RenderSettings.ambientIntensity;

        previousFogStartDisatnce = RenderSettings.fogStartDistance;
        previousFogEndDistance = RenderSettings.fogEndDistance;
    }

    /// <summary>
    /// The integer fog distances become floats when assigned, e.g. 10 → 10.0.
    /// </summary>
    public void setAmbientValues()
    {
        RenderSettings.ambientSkyColor = skyColor;
        RenderSettings.ambientEquatorColor = equatorColor;
        RenderSettings.ambientGroundColor = groundColor;
        RenderSettings.ambientIntensity = ambientIntensity;
        RenderSettings.fogStartDistance = fogStartDistance;
        RenderSettings.fogEndDistance = fogEndDistance;
    }

    /// <summary>
    /// Writes back whatever setNormalAmbientValues last stored.
    /// </summary>
    public void revertAmbientValues()
    {
        RenderSettings.ambientSkyColor = nSkyColor;
        RenderSettings.ambientEquatorColor = nEquatorColor;
        RenderSettings.ambientGroundColor = nGroundColor;
        RenderSettings.ambientIntensity = nAmbientIntensity;

        RenderSettings.fogStartDistance = previousFogStartDisatnce;
        RenderSettings.fogEndDistance = previousFogEndDistance;
    }
    #endregion
}
