using UnityEngine;

public class UISpritePop : MonoBehaviour
{
}
