/*
 * Fills one gift row by setting its icon sprite and count text; a count of 3 shows as "x3".
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIGiftItem : MonoBehaviour {

    public Image icon;
    public TextMeshProUGUI count;

    public void Init(Sprite _image, int _count)
    {
        this.icon.sprite = _image;
        this.count.text = "x" + _count;
    }

}
