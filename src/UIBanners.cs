using UnityEngine;

public class UIBanners : MonoBehaviour
{
}
