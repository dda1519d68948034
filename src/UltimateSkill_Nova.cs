/*
 * Plays a nova particle effect when the skill is cast: the prefab is loaded from Resources on
 * first use and placed 15 units along negative forward from the current stage's position.
 */
using UnityEngine;

public class UltimateSkill_Nova : UltimateSkill
{

    GameObject particle_nova_prefab;
    Vector3 novaCenter;

    public override void CastSkillBegan(GameObject target, Vector3 position)
    {
        base.CastSkillBegan(target, position);
        if (particle_nova_prefab == null)
        {
            particle_nova_prefab = UnityEngine.Resources.Load("Prefabs/Particles/Particle_Nova") as GameObject;
        }

        novaCenter = SingleInstance<BattleController>.Instance.CurrentStage.transform.position - Vector3.forward * 15;
        GameObject go = Instantiate(particle_nova_prefab, novaCenter, particle_nova_prefab.transform.rotation);
    }
}
