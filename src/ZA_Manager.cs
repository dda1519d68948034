using UnityEngine;

/// <summary>
/// Zombie attachments: accessories a zombie may wear. When the zombie is enabled up to
/// maxAttachmentsOnAZombie of them, picked at random, are shown; clearAttachments takes them all
/// off (for example to make room for a hat).
/// </summary>
public class ZA_Manager : MonoBehaviour
{
    public GameObject[] attachments = new GameObject[0];
    public int maxAttachmentsOnAZombie = 1;

    void OnEnable()
    {
        clearAttachments();
        CustomMethods.ShuffleArray(attachments);
        for (int i = 0; i < attachments.Length && i < maxAttachmentsOnAZombie; i++)
        {
            if (attachments[i] != null)
            {
                attachments[i].SetActive(true);
            }
        }
    }

    public void clearAttachments()
    {
        foreach (GameObject attachment in attachments)
        {
            if (attachment != null)
            {
                attachment.SetActive(false);
            }
        }
    }
}
