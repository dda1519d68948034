using UnityEngine;

/// <summary>
/// Base of the components on a hero's model that receive its animation events and pass them on to
/// the hero's spell caster.
/// </summary>
public class HeroAnimCallback : MonoBehaviour
{
}
