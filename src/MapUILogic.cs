/*
 * Declares a MapUILogic singleton whose constructor, Start, Update and EnterBattle are all empty.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Rewired;
using TMPro;

public class MapUILogic : SingleInstance<MapUILogic>
{


    protected MapUILogic()
    {

    }

    void Start () {
	
	
	}
	


	void Update () {
	
	}

	public void EnterBattle () {

	}
}
