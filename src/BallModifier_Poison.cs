/*
 * Makes a ball poison the enemies it hits. While enabled it shows a particle effect on the ball
 * and pushes a tint onto it, and OnDisable undoes both. Each hit on an enemy that can take effects
 * adds a pooled poisoned effect, or adds a stack if one is already present.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BallModifier_Poison : BallModifier
{
    private GameObject poisonParticleInstance;
    
    string poisonParticlePath = GlobalGameAssetManager.GetResourcePath("PinballOnPoison", PrefabsGenre.Particles);

    Color poisonBallTint = new Color(30f / 255f, 0, 110 / 255f);
    EffectableObjectColorMod colorMod;

    BattleEffect.BasicParam poisonEffectParam;

    protected override void Awake()
    {
        base.Awake();
        
        colorMod = new EffectableObjectColorMod(
            "ballModPoison", 
            true, 
            Color.white,
            true,
            poisonBallTint 
        );

        poisonEffectParam.initDegree = 1f;
        
        if (poisonParticleInstance != null)
        {
            poisonParticleInstance.SetActive(false);
        }

        ignoreNormalBounceBallHitModifier = true;
        
        // Asks the shared effect pool to hold 20 poisoned effects for HitTarget to draw from.
        Singleton<BattleEffectPool>.Instance.AddPooledList(BattleEffectName.poisoned, 20);
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // The particle is loaded once and reused across enable cycles, and is parented to the ball
        // at its origin each time.
        if (poisonParticleInstance == null)
        {
            poisonParticleInstance =
                GlobalGameAssetManager.LoadAndInstantiate(poisonParticlePath, Vector3.zero, null);
        }
        poisonParticleInstance.transform.SetParent(transform);
        poisonParticleInstance.transform.localPosition = Vector3.zero;
        poisonParticleInstance.SetActive(true);

        ExecuteEvents.Execute<IChangeColorMod>(pinballGameLogic.gameObject, null,
            (x, y) => x.PushColorChange(colorMod));
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        poisonParticleInstance.SetActive(false);
        // The tint is removed by the name given to colorMod in Awake, matching the push in
        // OnEnable.
        ExecuteEvents.Execute<IChangeColorMod>(pinballGameLogic.gameObject, null,
            (x, y) => x.RemoveColorChange(colorMod.name));
    }

    public override void HitTarget(GameObject target)
    {
        base.HitTarget(target);
        
        if (target.HasLayer(GlobalSettings.enemyLayer))
        {
            if (ExecuteEvents.CanHandleEvent<IEffectable>(target))
            {
                var iEffectable = target.GetComponent<IEffectable>();
            
                var poisonEffect = iEffectable.GetEffect(BattleEffectName.poisoned);
                // A missing effect is drawn from the pool, and nothing is added if the pool
                // returns null; an existing effect only gains one stack.
                if (poisonEffect == null)
                {
                    var effect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.poisoned, owner);
                    if (effect != null)
                    {
                        ExecuteEvents.Execute<IEffectable>(target, null, 
                            (x, y) => x.Add(effect));
                    }
                }
                else
                {
                    poisonEffect.AddStack(1);
                }
            }
        }
    }
}
