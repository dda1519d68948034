using UnityEngine;

/// <summary>
/// Draws a group of pieces as one merged mesh until Resume brings the separate pieces back, as a
/// wall does before it breaks apart.
/// </summary>
public class MeshMerger : MonoBehaviour
{
    public Renderer mergedRenderer;

    Renderer[] pieces = new Renderer[0];

    void Awake()
    {
        if (mergedRenderer == null)
        {
            return;
        }
        pieces = GetComponentsInChildren<Renderer>(true);
        foreach (Renderer piece in pieces)
        {
            piece.enabled = piece == mergedRenderer;
        }
    }

    public void Resume()
    {
        foreach (Renderer piece in pieces)
        {
            piece.enabled = piece != mergedRenderer;
        }
    }
}
