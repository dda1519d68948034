/*
 * Tints a set of renderers by layering named color modifications over per-renderer copies of their
 * materials. Awake clones each renderer's shared material once and keeps the original beside the
 * copy. Each recalculation first restores the copies' color, additive and rim values from the
 * originals, then writes only the properties that some active modification sets. Modifications
 * live in colorModList sorted by ascending priority, so when several set the same property the
 * highest priority one wins. PushColorChange inserts or replaces an entry by name,
 * RemoveColorChange rebuilds the result without one entry, and ResetColorChange drops them all and
 * puts the original materials back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ChangeColorLogic : MonoBehaviour, IChangeColorMod
{
    /// <summary>
    /// An empty array makes Awake collect every Renderer under this object, including its own; a
    /// null array makes all public methods return early.
    /// </summary>
    public Renderer[] tintRenderers;
    /// <summary>
    /// Parallel to tintRenderers: originalMats holds each renderer's shared material and tintMats
    /// its private, edited copy; slots stay null for null renderers.
    /// </summary>
    protected Material[] originalMats;
    protected Material[] tintMats;

    /// <summary>
    /// Scratch result of merging colorModList, cleared before each apply.
    /// </summary>
    private EffectableObjectColorMod tempColorMod;
    private int colorID;
    private int additiveColorID;
    private int rimColorID;
    private int rimPowerID;

    public List<EffectableObjectColorMod> colorModList = new List<EffectableObjectColorMod>();

    public bool canChangeAdditive = true;

    protected virtual void Awake()
    {
        if (tintRenderers != null)
        {
            if (tintRenderers.Length == 0)
            {
                tintRenderers = GetComponentsInChildren<Renderer>();
            }

            int rendererCount = tintRenderers.Length;
            tintMats = new Material[rendererCount];
            originalMats = new Material[rendererCount];
            for (int i = 0; i < rendererCount; i++)
            {
                if (tintRenderers[i] != null)
                {
                    InstantiateBackupMaterial(i);
                }
            }
            // Property IDs are resolved only when tintRenderers is set, and cached so SetColor and
            // HasProperty avoid string lookups.
            colorID = Shader.PropertyToID("_Color");
            additiveColorID = Shader.PropertyToID("_AdditiveColor");
            rimColorID = Shader.PropertyToID("_RimColor");
            rimPowerID = Shader.PropertyToID("_RimPower");
        }
    }

    private void InstantiateBackupMaterial(int id)
    {
        if (id < tintRenderers.Length)
        {
            Material sharedMaterial = tintRenderers[id].sharedMaterial;
            originalMats[id] = sharedMaterial;
            // Copying the shared material means later edits touch only this renderer, not the
            // asset or other objects sharing it.
            Material material = new Material(sharedMaterial);
            tintMats[id] = material;
        }
    }

    private void ApplyColorMod()
    {
        if (tintRenderers == null)
        {
            return;
        }

        ResetTempColorMod();

        // The list is sorted by ascending priority, so a later entry overwrites an earlier one:
        // with main red at priority 1 and blue at priority 5, blue is applied. Rim is taken as a
        // whole block.
        for (int i = 0; i < colorModList.Count; i++)
        {
            if (colorModList[i].changeMain)
            {
                tempColorMod.changeMain = true;
                tempColorMod.main = colorModList[i].main;
            }

            if (colorModList[i].changeAdditive)
            {
                tempColorMod.changeAdditive = true;
                tempColorMod.additive = colorModList[i].additive;
            }

            if (colorModList[i].rim.changeRim)
            {
                tempColorMod.rim = colorModList[i].rim;
            }

            if (colorModList[i].grayScale)
            {
                tempColorMod.grayScale = true;
            }
        }

        ApplyTempColorMod();
    }

    public void PushColorChange(EffectableObjectColorMod colorMod)
    {
        if (tintRenderers == null)
        {
            return;
        }

        bool isNewChange = true;
        for (int i = 0; i < colorModList.Count; i++)
        {
            // Names identify modifications: pushing an existing name replaces it in place without
            // re-sorting, so only new entries trigger a sort.
            if (colorModList[i].name == colorMod.name)
            {
                isNewChange = false;
                colorModList[i] = colorMod;
                break;
            }
        }

        if (isNewChange)
        {
            colorModList.Add(colorMod);
            // List.Sort is not stable, so entries of equal priority have no guaranteed order
            // relative to each other.
            colorModList.Sort(SortColorModeMethod);
        }

        ApplyColorMod();
    }

    private int SortColorModeMethod(EffectableObjectColorMod a, EffectableObjectColorMod b)
    {
        if (a.priority < b.priority)
            return -1;
        else if (a.priority == b.priority)
            return 0;
        else
            return 1;
    }

    public void RemoveColorChange(string name)
    {
        if (tintRenderers == null)
        {
            return;
        }

        int modID = colorModList.FindIndex((EffectableObjectColorMod mod) => mod.name == name);
        if (modID > -1)
        {
            // Removing the only entry is the same as a full reset.
            if (colorModList.Count == 1)
            {
                ResetColorChange();
            }
            else
            {
                ResetToOriginalMaterial();
                ResetTempColorMod();

                // Walks from highest priority down and keeps the first entry that sets each
                // property, which picks the same winner as ApplyColorMod while skipping the
                // removed index.
                for (int j = colorModList.Count - 1; j >= 0; j--)
                {
                    if (j == modID)
                    {
                        continue;
                    }

                    if (!tempColorMod.changeMain && colorModList[j].changeMain)
                    {
                        tempColorMod.changeMain = true;
                        tempColorMod.main = colorModList[j].main;
                    }
                    if (!tempColorMod.changeAdditive && colorModList[j].changeAdditive)
                    {
                        tempColorMod.changeAdditive = true;
                        tempColorMod.additive = colorModList[j].additive;
                    }
                    if (!tempColorMod.rim.changeRim && colorModList[j].rim.changeRim)
                    {
                        tempColorMod.rim = colorModList[j].rim;
                    }
                }
                ApplyTempColorMod();
                // Removed only after the rebuild so modID still points at the right entry during
                // the loop.
                colorModList.RemoveAt(modID);
            }
        }
    }


    public void ResetColorChange()
    {
        if (tintRenderers == null)
        {
            return;
        }

        colorModList.Clear();
        ResetToOriginalMaterial();
        ResetTempColorMod();
    }

    private void ApplyTempColorMod()
    {
        for (int i = 0; i < tintRenderers.Length; i++)
        {
            if (tintRenderers[i] != null)
            {
                // Unflagged properties keep the original values that ResetTempColorMod copied in.
                if (tempColorMod.changeMain)
                {
                    tintMats[i].color = tempColorMod.main;
                }

                if (tempColorMod.changeAdditive && canChangeAdditive)
                {
                    tintMats[i].SetColor(additiveColorID, tempColorMod.additive);
                }

                if (tempColorMod.rim.changeRim)
                {
                    tintMats[i].SetColor(rimColorID, tempColorMod.rim.rimColor);
                    tintMats[i].SetFloat(rimPowerID, tempColorMod.rim.rimPower);
                }

                // Swaps the tinted copy onto the renderer, undoing any earlier
                // ResetToOriginalMaterial.
                tintRenderers[i].material = tintMats[i];
            }
        }
    }

    private void ResetTempColorMod()
    {
        tempColorMod.changeMain = false;
        tempColorMod.changeAdditive = false;
        tempColorMod.rim.changeRim = false;

        tempColorMod.main = Color.white;
        tempColorMod.additive = Color.black;

        for (int i = 0; i < tintMats.Length; i++)
        {
            if (i < originalMats.Length && tintMats[i] != null)
            {
                if (tintMats[i].HasProperty(colorID))
                {
                    tintMats[i].color = originalMats[i].color;
                }

                // Additive color is restored only when additive changes are allowed, and each
                // property only when both materials have it.
                if (canChangeAdditive && tintMats[i].HasProperty(additiveColorID) && originalMats[i].HasProperty(additiveColorID))
                {
                    tintMats[i].SetColor(additiveColorID, originalMats[i].GetColor(additiveColorID));
                }

                if (tintMats[i].HasProperty(rimColorID) && originalMats[i].HasProperty(rimColorID))
                {
                    tintMats[i].SetColor(rimColorID, originalMats[i].GetColor(rimColorID));
                }

                if (tintMats[i].HasProperty(rimPowerID) && originalMats[i].HasProperty(rimPowerID))
                {
                    tintMats[i].SetFloat(rimPowerID, originalMats[i].GetFloat(rimPowerID));
                }
            }
        }
    }

    private void ResetToOriginalMaterial()
    {
        // Puts the shared originals back on the renderers; the copies keep their edits until the
        // next reset.
        for (int i = 0; i < tintRenderers.Length; i++)
        {
            if (tintRenderers[i] != null)
            {
                tintRenderers[i].material = originalMats[i];
            }
        }
    }
}
