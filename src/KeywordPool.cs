/*
 * Keeps named boolean flags in a dictionary created in Awake; SetKeyword adds a new key or
 * overwrites an existing one, and Clear empties the dictionary.
 */
using System.Collections.Generic;
using UnityEngine;

public class KeywordPool : Singleton<KeywordPool>
{
    public Dictionary<string, bool> keywords;

    private void Awake()
    {
        keywords = new Dictionary<string, bool>(10);
    }

    public void SetKeyword(string keyword, bool value)
    {
        if (!keywords.ContainsKey(keyword))
            keywords.Add(keyword, value);

        else
            keywords[keyword] = value;
    }

    public bool IsKeywordTrue(string keyword)
    {
        // Missing keys return false, so an unset key and a false one look the same.
        if (!keywords.ContainsKey(keyword))
            return false;

        return keywords[keyword];
    }

    public void Clear()
    {
        keywords.Clear();
    }
}
