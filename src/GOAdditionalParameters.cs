/*
 * Component exposing one public isUsing flag, initially false, on its GameObject.
 */
using UnityEngine;

public class GOAdditionalParameters : MonoBehaviour
{
	public bool isUsing = false;
}
