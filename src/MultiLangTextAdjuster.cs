using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The font a language's texts are shown in; UIMultiLangSwitch applies it unless the text keeps its
/// original font.
/// </summary>
[Serializable]
public class MultiLangTextAdjuster
{
    public Font font;
    public TMP_FontAsset tmFont;

    public void applyChanges(Text text)
    {
        if (font != null)
        {
            text.font = font;
        }
    }

    public void applyChanges(TMP_Text text)
    {
        if (tmFont != null)
        {
            text.font = tmFont;
        }
    }
}
