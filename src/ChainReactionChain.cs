/*
 * Ties a chain effect between two anchor objects. Initialize stores the anchors, and each Update
 * moves this object to their midpoint and aims it along the gap. Update then sets the trail
 * particles' speed and emission from half the gap, and lays out the LineRenderer points, texture
 * scroll and tiling. It also stretches the BoxCollider to the full gap. When either anchor is gone
 * or inactive, the object switches itself off, so Initialize has to run before it is enabled.
 */
using UnityEngine;

public class ChainReactionChain : MonoBehaviour
{
    public ParticleSystem particle_chain_trail_1;
    public ParticleSystem particle_chain_trail_2;
    /// <summary>
    /// Particles emitted per unit of particle speed: at a speed of 2, the rate is 0.6 × 2 = 1.2 per
    /// second.
    /// </summary>
    public float emissionRateToSpeed = 0.6f;
    
    [Header("Line Renderer")]
    public float lineOffsetSpeed = 10f;

    LineRenderer line;
    Vector3[] line_points;
    int line_points_num = 20;
    Vector2 lineOffset = new Vector2();
    Vector2 lineTiling = Vector2.one;

    BoxCollider m_Collider;
    /// <summary>
    /// The collider's starting size is cached so that Update changes only z and keeps the x and y
    /// set on the prefab.
    /// </summary>
    Vector3 m_Collider_Size;

    GameObject anchor_1, anchor_2;
    Vector3 posDiff;

    /// <summary>
    /// Each Emission wraps one trail's main and emission modules, so Update can write new speed and
    /// rate values every frame.
    /// </summary>
    Emission emission1;
    Emission emission2;

    void Awake()
    {
        emission1 = new Emission(particle_chain_trail_1);
        emission2 = new Emission(particle_chain_trail_2);

        m_Collider = GetComponent<BoxCollider>();
        m_Collider_Size = m_Collider.size;

        line = GetComponent<LineRenderer>();
        line_points = new Vector3[line_points_num];
    }

    void Update()
    {
        if (anchor_1 != null && anchor_1.gameObject.activeSelf && 
            anchor_2 != null && anchor_2.gameObject.activeSelf)
        {

            // The object sits at the midpoint and looks along anchor_1 → anchor_2, so its local z
            // axis spans the chain.
            transform.position = (anchor_1.transform.position + anchor_2.transform.position) / 2f;
            posDiff = anchor_2.transform.position - anchor_1.transform.position;
            var dist = posDiff.magnitude;
            transform.rotation = Quaternion.LookRotation(posDiff);
        
            // Both trails use the speed from trail 1's lifetime, taken over half the gap: a gap of
            // 8 with a lifetime of 2 gives 4 / 2 = 2.
            var speed = CalculateParticleSpeed(dist/2, particle_chain_trail_1);
            AdjustEmissionRateDueToSpeed(emission1, speed);
            AdjustEmissionRateDueToSpeed(emission2, speed);

            for (int i = 0; i < line_points.Length; i++)
            {
                // Point i sits i/20 of the way from anchor_1, so the points as computed only reach
                // 19/20 of the gap.
                line_points[i] = anchor_1.transform.position + i * 
                                 (anchor_2.transform.position - anchor_1.transform.position) / line_points_num;
            }
            // The last point is set to anchor_2 so the line ends exactly on the second anchor.
            line_points[line_points.Length - 1] = anchor_2.transform.position;
            line.SetPositions(line_points);

            lineOffset.x += lineOffsetSpeed * Time.deltaTime;

            // Chains longer than 10 units repeat the texture twice along the line, so it does not
            // stretch as much.
            if (dist > 10)
            {
                lineTiling.Set(2, 1);
            }
            else
            {
                lineTiling.Set(1, 1);
            }

            line.material.mainTextureScale = lineTiling;
            line.material.mainTextureOffset = lineOffset;

            if (m_Collider != null)
            {
                // The collider is centred on the midpoint and turned along the gap, so a z size
                // equal to the distance reaches from anchor to anchor.
                m_Collider_Size.z = dist;
                m_Collider.size = m_Collider_Size;
            }
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    public void Initialize(GameObject anchor1, GameObject anchor2)
    {
        anchor_1 = anchor1;
        anchor_2 = anchor2;
    }


    private float CalculateParticleSpeed(float distance, ParticleSystem particle)
    {
        // Speed is the distance a particle must cover within its constant start lifetime. Only the
        // curve's constant value is read.
        var speed = distance / particle.main.startLifetime.constant;
        return speed;
    }
    private void AdjustEmissionRateDueToSpeed(Emission emission, float speed)
    {
        // MinMaxCurve is a struct, so the changed copy must be assigned back to the module
        // property for the particle system to see it.
        emission.mainStartSpeed.constant = speed;
        emission.mainModule.startSpeed = emission.mainStartSpeed;
        
        // Only constantMax changes. If the curve is in a mode that reads other fields, the scaled
        // value has no effect.
        emission.emissionRate.constantMax = emissionRateToSpeed * speed;
        emission.emissionModule.rateOverTime = emission.emissionRate;
    }

    public struct Emission
    {
        public ParticleSystem.MinMaxCurve mainStartSpeed;
        public ParticleSystem.MainModule mainModule;
        public ParticleSystem.EmissionModule emissionModule;
        public ParticleSystem.MinMaxCurve emissionRate;

        public Emission(ParticleSystem particle)
        {
            mainModule = particle.main;
            mainStartSpeed = mainModule.startSpeed;
            emissionModule = particle.emission;
            emissionRate = emissionModule.rateOverTime;
        }
    }

}
