/*
 * Keeps a renderer's material slots in a list and lets callers add or remove materials by
 * reference, writing the whole array back after each change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ChangeMaterialLogic : MonoBehaviour
{
    public Renderer renderer;

    protected List<Material> materialList;

    private void Awake()
    {
        materialList = new List<Material>(renderer.materials);
    }

    public void addMaterial(Material mat)
    {
        // Adding a material already present does nothing.
        if (!materialList.Contains(mat))
        {
            materialList.Add(mat);
            renderer.materials = materialList.ToArray();
        }
    }

    public void removeMaterial(Material mat)
    {
        // Removing a material that is absent does nothing.
        if (materialList.Contains(mat))
        {
            materialList.Remove(mat);
            renderer.materials = materialList.ToArray();
        }
    }
}
