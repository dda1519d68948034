/*
 * Holds only an image reference, a counter and two timing values.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIAvoidTouchMask : MonoBehaviour
{
    private Image img;
    private int count = 0;
    private float interval = 1;
    private float firstBtnTime = -2;
}
