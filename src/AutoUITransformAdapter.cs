/*
 * Moves this UI element under the battle UI in Awake and gives it a uniform scale of initScale.
 */
using UnityEngine;

public class AutoUITransformAdapter : MonoBehaviour
{
    public int initScale = 1;
    private void Awake()
    {
        RectTransform t = GetComponent<RectTransform>();
        t.SetParent(SingleInstance<BattleUILogic>.Instance.transform);
        t.localScale = Vector3.one * initScale;
    }
}
