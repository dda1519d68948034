/*
 * Recommends which hero attribute to upgrade next by scoring each registered attribute and
 * returning the one with the highest score. Each attribute is registered with Add, which pairs its
 * CustomAttribute with a base Tendency. GetRecommendedAttribute adds that base tendency to every
 * matching talent tendency, all evaluated at the attribute's current upgrade level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

///This class determines the recommended attribute for player when upgrading hero

public class AttributePointPlan {
    [Serializable]
    public class Tendency
    {
        public int initValue = 50;
        public int valueMod = -5;

        /// <summary>
        /// The value is linear in the points invested: with the defaults 50 and -5, three points
        /// give 50 + 3 * -5 = 35, so the score drops as the attribute is upgraded.
        /// </summary>
        public int CurrentValue(int investedPoints)
        {
            return initValue + (investedPoints * valueMod);
        }
    }

    public class AttributeWeight
    {
        public CustomAttribute attribute;
        public Tendency baseTendency;
    }

    private Dictionary<CharacterAttributeName, AttributeWeight> dictionary = new Dictionary<CharacterAttributeName, AttributeWeight>(8);

    public AttributePointPlan()
    {
    }

    public Dictionary<CharacterAttributeName, AttributeWeight> WeightDictionary {
        get {
            return dictionary;
        }
    }

    public void Add(CharacterAttributeName attributeName, Tendency _tendency, CustomAttribute _attribute)
    {
        // A name that is already registered is ignored, so the first registration wins.
        if (!dictionary.ContainsKey(attributeName))
        {
            AttributeWeight weight = new AttributeWeight() {
                attribute = _attribute,
                baseTendency = _tendency
            };
            dictionary.Add(attributeName, weight);        
        }
    }

    public CharacterAttributeName GetRecommendedAttribute(List<Talent> talents)
    {
        CharacterAttributeName recommendedName = CharacterAttributeName.Attack;
        int maxRecommendedCount = 0;
        foreach (var entry in dictionary)
        {
            AttributeWeight weight = entry.Value;
            int recommendedCount = entry.Value.baseTendency.CurrentValue(weight.attribute.upgradeLevel);
            for (int i = 0; i < talents.Count; i++)
            {
                if(talents[i].data.attributeTendency != null) {
                    for(int j = 0; j < talents[i].data.attributeTendency.Count; j++) {
                        if(talents[i].data.attributeTendency[j].AttributeName == entry.Key) {
                            // For example, upgrade level 2 with the base tendency 50/-5 gives 40,
                            // and a talent tendency of 20/-2 adds 16, for a score of 56.
                            recommendedCount += talents[i].data.attributeTendency[j].tendency.CurrentValue(weight.attribute.upgradeLevel);
                        }
                    }
                }                    
            }

            // Because of the >= check, ties go to the entry visited later. The maximum starts at
            // 0, so if every score is negative the result stays Attack, which is also the result
            // for an empty plan.
            if (recommendedCount >= maxRecommendedCount)
            {
                maxRecommendedCount = recommendedCount;
                recommendedName = entry.Key;
            }
        }
        return recommendedName;
    }
}
