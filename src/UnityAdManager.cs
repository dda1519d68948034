using UnityEngine;

public class UnityAdManager : Singleton<UnityAdManager>
{
}
