/*
 * Ties a talent's Tendency to an attribute named by a string, which is turned into a
 * CharacterAttributeName when first read.
 */
using UnityEngine;

[System.Serializable]
public class AttributeTendency {
    public string attributeName;
    public AttributePointPlan.Tendency tendency;

    private bool convertedAttributeName = false;
    private CharacterAttributeName m_AttributeName;
    public CharacterAttributeName AttributeName {
        get {
            if (!convertedAttributeName)
            {
                // The string is parsed only once, so later changes to attributeName are not seen.
                convertedAttributeName = true;
                m_AttributeName.TryParseEnum(attributeName, out m_AttributeName);
            }
            return m_AttributeName;
        }
    }
}
