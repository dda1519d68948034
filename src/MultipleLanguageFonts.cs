using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The text mesh font materials of each language. The first scene's creator hands it to
/// GlobalGameController; TextDatabase looks materials up by name for the current language.
/// </summary>
public class MultipleLanguageFonts : MonoBehaviour
{
    [Serializable]
    public class LanguageFonts
    {
        public Language language;
        public Material[] tmpFontMats = new Material[0];
    }

    public List<LanguageFonts> fonts = new List<LanguageFonts>();

    /// <summary>
    /// Unloads every font material, so a language switch does not keep the previous language's
    /// fonts in memory; the engine reloads a material when it is used again.
    /// </summary>
    public void ReleaseAllFontAsset()
    {
        foreach (LanguageFonts languageFonts in fonts)
            foreach (Material material in languageFonts.tmpFontMats)
                if (material != null)
                    Resources.UnloadAsset(material);
    }
}
