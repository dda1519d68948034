using System;
using System.Collections.Generic;

/// <summary>
/// Table data shared by heroes and zombies, as read from the hero and zombie databases.
/// Character.LoadData takes it and each kind casts it to its own data class.
/// </summary>
[Serializable]
public class CharacterData
{
    public int id;
    public string name;
    public int star;
    public ElementType element;
    public string icon;
    public string prefab;

    public ElementType Element
    {
        get { return element; }
    }
}
