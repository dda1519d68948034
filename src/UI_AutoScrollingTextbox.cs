using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scrolls Text without end using two copies that take turns leading.
/// </summary>
public class UI_AutoScrollingTextbox : MonoBehaviour
{
    //we create two text objects which will cycle back and forth to appear as a single infinite object
    //we'll simply position the two text-fields next to each other, with a separation between them
    [Header("Text")]
    public string Text;
    public Text textObject1;
    public Text textObject2;
    public float separationBetweenTextObjects;

    [Header("Animation")]
    public float scrollSpeed;

    private RectTransform myRectTransform;

    // Start is called before the first frame update
    void Start()
    {
        myRectTransform = GetComponent<RectTransform>();
        textObject1.text = Text;
        textObject2.text = Text;

        beginScroll();
    }

    public void beginScroll()
    {
        StartCoroutine(animateScrolling());
    }

    IEnumerator animateScrolling()
    {
        while(true)
        {
           
            // Speed is in units per second of scaled time, so the scroll stops when timeScale is
            // 0.
            textObject1.rectTransform.Translate(Vector2.left * scrollSpeed * Time.deltaTime);

            // When a copy moves fully past the left edge by its own width it jumps to just behind
            // the other copy, plus the separation.
            if (textObject1.transform.localPosition.x < -textObject1.rectTransform.rect.width)
            {
                textObject1.rectTransform.localPosition = new Vector3(textObject2.rectTransform.localPosition.x + textObject2.rectTransform.rect.width + separationBetweenTextObjects, textObject1.transform.localPosition.y, 0);
            }

            textObject2.rectTransform.Translate(Vector2.left * scrollSpeed * Time.deltaTime);

            // Placed straight after the first copy moves, so the second wraps relative to the
            // first's new position.
            if (textObject2.transform.localPosition.x < -textObject2.rectTransform.rect.width)
            {
                textObject2.rectTransform.localPosition = new Vector3(textObject1.rectTransform.localPosition.x + textObject1.rectTransform.rect.width + separationBetweenTextObjects, textObject2.transform.localPosition.y, 0);
            }
            yield return null;
        }
    }

    /// <summary>
    /// In edit mode keeps both copies filled and the second placed behind the first so the layout
    /// can be seen before play.
    /// </summary>
    private void OnDrawGizmos()
    {
        //allow updating the text art in the editor, for convenience
        if(!Application.isPlaying)
        {
            textObject1.text = Text;
            textObject2.text = Text;

            textObject2.rectTransform.localPosition = new Vector3(textObject1.rectTransform.localPosition.x + textObject1.rectTransform.rect.width + separationBetweenTextObjects, textObject2.transform.localPosition.y, 0);
        }
    }
}
