/*
 * Plays a stab sound and animation when a collider passing the hitLayer test enters the trigger.
 * Nothing in this class clears isStabbing, so further hits are ignored until something else resets
 * it.
 */
using UnityEngine;

public class SwordLogicMetalBall : MonoBehaviour
{
    [HideInInspector]
    public LayerMask hitLayer;
    public Animator swordAnim;
    public bool isStabbing;
    public AudioClip audio_stab;
    private void OnTriggerEnter(Collider other)
    {
        if(CustomMethods.HasLayer(other.gameObject,hitLayer.value) && !isStabbing)
        {
            AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_FX, audio_stab);
            isStabbing = true;
            this.swordAnim.gameObject.SetActive(true);
            this.swordAnim.Play("Stab", -1, 0f);
        }
    }
}
