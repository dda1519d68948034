/*
 * Builds or refreshes a name-to-sprite dictionary from the assigned sprite list and returns it.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpriteReferenceList : MonoBehaviour 
{
	public string key;
	public List<Sprite> sprites;
	public Dictionary<string, Sprite> dictionary { get; set; }
	
	public Dictionary<string, Sprite> OnLoad()
	{
		if (dictionary == null)
		{
			dictionary = new Dictionary<string, Sprite>(sprites.Count);
		}

		for(int i = 0; i < sprites.Count; i++)
		{
			Sprite s = sprites[i];
			// Null entries are skipped. When two sprites share a name, the later one in the list
			// wins.
			if (s == null) 
			{
				continue;
			}
			if (dictionary.ContainsKey(s.name))
			{
				dictionary[s.name] = s;
			}
			else
			{
				dictionary.Add(s.name, s);
			}			
		}	
		return dictionary;
	}
}
