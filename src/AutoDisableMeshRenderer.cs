using UnityEngine;

/// <summary>
/// Keeps the object's meshes hidden from the start until Show is called; Hide hides them again.
/// </summary>
public class AutoDisableMeshRenderer : MonoBehaviour
{
    MeshRenderer[] meshRenderers;

    void Awake()
    {
        meshRenderers = GetComponentsInChildren<MeshRenderer>(true);
        Hide();
    }

    public void Show()
    {
        SetVisible(true);
    }

    public void Hide()
    {
        SetVisible(false);
    }

    void SetVisible(bool visible)
    {
        if (meshRenderers == null)
        {
            meshRenderers = GetComponentsInChildren<MeshRenderer>(true);
        }
        foreach (MeshRenderer r in meshRenderers)
        {
            r.enabled = visible;
        }
    }
}
