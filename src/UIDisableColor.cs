using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tints a UI graphic with the disabled color and gives it back its own color.
/// </summary>
public class UIDisableColor : MonoBehaviour
{
    private Graphic graphic;
    private Color originalColor;
    private bool isDisabled;

    public void Disable(Color disableColor)
    {
        if (graphic == null)
        {
            graphic = GetComponent<Graphic>();
        }
        if (!isDisabled)
        {
            originalColor = graphic.color;
            isDisabled = true;
        }
        graphic.color = disableColor;
    }

    public void Enable()
    {
        if (isDisabled)
        {
            graphic.color = originalColor;
            isDisabled = false;
        }
    }
}
