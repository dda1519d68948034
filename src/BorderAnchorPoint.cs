/*
 * Acts as a node in a singly linked chain of anchor points and owns one border object spanning
 * from this point to next. AdjustBorderTransform centres the border between the two points, turns
 * its x axis toward next and scales it to the gap. Update repeats this every frame while
 * updateBorder is set.
 */
using System.CodeDom;
using UnityEngine;

public class BorderAnchorPoint : MonoBehaviour
{
    public BorderAnchorPoint next;

    public GameObject border;

    public bool updateBorder { get; set; }

    public bool connectToNext = true;

    private float borderHeight = 20f;

    public Vector3 MidPoint
    {
        get
        {
            if (this.next != null)
            {
                Vector3 midPoint = 0.5f * (base.transform.position + this.next.transform.position);
                // The height is not averaged: it is fixed at a quarter of borderHeight, which is 5
                // with the default of 20.
                midPoint.y = this.borderHeight * 0.25f;
                return midPoint;
            }
            return Vector3.zero;
        }
    }

    private void Update()
    {
        if (updateBorder)
        {
            AdjustBorderTransform();
        }   
    }

    public void AddBorder(GameObject instance)
    {
        this.border = instance;
        // The border is parented to this point's parent, so it sits beside the point rather than
        // under it.
        this.border.transform.SetParent(base.transform.parent);
        this.AdjustBorderTransform();
    }

    public void AdjustBorderTransform()
    {
        if (this.border == null || this.next == null)
        {
            return;
        }
            Vector3 direction;
            direction = (this.next.transform.position - base.transform.position).normalized;
            Quaternion rotation = Quaternion.FromToRotation(Vector3.right, direction);
            
            // The border is 0.5 longer than the gap, so points 4 apart give an x scale of 4.5.
            float d = Vector3.Distance(this.next.transform.position, base.transform.position) + 0.5f;
            
            this.border.transform.position = this.MidPoint;
            this.border.transform.rotation = rotation;
            this.border.transform.localScale = new Vector3(d, this.borderHeight, 1f);
    }

    public void ClearBorder()
    {
        if (this.border == null)
        {
            return;
        }
    }
}
