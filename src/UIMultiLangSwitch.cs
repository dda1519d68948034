/*
 * Localizes the Text or TextMeshProUGUI on the same object. Awake remembers the text as authored
 * and starts Init, which waits until TextDatabase is ready and applies the language's font
 * adjuster and minimum auto-size. Init then turns the authored text into a lookup key and replaces
 * the shown text with the entry from uielementDict. OnEnable and refresh rerun Init only when it
 * hasn't finished or the current language changed, and isSwitchingLanguage keeps two runs from
 * overlapping.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using TMPro;

public class UIMultiLangSwitch : MonoBehaviour {
	public enum uiElementType {
		oneLiner,
		multiLine,
		infinite,
		exception
	}
	[Tooltip                                   ("The value of the text will not be changed")]
	public bool               keepOriginalString;
	[Tooltip                                   ("The font and font style will not be changed")]
	public bool               keepOriginalFont;
	[Tooltip                                   ("In order to apply general cases to certain UI Types")]
	public uiElementType      myUIType;
	[Header                                    ("Adjusters")]
	public MultiLangTextAdjuster            adjuster_enUS;
	public MultiLangTextAdjuster            adjuster_zhCN;

	/// <summary>
	/// The three multiplier lists are read by the same index as this list, so their order must
	/// match. For ja, at index 2, a multiLine element gets a minimum size of 0.8 times its maximum:
	/// 40 gives 32.
	/// </summary>
	public static List < Language >         autoSizeLanguageExceptions = new List<Language>() {
		Language.zhCN,
		Language.zhTW,
		Language.ja,
		Language.th,
	};
	public static List < float >            autoSizeLanguageExceptionMultiplier_OneLiner = new List<float>(){
		0,
		0,
		0,
		0,
	};
	public static List < float >            autoSizeLanguageExceptionMultiplier_MultiLine = new List<float>(){
		0.8f,
		0.8f,
		0.8f,
		1
	};
	public static List < float >            autoSizeLanguageExceptionMultiplier_Infinite = new List<float>(){
		1,
		1,
		1,
		1,
	};

	private Text      text;
	private TextMeshProUGUI             tmText;
	private bool                        isNative = true;
	private string                      temp;
	private string                      originalString   = string.Empty;
	private bool                        initialized;
	private bool                        isSwitchingLanguage;
	private bool                        processedOriginalString;
	private Language                    curLanguage;

	void Awake () {
		// A Text component takes precedence; TextMeshProUGUI is used only when no Text is present.
		text = GetComponent<Text> ();
		if (text != null) {
			isNative = true;
			originalString = text.text;
		} else {
			tmText = GetComponent<TextMeshProUGUI> ();
			if (tmText != null) {
				originalString = tmText.text;
			}
			isNative = false;
		}
		if (text == null && tmText == null) {
			if (DebugLogUtility.CanDisplayLog (DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.HIGH)) {
				Debug.LogError ("Error! " + gameObject.name + " contains no Text or TextMeshProUGUI components.");
			}
			enabled = false;
			return;
		}
		// Init sets isSwitchingLanguage before its first yield, or finishes at once if the
		// database is ready. Either way, the OnEnable that follows Awake doesn't start a second
		// run.
		StartCoroutine (Init ());
	}

	void OnEnable() {
		if (!isSwitchingLanguage) {
			if (!initialized || TextDatabase.Instance.currentLanguage != curLanguage) {
				StartCoroutine (Init ());
			}
		}
	}

	void OnDisable() {
		// Deactivating the object can stop a running Init before it clears the flag; clearing it
		// here lets the next OnEnable start Init again.
		isSwitchingLanguage = false;
	}

	public void refresh () {
		OnEnable ();
	}

	private MultiLangTextAdjuster GetAdjuster (Language language) {
		// Thai and other unlisted languages fall to the default and use the English adjuster.
		switch (language) {
		case Language.enUS:
			return adjuster_enUS;
		case Language.zhCN:
		case Language.zhTW:
		case Language.StressTest:
		case Language.TemplateTest:
		case Language.ja:
		case Language.jaJPMachine:
			return adjuster_zhCN;
		default:
			return adjuster_enUS;
		}
	}

	private IEnumerator Init () {
		isSwitchingLanguage = true;
		if (TextDatabase.Instance == null || !TextDatabase.Instance.initialized) {
			yield return new WaitUntil(() => (TextDatabase.Instance != null && TextDatabase.Instance.initialized));
		}
		curLanguage = TextDatabase.Instance.currentLanguage;

		if (isNative) {
			if (!keepOriginalFont) {
				MultiLangTextAdjuster adj = GetAdjuster (curLanguage);
				adj.applyChanges (text);
				if (autoSizeLanguageExceptions.Contains(TextDatabase.Instance.currentLanguage)) {
					// An exception element matches none of these branches, so its minimum size is
					// left unchanged.
					if (myUIType == uiElementType.oneLiner) {
						text.resizeTextMinSize = (int)(text.resizeTextMaxSize * autoSizeLanguageExceptionMultiplier_OneLiner [autoSizeLanguageExceptions.FindIndex(lang => lang == curLanguage)]);
					}
					if (myUIType == uiElementType.multiLine) {
						text.resizeTextMinSize = (int)(text.resizeTextMaxSize * autoSizeLanguageExceptionMultiplier_MultiLine [autoSizeLanguageExceptions.FindIndex(lang => lang == curLanguage)]);
					}
					if (myUIType == uiElementType.infinite) {
						text.resizeTextMinSize = (int)(text.resizeTextMaxSize * autoSizeLanguageExceptionMultiplier_Infinite [autoSizeLanguageExceptions.FindIndex(lang => lang == curLanguage)]);
					}
				}
			}
		} else {
			if (!keepOriginalFont) {
				MultiLangTextAdjuster adj = GetAdjuster (curLanguage);
				adj.applyChanges (tmText);
				if (autoSizeLanguageExceptions.Contains(curLanguage)) {
					if (myUIType == uiElementType.oneLiner) {
						tmText.fontSizeMin = (tmText.fontSizeMax * autoSizeLanguageExceptionMultiplier_OneLiner[autoSizeLanguageExceptions.FindIndex (lang => lang == curLanguage)]);
					}
					if (myUIType == uiElementType.multiLine) {
						tmText.fontSizeMin = (tmText.fontSizeMax * autoSizeLanguageExceptionMultiplier_MultiLine[autoSizeLanguageExceptions.FindIndex (lang => lang == curLanguage)]);
					}
					if (myUIType == uiElementType.infinite) {
						tmText.fontSizeMin = (tmText.fontSizeMax * autoSizeLanguageExceptionMultiplier_Infinite[autoSizeLanguageExceptions.FindIndex (lang => lang == curLanguage)]);
					}
				}
			}
		}

		if (!keepOriginalString) {
			if (!processedOriginalString) {
				// The key keeps only ASCII letters, lowercased: Start Game! becomes startgame.
				// Text with no letters disables the component and is never localized. The cleaning
				// runs once, so later language changes reuse the same key.
				originalString = System.Text.RegularExpressions.Regex.Replace (originalString, "[^a-zA-Z]", string.Empty);
				if (originalString.Length == 0) {
					enabled = false;
					isSwitchingLanguage = false;
					yield break;
				}
				originalString = originalString.ToLower ();
				processedOriginalString = true;
			}
			if (isNative) {
				// A key missing from the dictionary leaves the current text as it is.
				if (TextDatabase.Instance.uielementDict.TryGetValue (originalString, out temp)) {
					text.text = temp;
				}
			} else {
				if (TextDatabase.Instance.uielementDict.TryGetValue (originalString, out temp)) {
					tmText.text = temp;
				}
			}
		}
		initialized = true;
		isSwitchingLanguage = false;
	}

}
