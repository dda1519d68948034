/*
 * Maps each element type to a fixed color, with one set for general element tinting and a parallel
 * set for the ball's beam light. The beam set repeats the same RGB values with alpha 180/255,
 * about 0.71, while None stays opaque white.
 */
using UnityEngine;

public static class ElementColor
{
    private static Color color_none = Color.white;
    /// <summary>
    /// Channels are written as byte values over 255, so 213f / 255 is about 0.835; alpha defaults
    /// to 1.
    /// </summary>
    private static Color color_fire = new Color(213f / 255, 0f, 0f);
    private static Color color_water = new Color(0f, 123 / 255f, 180f / 255f);
    private static Color color_electricity = new Color(255f / 255, 186f / 255f, 0f);
    private static Color color_nature = new Color(7f / 255, 139 / 255f, 0f);


    private static Color beamLight_color_none = Color.white;
    private static Color beamLight_color_fire = new Color(213f / 255, 0f, 0f, 180f / 255f);
    private static Color beamLight_color_water = new Color(0f, 123 / 255f, 180f / 255f, 180f / 255f);
    private static Color beamLight_color_electricity = new Color(255f / 255, 186f / 255f, 0f, 180f / 255f);
    private static Color beamLight_color_nature = new Color(7f / 255, 139 / 255f, 0f, 180f / 255f);


    public static Color GetElementColor(ElementType elementType)
    {
        switch (elementType)
        {
            case ElementType.None:
                return color_none;
            case ElementType.Fire:
                return color_fire;
            case ElementType.Water:
                return color_water;
            case ElementType.Electricity:
                return color_electricity;
            case ElementType.Nature:
                return color_nature;
            // Element values without a case fall back to white, the same color as None.
            default:
                return Color.white;
        }
    }

    /// <summary>
    /// Uses the same mapping as GetElementColor but returns the translucent beam-light colors.
    /// </summary>
    public static Color GetBallBeamLightColor(ElementType elementType)
    {
        switch (elementType)
        {
            case ElementType.None:
                return beamLight_color_none;
            case ElementType.Fire:
                return beamLight_color_fire;
            case ElementType.Water:
                return beamLight_color_water;
            case ElementType.Electricity:
                return beamLight_color_electricity;
            case ElementType.Nature:
                return beamLight_color_nature;
            default:
                return Color.white;
        }
    }
}
