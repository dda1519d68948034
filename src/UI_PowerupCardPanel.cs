using UnityEngine;

/// <summary>
/// The powerup card view of the overlay canvas: a node for each tier of one powerup, where the
/// next tier is bought.
/// </summary>
public class UI_PowerupCardPanel : UI_Panel
{
    public Transform contentPanel;
    public GameObject nodePrefab;

    public void initPanel(PowerupMetaData pmd)
    {
        foreach (Transform child in contentPanel)
        {
            Destroy(child.gameObject);
        }
        PowerUp.Attributes pad = Singleton<PowerupPool>.Instance.getPowerup(pmd.genre);
        for (int t = 1; t <= pad.tierAttributes.Count; t++)
        {
            GameObject node = Instantiate(nodePrefab, contentPanel);
            node.transform.localScale = Vector3.one;
            node.GetComponent<UI_PowerupPanelNode>().setNode(t, pmd, pad);
        }
    }
}
