/*
 * Declares a MonoBehaviour whose Start and Update methods have empty bodies.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class HideBattleButtonAndFever : MonoBehaviour{
   
    void Start() {
    }

    void Update() {
    }
}
