using UnityEngine;

/// <summary>
/// Widens the map camera's culling: extraCullheight and newarr extend what it keeps drawing beyond
/// its view; the ark panel sets both to zero while it covers the map.
/// </summary>
public class FustrumHandler : MonoBehaviour
{
    public float extraCullheight;
    public float newarr;
}
