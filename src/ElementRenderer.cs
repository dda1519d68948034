using System;
using UnityEngine;

/// <summary>
/// A renderer whose material follows the element of its owner: SetElement swaps in the material
/// given for that element and reports the change.
/// </summary>
[RequireComponent(typeof(Renderer))]
public class ElementRenderer : MonoBehaviour
{
    [Serializable]
    public struct ElementMaterial
    {
        public ElementType element;
        public Material material;
    }

    public ElementMaterial[] elementMaterials;

    public Action<ElementRenderer, ElementType> delegateOnRendererElementChanged;

    public void SetElement(ElementType element)
    {
        Renderer m_Renderer = GetComponent<Renderer>();
        for (int i = 0; i < elementMaterials.Length; i++)
        {
            if (elementMaterials[i].element == element && elementMaterials[i].material != null)
            {
                m_Renderer.sharedMaterial = elementMaterials[i].material;
                if (delegateOnRendererElementChanged != null)
                {
                    delegateOnRendererElementChanged(this, element);
                }
                return;
            }
        }
    }
}
