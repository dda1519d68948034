/*
 * Holds one battle message: its text, colour, size and an optional icon sprite. The three-argument
 * constructor leaves icon null.
 */
using UnityEngine;

[System.Serializable]
public struct BattleInfo
{
    public string text;
    public Color color;
    public float size;
    public Sprite icon;

    public BattleInfo(string _text, Color _color, float _size)
    {
        this.text = _text;
        this.color = _color;
        this.size = _size;
        this.icon = null;
    }

    public BattleInfo(string _text, Color _color, float _size, Sprite _icon)
    {
        this.text = _text;
        this.color = _color;
        this.size = _size;
        this.icon = _icon;
    }

}
