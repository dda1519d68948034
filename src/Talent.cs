/*
 * Base class for hero talents. Each talent holds a serializable data record, loads its icon sprite
 * on demand, looks up its description text, and checks a hero's tier against its prerequisite.
 * Subclasses override the virtual Select, Deselect and Clear hooks.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class Talent {
    public enum Type
    {
        ballMod,
        skill,
        passive
    }

    [Serializable]
    public struct SerializedData
    {
        public string name;
        public string className;
        public Talent.Type type;
        public int hero_id;
        public int prerequisiteTier;
        public string ui_icon_path;
        public string param_1;
        public string param_2;
        public string param_3;
        public string descriptionRaw;
        public List<AttributeTendency> attributeTendency;

        /// <summary>
        /// attributeTendency stays null, and AttributePointPlan's scoring skips a null list.
        /// </summary>
        public SerializedData(string _name) {
            name = _name;
            className = "Talent";
            type = Talent.Type.ballMod;
            hero_id = 10001;
            prerequisiteTier = 1;
            ui_icon_path = "UI_heroview_details_skill_fire01";
            param_1 = string.Empty;
            param_2 = string.Empty;
            param_3 = string.Empty;
            descriptionRaw = "description";
            attributeTendency = null;
        }
    }

	public bool isActivated;
    public SerializedData data;

    protected Sprite icon;
    /// <summary>
    /// The first call loads the sprite from Resources under Sprites/ and caches it; ClearIcon
    /// unloads it, so the next call loads it again.
    /// </summary>
    public Sprite GetIcon() {
        if (icon == null) {
            icon = Resources.Load<Sprite>("Sprites/" + data.ui_icon_path);
        }
        return icon;
    }

    public void ClearIcon() {
        if (icon != null) {
            Resources.UnloadAsset(icon);
        }
        icon = null;
    }

    public virtual string GetDescription() {
        string description;
        // Localized text is keyed by the class name plus _d; descriptionRaw is used when no entry
        // exists.
        if (Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(data.className + "_d", out description)) {
            return description;
        }

        return data.descriptionRaw;
    }

    public virtual bool CheckPrerequisite(Hero hero) {
		if(hero == null) {
			Debug.LogError("The variable: hero is not assigned.");
			return false;
		}
        // For example, a hero of tier 2 meets a prerequisiteTier of 1 or 2 but not 3.
        return hero.Tier >= data.prerequisiteTier;
    }

    public virtual void Select(Hero hero) {}
    public virtual void Deselect(Hero hero) {}
    public virtual void Clear() {}
}
