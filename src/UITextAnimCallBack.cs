/*
 * Caches the AudioSource on enable, and when DropDown runs plays its clip through AudioManager,
 * doing nothing if there is none.
 */
using UnityEngine;

public class UITextAnimCallBack : MonoBehaviour
{
    AudioSource m_Audio;

    private void OnEnable()
    {
        m_Audio = GetComponent<AudioSource>();
    }

    public void DropDown()
    {
        if (m_Audio != null)
        {
            AudioManager.PlayAudio(m_Audio, m_Audio.clip);
        }
    }

}
