// Stand-in for TextMesh Pro's dropdown: keeps its caption text and option list, shows nothing.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] string m_Text;
            public string text { get { return m_Text; } set { m_Text = value; } }
        }

        [SerializeField] TMP_Text m_CaptionText;
        [SerializeField] List<OptionData> m_Options = new List<OptionData>();

        public TMP_Text captionText { get { return m_CaptionText; } set { m_CaptionText = value; } }
        /// <summary>
        /// Setting options here leaves the caption text as it was, unlike TextMesh Pro, which
        /// refreshes the shown value.
        /// </summary>
        public List<OptionData> options { get { return m_Options; } set { m_Options = value; } }
    }
}
