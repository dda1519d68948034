/*
 * Spawns slugs as children of a shell and passes the shell's owner to each one; five seconds after
 * Start the shell's collider is turned off. SetOwner must come before Init, since Init hands each
 * new slug the owner held at that moment.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HeavyZShotgunShellLogic : MonoBehaviour
{
    public GameObject slugPrefab;

    private Zombie owner;

    private List<GameObject> shell = new List<GameObject>();

    private void Start()
    {
        StartCoroutine(fallApart());
    }

    private IEnumerator fallApart()
    {
        yield return new WaitForSeconds(5f);
        GetComponent<Collider>().enabled = false;
    }

    public void Init(int slugNum)
    {
        for (int i = 0; i < slugNum; i++)
        {
            GameObject slug = UnityEngine.Object.Instantiate(slugPrefab);
            // Passing false keeps the prefab's local position and rotation relative to the shell.
            slug.transform.SetParent(transform, false);
            slug.GetComponent<HeavyZSlugLogic>().SetOwner(owner);
            shell.Add(slug);
        }
    }

    public void SetOwner(Zombie _owner)
    {
        owner = _owner;
    }
}
