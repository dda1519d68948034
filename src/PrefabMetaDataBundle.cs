/*
 * Keeps a list of prefab metadata entries and lets callers add entries without duplicates, remove
 * them, look them up by name or genre, and reorder them. Each method returns quietly, or returns
 * null, when the list is null. Sort picks one ordering routine through a stored delegate and runs
 * it straight away.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PrefabMetaDataBundle
{
    public List<PrefabMeta.Data> bundle;
    /// <summary>
    /// Set by Sort and called at once, so it only keeps the most recently chosen ordering.
    /// </summary>
    private PrefabMetaDataBundle.DoSort doSort;
    private delegate void DoSort();
    public enum SortType
    {
        none,
        name,
        genre,
        chapter
    }
    public PrefabMetaDataBundle()
    {
        this.bundle = new List<PrefabMeta.Data>();
    }
    public PrefabMetaDataBundle(PrefabMeta.Data data)
    {
        this.bundle = new List<PrefabMeta.Data>();
        this.AddData(data);
    }
    /// <summary>
    /// Scans every entry with Equals and stops at the first match.
    /// </summary>
    public bool Contains(PrefabMeta.Data data)
    {
        for (int i = 0; i < this.bundle.Count; i++)
        {
            PrefabMeta.Data entry = this.bundle[i];
            if (entry.Equals(data))
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Duplicates are skipped, so adding the same entry twice leaves one copy.
    /// </summary>
    public void AddData(PrefabMeta.Data data)
    {
        if (this.bundle == null)
        {
            return;
        }
        if (!this.bundle.Contains(data))
        {
            this.bundle.Add(data);
        }
    }
    /// <summary>
    /// Also skips entries already present and logs the name of each entry it adds.
    /// </summary>
    public void AddDatas(PrefabMeta.Data[] datas)
    {
        if (this.bundle == null)
        {
            return;
        }
        for (int i = 0; i < datas.Length; i++)
        {
            if (!this.bundle.Contains(datas[i]))
            {
                this.bundle.Add(datas[i]);
                UnityEngine.Debug.Log("Prop meta bundle added " + datas[i].name);
            }
        }
    }
    /// <summary>
    /// Removes only the first equal entry and does nothing if there is none.
    /// </summary>
    public void DeleteData(PrefabMeta.Data data)
    {
        if (this.bundle == null)
        {
            return;
        }
        int index = this.bundle.IndexOf(data);
        if (index > -1)
        {
            this.bundle.RemoveAt(index);
        }
    }
    public void Clear()
    {
        if (this.bundle == null)
        {
            return;
        }
        this.bundle.Clear();
    }
    /// <summary>
    /// Matches are case-sensitive substrings of the name, kept in list order. The result is an
    /// empty array when nothing matches, and null only when the list is null.
    /// </summary>
    public PrefabMeta.Data[] SearchData(string keyword)
    {
        if (this.bundle == null)
        {
            return null;
        }
        List<PrefabMeta.Data> matches = new List<PrefabMeta.Data>();
        for (int i = 0; i < this.bundle.Count; i++)
        {
            PrefabMeta.Data data = this.bundle[i];
            if (data.name.Contains(keyword))
            {
                matches.Add(data);
            }
        }
        return matches.ToArray();
    }
    /// <summary>
    /// Returns the first entry whose name equals the argument exactly, or null.
    /// </summary>
    public PrefabMeta.Data FindData(string name)
    {
        if (this.bundle == null)
        {
            return null;
        }
        for (int i = 0; i < this.bundle.Count; i++)
        {
            PrefabMeta.Data data = this.bundle[i];
            if (data.name == name)
            {
                return data;
            }
        }
        return null;
    }
    /// <summary>
    /// BASE works as a wildcard that returns every entry, whatever its genre.
    /// </summary>
    public PrefabMeta.Data[] FindDatas(PrefabsGenre genre)
    {
        if (this.bundle == null)
        {
            return null;
        }
        List<PrefabMeta.Data> matches = new List<PrefabMeta.Data>();
        for (int i = 0; i < this.bundle.Count; i++)
        {
            PrefabMeta.Data data = this.bundle[i];
            if (data.genre == genre || genre == PrefabsGenre.BASE)
            {
                matches.Add(data);
            }
        }
        return matches.ToArray();
    }
    /// <summary>
    /// SortType.chapter has no case of its own, so it falls to the default and leaves the order
    /// unchanged.
    /// </summary>
    public void Sort(PrefabMetaDataBundle.SortType sortType)
    {
        switch (sortType)
        {
            case PrefabMetaDataBundle.SortType.none:
                this.doSort = new PrefabMetaDataBundle.DoSort(this.SortNone);
                break;
            case PrefabMetaDataBundle.SortType.name:
                this.doSort = new PrefabMetaDataBundle.DoSort(this.SortByName);
                break;
            case PrefabMetaDataBundle.SortType.genre:
                this.doSort = new PrefabMetaDataBundle.DoSort(this.SortByGenre);
                break;
            default:
                this.doSort = new PrefabMetaDataBundle.DoSort(this.SortNone);
                break;
        }
        this.doSort();
    }
    public void SortNone()
    {
    }
    public void SortByName()
    {
        if (this.bundle == null)
        {
            return;
        }
        // A null name sorts before any other name, and two null names count as equal. For example,
        // names "b", null, "a" end up as null, "a", "b".
        this.bundle.Sort((PrefabMeta.Data x, PrefabMeta.Data y) => (x.name != null || y.name != null) ? ((x.name != null) ? ((y.name != null) ? x.name.CompareTo(y.name) : 1) : -1) : 0);
    }
    public void SortByGenre()
    {
        if (this.bundle == null)
        {
            return;
        }
        // Compares genre enum values, so entries are ordered by the enum's underlying numbers.
        this.bundle.Sort(delegate (PrefabMeta.Data x, PrefabMeta.Data y)
        {
            return x.genre.CompareTo(y.genre);
        });
    }
}
