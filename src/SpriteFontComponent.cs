using UnityEngine;
using UnityEngine.UI;
 

// Container holding the char sprite data. Note: xadvance denotes the padding value
// to add between characters.
public class SpriteFontVector
{
    /// <summary>
    /// Pixel rectangle of one glyph in the sprite texture; the offsets shift where it is drawn.
    /// </summary>
    public int x;
    public int y;
    public int width;
    public int height;
    
    public int xOffset;
    //making this positive will move it down
    public int yOffset;
    public int xAdvance;
}
 
 
// Simple Sprite Font Component that is a self contained
// wrapper around the data needed to configure & render text
// from a basic Sprite Font Texture.
public class SpriteFontComponent : MonoBehaviour
{
    public string name = string.Empty;
    public string characters = " !\"#$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRTSUVWXYZ[\\]^_`abcdefghijklmnopqrstuvwxyz{|}~";
    public Texture2D sprite;
    public int fontBase;
    
    public Font font;

    //holds character pixel size
    public SpriteFontVector[] vector;
 
}
