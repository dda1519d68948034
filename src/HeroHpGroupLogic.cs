/*
 * Declares an empty component with no fields or behaviour.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HeroHpGroupLogic : MonoBehaviour
{
}
