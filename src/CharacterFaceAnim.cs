using UnityEngine;
using UnityEngine.EventSystems;


[System.Serializable]
public struct FaceAnim
{
    /// <summary>
    /// The texture UV offset that displays this face, looked up by name.
    /// </summary>
    public string name;
    public Vector2 uvOffset;
}

public interface CharacterFaceAnim : IEventSystemHandler
{
    void PlayerRandomAnim();               //random play one animation
    /// <summary>
    /// Faces can be chosen by name or by numeric id.
    /// </summary>
    void PlayFaceAnim(string name);        //play an animation according by name
    void PlayFaceAnim(int id);             //play an animation according by id
}
