/*
 * Switches the hero's facial expression by moving the face material's texture offset. Each
 * FaceAnim's uvOffset is multiplied by about one third, so (1, 2) becomes about (0.333, 0.667). An
 * expression can be chosen by index, by name or at random, and pressing F plays a random one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class HeroFaceAnimLogic : MonoBehaviour, CharacterFaceAnim {
    public const float uvOffsetMultiplier = 0.333333f;

    public Renderer m_Face;
    public List<FaceAnim> faceAnimList = new List<FaceAnim>();

    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
        if(Input.GetKeyDown(KeyCode.F))
        {
            // Goes through ExecuteEvents, so every CharacterFaceAnim component on this GameObject
            // responds, not only this one.
            ExecuteEvents.Execute<CharacterFaceAnim>(gameObject, null, delegate (CharacterFaceAnim x, BaseEventData y) {
                x.PlayerRandomAnim();
            });
        }
	}

    public void PlayerRandomAnim()
    {
        if (faceAnimList.Count > 0)
        {
            // Random.Range with int arguments excludes the upper bound, so the index is always
            // valid.
            int rand = UnityEngine.Random.Range(0, faceAnimList.Count);
            PlayFaceAnim(rand);
        }
    }

    public void PlayFaceAnim(string name)
    {
        for (int i = 0; i < faceAnimList.Count; ++i)
        {
            FaceAnim faceAnim = faceAnimList[i];
            // The first entry with a matching name is played; if there is no match, nothing
            // happens.
            if (faceAnim.name.Equals(name))
            {
                Play(faceAnim);
                break;
            }
        }
    }

    public void PlayFaceAnim(int id)
    {
        // Ids at or past the list count are ignored.
        if (id < faceAnimList.Count)
        {
            FaceAnim faceAnim = faceAnimList[id];
            Play(faceAnim);
        }
    }

    void Play(FaceAnim anim)
    {
        if(m_Face != null)
        {
            // Renderer.material gives this renderer its own material instance, so other renderers
            // sharing the material keep their offset.
            m_Face.material.mainTextureOffset = anim.uvOffset * uvOffsetMultiplier;
        }
    }
}
