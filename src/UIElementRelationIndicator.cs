using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows over a character whether the current hero's element is strong or weak against its
/// element; unless kept, it hides itself after showTime seconds.
/// </summary>
public class UIElementRelationIndicator : MonoBehaviour
{
    public Text relationText;
    public float showTime = 1.5f;

    public void Show(ElementType from, ElementType to, bool keepUI)
    {
        Relation relation = ElementRelation.GetElementRelation(from, to);
        relationText.text = ElementRelation.GetElementRelationSymbol(relation).ToString();
        relationText.color = ElementRelation.GetElementRelationColor(relation);
        StopAllCoroutines();
        if (!keepUI)
        {
            StartCoroutine(HideCoroutine());
        }
    }

    private IEnumerator HideCoroutine()
    {
        yield return new WaitForSeconds(showTime);
        gameObject.SetActive(false);
    }
}
