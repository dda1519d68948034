using System;
using UnityEngine;

/// <summary>
/// The images of one powerup genre: the small one for buttons and the one shown elsewhere.
/// </summary>
[Serializable]
public class puGenreImage
{
    public PowerUp.Genre genre;
    public Sprite miniImage;
    public Sprite nonButtonImage;
}
