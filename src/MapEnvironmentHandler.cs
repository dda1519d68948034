/*
 * Varies tree visuals under this object. randomizeTrees sorts child transforms by name into
 * bottom, middle and top groups, adds a random rotation offset within each group's per-axis range,
 * and assigns a material picked by weighted chance. resetTrees sets every transform's local
 * rotation, the root's included, back to identity.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapEnvironmentHandler : MonoBehaviour
{
    public Vector3 treeBottomRotation;
    public Vector3 treeMidRotation;
    public Vector3 treeTopRotation;

    public materialChance[] materialChances;

    public void resetTrees()
    {
        Transform[] alltransforms = gameObject.GetComponentsInChildren<Transform>();
        foreach (Transform trans in alltransforms)
        {
            trans.localRotation = Quaternion.Euler(Vector3.zero);
        }
    }

    public void randomizeTrees()
    {
        List<GameObject> Bottomchild = new List<GameObject>();
        List<GameObject> Midchild = new List<GameObject>();
        List<GameObject> Topchild = new List<GameObject>();

        Transform[] alltransforms = gameObject.GetComponentsInChildren<Transform>();
        foreach (Transform trans in alltransforms)
        {
            // Name checks are case-insensitive and not exclusive, so a name holding both "top" and
            // "bottom" joins two lists and is randomized twice.
            if (trans.name.ToLower().Contains("tree") && trans.name.ToLower().Contains("bottom"))
            {
                Bottomchild.Add(trans.gameObject);
            }
            if (trans.name.ToLower().Contains("tree") && trans.name.ToLower().Contains("middle"))
            {
                Midchild.Add(trans.gameObject);
            }
            if (trans.name.ToLower().Contains("tree") && trans.name.ToLower().Contains("top"))
            {
                Topchild.Add(trans.gameObject);
            }
        }
        randomizeList(Bottomchild, treeBottomRotation);
        randomizeList(Midchild, treeMidRotation);
        randomizeList(Topchild, treeTopRotation);
    }

    public void randomizeList(List<GameObject> theList, Vector3 theRandomization)
    {
        foreach (GameObject gO in theList)
        {
            // The offset is multiplied onto the current rotation, so repeated calls build up until
            // resetTrees runs; a range of (10, 0, 5) gives x in -10..10 degrees and z in -5..5.
            gO.transform.localRotation = gO.transform.localRotation * Quaternion.Euler(new Vector3(
                                    Random.Range(-theRandomization.x, theRandomization.x),
                                    Random.Range(-theRandomization.y, theRandomization.y),
                                    Random.Range(-theRandomization.z, theRandomization.z)));

            gO.GetComponent<MeshRenderer>().material = randomMaterial();
        }
    }

    public Material randomMaterial()
    {
        // Weighted pick: sum all chances, draw in 0..total, and return the first entry whose
        // running sum passes the draw. With chances 1 and 3, a draw of 2.5 passes 1 and lands on
        // the second entry at 4. A draw equal to the total, or all chances zero, falls to the
        // first entry.
        float totalChance = 0;
        foreach (materialChance mc in materialChances)
        {
            totalChance += mc.Chance;
        }

        float giventTotal = Random.Range(0, totalChance);

        int index = 0;
        float currentChance = 0;
        foreach (materialChance mc in materialChances)
        {
            currentChance += mc.Chance;
            if (currentChance > giventTotal)
            {
                return materialChances[index].mat;
            }
            index++;
        }
        return materialChances[0].mat;
    }
}

[System.Serializable]
public class materialChance
{
    public Material mat;
    public float Chance;
}
