/*
 * Plays the fly-in effect for gained currency and scores by spawning one physics-driven icon per
 * unit at the start point and giving each the position of that item type's counter as its
 * destination. Large amounts are replaced by their square root, clamped to the inspector bounds,
 * which limits how many icons appear. Sprites come from the shared UI_Global_PriceColorImage
 * instance, and the mass, drag, gravity, force and delay set here are copied onto every spawned
 * icon. popImage makes a counter image shine and pop.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class UI_FXValueAdder : MonoBehaviour
{
    [Header("Images")]
    public UnityEngine.UI.Image coinImage;
    public UnityEngine.UI.Image gemImage;
    public UnityEngine.UI.Image vitImage;
    public UnityEngine.UI.Image qScoreImage;
    private UnityEngine.UI.Image dScoreImage;

    [Header("Positions")]
    public Transform coinPosition;
    public Transform gemPosition;
    public Transform vitPosition;
    public Transform qScorePosition;
    private Transform dScorePosition;

    [Header("Flying Object Movement")]
    public GameObject flyingObjPrefab;
    public float mass;
    public float linearDrag;
    public float gravityStrength;
    public float initialForce;
    public float initialDelay;

    [Header("Amount Handlers")]
    //Controls how the number of how many we create once we get above a certain amount.
    public int minAmountOfItemsWhenSqRooted;
    public int maxAmountOfitemsWhenSqRooted;

    public void popImage(UnityEngine.UI.Image image)
    {
        image.GetComponent<UISpriteShine>().Shine();
        image.GetComponent<UISpritePop>().Pop();
    }

    public void createAmount(ItemType type, int amount, Vector3 startPosition)
    {
        // Example with bounds 5 and 20: 400 becomes 20, 100 becomes 10, 9 becomes 3 and is raised
        // to 5, and 4 stays 4; zero or a negative amount spawns nothing.
        if (amount > minAmountOfItemsWhenSqRooted)
        {
            amount = (int)Mathf.Clamp(Mathf.Sqrt(amount), minAmountOfItemsWhenSqRooted, maxAmountOfitemsWhenSqRooted);
        }

        for (var i = 0; i < amount; i++)
        {
            if (type == ItemType.gold)
            {
                createItem(SingleInstance<UI_Global_PriceColorImage>.Instance.coinImage, startPosition, coinPosition.position);
            }

            if (type == ItemType.gems)
            {
                createItem(SingleInstance<UI_Global_PriceColorImage>.Instance.gemImage, startPosition, gemPosition.position);
            }

            if (type == ItemType.vitality)
            {
                createItem(SingleInstance<UI_Global_PriceColorImage>.Instance.vitImage, startPosition, vitPosition.position);
            }

            // Daily score only flies while the quest score panel exists and aims at its ticket
            // image instead of a stored position; item types not handled here spawn nothing.
            if (type == ItemType.dailyScore && SingleInstance<MapCanvas>.Instance.QuestPanel.QuestScorePanel != null)
            {
                createItem(SingleInstance<UI_Global_PriceColorImage>.Instance.dsImage, startPosition,
                    SingleInstance<MapCanvas>.Instance.QuestPanel.QuestScorePanel.dScoreTicketImage.transform.position);
            }

            if (type == ItemType.questScore)
            {
                createItem(SingleInstance<UI_Global_PriceColorImage>.Instance.qsImage, startPosition, qScorePosition.position);
            }
        }
    }

    private void createItem(Sprite image, Vector3 startPosition, Vector3 destinationPosition)
    {
        //Automatically set's the z-coord to 0. Machos Only. (instantiate auto sets to z = 3, which kills the animations).
        startPosition.z = 0;

        var flyingItem = Instantiate(flyingObjPrefab, startPosition, Quaternion.Euler(Vector3.zero));
        // Parenting keeps the world position, so the icon starts where it was spawned; the scale
        // is reset afterwards because keeping world space can rescale it under the canvas.
        flyingItem.transform.SetParent(gameObject.transform, true);
        flyingItem.transform.localScale = Vector3.one;

        flyingItem.GetComponent<UnityEngine.UI.Image>().sprite = image;
        flyingItem.GetComponent<Rigidbody2D>().mass = mass;
        flyingItem.GetComponent<Rigidbody2D>().drag = linearDrag;

        var flyingObj = flyingItem.GetComponent<UI_FlyingObject>();
        flyingObj.destinationPosition = destinationPosition;
        flyingObj.gravityStrength = gravityStrength;

        flyingObj.initialDelay = initialDelay;
        flyingObj.initialForce = initialForce;
    }
}
