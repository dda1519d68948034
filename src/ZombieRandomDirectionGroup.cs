/*
 * Has an empty Awake and adds no behaviour of its own.
 */
using UnityEngine;

public class ZombieRandomDirectionGroup : MonoBehaviour
{
    void Awake()
    {
    }
}
