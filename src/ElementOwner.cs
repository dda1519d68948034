/*
 * Holds the element of a Zombie character and manages a floating indicator that compares that
 * element with the current hero's. The character arrives through IAttributeContainerReference.
 * SetElement decides which element the character may take and passes it to renderers, listeners
 * and equipment. The indicator is spawned from the pool on first use and follows the head position
 * every frame. It is shown when strategy mode starts or the hero switches, hidden when strategy
 * mode ends, and returned to the pool when this component is disabled.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(GenericCharacterBody))]
public class ElementOwner : MonoBehaviour, IAttributeContainerReference<Character>, IElemental {
    public ElementType elementType;
	private ElementRenderer[] elementRenderers;
	/// <summary>
	/// Resolved once, when the class is first used, and shared by every instance.
	/// </summary>
	private static string ui_elementRelation_path = GlobalGameAssetManager.GetResourcePath("UI_ElementRelation_Indicator", PrefabsGenre.UI);
    /// <summary>
    /// Pooled indicator instance. It stays null until ShowUIIndicator first runs, and is cleared
    /// when returned to the pool.
    /// </summary>
    private GameObject elementRelationIndicatorUIInstance;

    GenericCharacterBody characterBody;

    private GameObject ui_elementRelation_prefab;
    public float spawnElementRelationUIHeight = 1f;
    public Vector3 ui_offset = Vector3.zero;
	private Vector3 ui_elementRelationIndicator_Pos = Vector3.zero;

    /// <summary>
    /// Null until SetClassInstance receives a Zombie. Until then, SetElement does nothing and
    /// GetElement returns None.
    /// </summary>
    Zombie character;
    public Action<ElementType> delegateOnElementChanged;

    void OnEnable()
	{
		BattleController.OnEnterStrategyModeCallbackList.Add(HandleOnEnterStrategyMode);
		BattleController.OnExitStrategyModeCallbackList.Add(HandleOnExitStrategyMode);
		HeroSequence.OnSwitchedHeroCallbackList.Add(HeroSequence_OnSwitchedHero);
	}

    void OnDisable()
	{
		BattleController.OnEnterStrategyModeCallbackList.Remove(HandleOnEnterStrategyMode);
		BattleController.OnExitStrategyModeCallbackList.Remove(HandleOnExitStrategyMode);
		HeroSequence.OnSwitchedHeroCallbackList.Remove(HeroSequence_OnSwitchedHero);
		StopAllCoroutines();
		if(elementRelationIndicatorUIInstance != null && elementRelationIndicatorUIInstance.activeSelf)
		{
			// The instance is pooled only if it is active. An indicator already hidden by leaving
			// strategy mode keeps its reference and is reused on the next show.
			SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(elementRelationIndicatorUIInstance, false);
			elementRelationIndicatorUIInstance = null;
		}
	}

    void Awake () 
    {
        characterBody = GetComponent<GenericCharacterBody>();
	    // Passing true includes renderers on inactive children, so they also receive element
	    // changes.
	    elementRenderers = GetComponentsInChildren<ElementRenderer>(true);
	}

    void Update () 
    {
        if(elementRelationIndicatorUIInstance != null)
        {
			// Repeats the SpawnPosition calculation so the indicator tracks the head while it
			// moves.
			if(characterBody != null && characterBody.headTop != null)
			{
				ui_elementRelationIndicator_Pos = (characterBody.headTop.position + ui_offset);
			}
			else
			{
				ui_elementRelationIndicator_Pos = transform.position;
				// Without a head point, the world height is replaced by twice the object's scale.
				// For example, a local y scale of 1.5 puts the indicator at height 3 whatever the
				// object's own y.
				ui_elementRelationIndicator_Pos.y = transform.localScale.y * 2;
			}
            elementRelationIndicatorUIInstance.transform.position = ui_elementRelationIndicator_Pos;
        }
	}

    Vector3 SpawnPosition
    {
        get
        {
			
            if(characterBody != null && characterBody.headTop != null)
            {
                ui_elementRelationIndicator_Pos = (characterBody.headTop.position + ui_offset);
            }
            else
            {
                ui_elementRelationIndicator_Pos = transform.position;
                ui_elementRelationIndicator_Pos.y = transform.localScale.y * 2;
            }
            return ui_elementRelationIndicator_Pos;
        }
    }

    private void SpawnUIIndicator()
	{
		if (ui_elementRelation_prefab == null) {
			ui_elementRelation_prefab = Resources.Load<GameObject> (ui_elementRelation_path);
		}

		// The pool may return null. In that case nothing is shown, and the next ShowUIIndicator
		// call tries to spawn again.
		elementRelationIndicatorUIInstance = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(ui_elementRelation_prefab, SpawnPosition, SingleInstance<WorldUILogic>.Instance.transform);
		if (elementRelationIndicatorUIInstance != null) {
            // Parents the instance to the world UI again and sets scale 1.2, in case the pool
            // hands back an object with another parent or scale.
            elementRelationIndicatorUIInstance.transform.SetParent(SingleInstance<WorldUILogic>.Instance.transform);
			elementRelationIndicatorUIInstance.transform.localScale = Vector3.one*1.2f;
			elementRelationIndicatorUIInstance.SetActive(true);
		}
	}


	public void ShowUIIndicator(bool keepUI = false)
	{
		if (elementRelationIndicatorUIInstance == null) {
			SpawnUIIndicator();
		}

		if (elementRelationIndicatorUIInstance != null) {
			elementRelationIndicatorUIInstance.SetActive(true);
			// Compares the current hero's element with this owner's. keepUI is passed through to
			// the indicator, which decides whether it stays up.
			elementRelationIndicatorUIInstance.GetComponent<UIElementRelationIndicator>().Show(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.Element, GetElement(), keepUI);
		}
	}

	void HandleOnEnterStrategyMode (int curLevel){
		ShowUIIndicator(true);
	}
	
	void HandleOnExitStrategyMode (int curLevel){
		// Stops this component's coroutines before hiding the indicator.
		StopAllCoroutines();
		if(elementRelationIndicatorUIInstance != null && elementRelationIndicatorUIInstance.activeSelf)
		{
			elementRelationIndicatorUIInstance.SetActive(false);
		}
	}

	private void HeroSequence_OnSwitchedHero(Hero hero)
	{
		// The indicator stays up only while strategy mode is active.
		ShowUIIndicator(SingleInstance<BattleController>.Instance.InStrategyMode);
	}


	public void SetElement(ElementType _elementType)
	{
        if(character != null)
        {
            // The requested element is used only if the character can change element and lists it
            // as replaceable. Otherwise the base element is restored. For example, requesting Fire
            // for a character whose base is Water and whose list has only Ice sets Water.
            if (character.BaseData.canChangeElement)
            {
                if (character.BaseData.replacableElements.Contains(_elementType))
                {
                    character.Element = _elementType;
                }
                else
                {
                    character.Element = character.BaseElement;
                }
            }
            else
            {
                character.Element = character.BaseElement;
            }
            

            // Renderers and equipment get the element that was actually applied, which may differ
            // from the one requested.
            for (int i = 0; i < elementRenderers.Length; i++) {
                if (elementRenderers[i] != null) {
                    elementRenderers[i].SetElement (character.Element);
                }
            }

            elementType = character.Element;
            if(delegateOnElementChanged != null)
            {
                delegateOnElementChanged(character.Element);
            }
            IEquipmentOwner owner = this.GetComponent<IEquipmentOwner>();
            if (owner != null) {
                for (int index = 0; index < owner.Equipoments.Count; index++) {
                    owner.Equipoments[index].SetElement(elementType);
                }
            }
        }
	}

    public ElementType GetElement()
	{
        if(character != null)
        {
            return character.Element;
        }
        return ElementType.None;
	}

    #region IAttributeContainerReference implementation

    void IAttributeContainerReference<Character>.SetClassInstance (Character data)
    {
        // Data that is not a Zombie is ignored, leaving any earlier character in place.
        if (data is Zombie) {
            character = (Zombie)data;
            // Links the data object back to this GameObject.
            character.MyGameObject = gameObject;
        }
    }

    Character IAttributeContainerReference<Character>.GetClassInstance ()
    {
        return character;
    }

    #endregion
}
