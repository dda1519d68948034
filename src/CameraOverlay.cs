/*
 * Draws the assigned texture stretched over the whole screen on each GUI pass, using opacity as
 * its alpha.
 */
using UnityEngine;

public class CameraOverlay : MonoBehaviour
{
    public Texture sunlight;
    public float opacity;
    
    void Start()
    {

    }

    void Update()
    {

    }

    void OnGUI()
    {
        Color old_gui_color = GUI.color;
        GUI.color = new Color(old_gui_color.r, old_gui_color.g, old_gui_color.b, opacity);
        GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height),sunlight);
        // Restores the previous GUI color so later GUI drawing is not faded.
        GUI.color = old_gui_color;
    }
}
