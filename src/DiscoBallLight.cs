/*
 * Makes a disco ball flicker by switching between two emissive texture offsets, tinting both the
 * emission and a sibling Light with a random gradient color at each switch. Awake finds a Light
 * under the parent and disables this component if none exists. Update counts a timer down and
 * alternates the light's range between full and a fraction.
 */
using UnityEngine;

public class DiscoBallLight : MonoBehaviour
{
    private Renderer m_Renderer;
    private int emissiveTexID;
    private int emissiveColorID;
    private float changeEmissiveUVTimer;
    private Vector2[] uv;
    public float changeEmissiveUVInterval = 0.5f;

    /// <summary>
    /// Index into uv for the next switch; it starts at 1, so the first switch uses the half offset
    /// and the reduced range.
    /// </summary>
    private int id = 1;

    public Gradient lightColor;

    private Light m_Light;
    private float lightRadius;
    /// <summary>
    /// Fraction of the original range used on alternate switches; 0.5 with a range of 10 gives 5.
    /// </summary>
    public float lightRadiusDiff = 0.5f;

    private void Awake()
    {
        m_Renderer = GetComponent<Renderer>();
        emissiveTexID = Shader.PropertyToID("_EmissiveTex");
        emissiveColorID = Shader.PropertyToID("_EmissiveColor");

        uv = new Vector2[2]
            {
                Vector2.zero,
                new Vector2(0.0f, 0.5f)
            };

        changeEmissiveUVTimer = changeEmissiveUVInterval;

        m_Light = transform.parent.GetComponentInChildren<Light>();
        if (m_Light)
        {
            lightRadius = m_Light.range;
        }
        else
        {
            enabled = false;
        }
    }

    private void Update()
    {
        if (m_Light == null)
        {
            return;
        }

        // A switch happens on the frame after the timer drops below zero, and the timer then
        // reloads with the interval.
        if (changeEmissiveUVTimer > 0.0f)
        {
            changeEmissiveUVTimer -= Time.deltaTime;
        }
        else if (changeEmissiveUVTimer < 0.0f)
        {
            changeEmissiveUVTimer = changeEmissiveUVInterval;
            Color clr = lightColor.Evaluate(Random.Range(0.0f, 1.0f));
            // Reading material gives this renderer its own material instance, so other objects
            // sharing the material are not tinted.
            m_Renderer.material.SetTextureOffset("_EmissiveTex", uv[id]);
            m_Renderer.material.SetColor(emissiveColorID, clr);
            if (m_Light)
            {
                // id 0 restores the full range and id 1 uses the reduced one, in step with the
                // texture offset.
                m_Light.range = (id == 0 ? lightRadius : lightRadius * lightRadiusDiff);
                m_Light.color = clr;
            }

            id += 1;
            if (id >= uv.Length)
            {
                id = 0;
            }
        }
    }
}
