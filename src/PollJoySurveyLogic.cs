/*
 * Empty MonoBehaviour component that declares no fields or methods.
 */
using UnityEngine;

public class PollJoySurveyLogic : MonoBehaviour {

}
