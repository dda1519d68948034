/*
 * Disables itself at Awake when the graphic quality setting is below minQuality.
 */
using UnityEngine;

public class QualityAdapter : MonoBehaviour
{
  public GlobalGameController.GraphicQuality minQuality;

  // Use this for initialization
  void Awake()
  {
    if (GlobalGameController.graphicQuality < minQuality)
    {
      enabled = false;
      return;
    }
  }
}
