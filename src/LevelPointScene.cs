/*
 * Drives the visual model of a level point: star marbles, inner and outer mesh materials, an
 * optional puzzle chest, and the Pop and Drop animations with their sound and particles. Awake
 * resets everything to the unfinished look, and LevelPoint.Init then calls Init with the saved
 * star count and the elite and challenge results. LevelPoint.Unlock uses Drop, and OnDrop
 * completes the landing by spawning effects, making the parent LevelPoint the map's current point,
 * showing its name label and restarting the particles.
 */
using UnityEngine;

public class LevelPointScene : MonoBehaviour {
    [Header("Reference")]
    public Renderer innerMesh_Renderer;
    public Renderer outterMesh_Renderer;
    public Material unfinish_Mat;
    public Material finished_Mat;
    public GameObject dropFXPrefab;
    Animator anim;
    CameraShakeLanvirel cameraShake;

    [Header("Stars")]
    public GameObject[] stars; //black marble
    public Material goldMat;
    public Material blackMat;

    [Header("Puzzle")]
    public bool isPuzzle;
    public GameObject chest_locked;
    public GameObject chest_unlocked;

    [Header("SFX")]
    public AudioClip sfx_drop;

    // Audio component
    AudioSource m_Audio;

    // Particle Systems
    private ParticleSystem[] particleSystems;

    private void Awake()
    {
        anim = GetComponentInChildren<Animator>();
        m_Audio = GetComponentInChildren<AudioSource>();
        particleSystems = GetComponentsInChildren<ParticleSystem>();

        // Stars are set through .material, which gives each renderer its own material instance;
        // the meshes below swap the shared material instead.
        for (int i = 0; i < stars.Length; i++ )
        {
            stars[i].GetComponent<Renderer>().material = blackMat;
        }

        if (innerMesh_Renderer != null)
            innerMesh_Renderer.sharedMaterial = unfinish_Mat;
        if (outterMesh_Renderer != null)
            outterMesh_Renderer.sharedMaterial = unfinish_Mat;
    }

    public void Init(bool displayStar, int normalStar, bool passElite, bool passChallenge)
    {
        if (displayStar)
        {
            // Only the first normalStar stars turn gold, capped at the array size: 5 stars earned
            // with 3 marbles lights all 3.
            for (int i = 0; i < Mathf.Min(normalStar, stars.Length); i++)
            {
                stars[i].GetComponent<Renderer>().material = goldMat;
            }
        }

		if (passElite && innerMesh_Renderer != null)
        {
			innerMesh_Renderer.sharedMaterial = finished_Mat;
        }
		if (passChallenge && outterMesh_Renderer != null)
        {
			outterMesh_Renderer.sharedMaterial = finished_Mat;
        }

        if (isPuzzle)
        {
            // Any earned star opens the chest; with none, only the locked chest is switched on and
            // the unlocked one keeps its current state.
            if (normalStar > 0)
            {
                if (chest_unlocked != null)
                    chest_unlocked.SetActive(true);
                if (chest_locked != null)
                    chest_locked.SetActive(false);
            }
            else
            {
                if (chest_locked != null)
                    chest_locked.SetActive(true);
            }
        }
    }
    
    public void Pop()
    {
        if (anim != null)
            anim.Play("Pop");
    }

    public void Drop()
    {
        // Lifts the model 18 units along its local up axis, then stops and clears the particles
        // before the Drop animation; OnDrop plays them again.
        transform.Translate(Vector3.up * 18f);
        for (int i = 0; i < particleSystems.Length; i++)
        {
            particleSystems[i].Stop();
            particleSystems[i].Clear();
        }
        if (m_Audio != null)
            AudioManager.PlayAudio(m_Audio, sfx_drop, false);
        if (anim != null)
            anim.Play("Drop");
    }

    public void OnDrop()
    {
        if ( dropFXPrefab != null)
        {
            // The effect spawns at ground height (y = 0) directly under the model.
            Instantiate(dropFXPrefab, new Vector3(transform.position.x, 0f, transform.position.z),
                        dropFXPrefab.transform.rotation);
        }

        if (transform.parent.GetComponent<LevelPoint>() != null)
            SingleInstance<MapManager>.Instance.currentMap.currentPoint = transform.parent.GetComponent<LevelPoint>();
        SingleInstance<MapCanvas>.Instance.mapCamera.placeIndicator();

        // Exceptions here, such as a parent without a LevelPoint, are swallowed, so the camera
        // shake and particles below still run.
        try
        {
            if (transform.parent.GetComponent<LevelPoint>().ui_name != null)
                transform.parent.GetComponent<LevelPoint>().ui_name.SetActive(true);
        }
        catch (System.Exception)
        {
        }

        SingleInstance<PinballUtility>.Instance.CameraShake(0.4f, 0.2f, 50f, 0, false);

        for (int i = 0; i < particleSystems.Length; i++)
        {
            particleSystems[i].Play();
        }
    }
}
