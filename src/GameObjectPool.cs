/*
 * Keeps named pools of reusable GameObject instances under this component's transform. Once
 * GlobalGameController reports it is initialized, each configured prefab is cloned into an
 * inactive template plus a batch of inactive copies. Both are keyed by name in two dictionaries
 * that every other method shares. Spawn looks only at the first node of a name's linked list: it
 * reuses that node if it is free, otherwise it creates a new copy, and it moves nodes to the back
 * as it goes. AddObjectToPool and RetrieveAll hand objects back by clearing the in-use flag and
 * deactivating them. Objects are matched to pools only by name, so every spawned copy is renamed
 * to its template's name.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

[System.Serializable]
public class PooledObject
{
	public GameObject prefab;
	public int num;
	
	public PooledObject(GameObject _prefab, int _num)
	{
		prefab = _prefab;
		num = _num;
	}
}

[System.Serializable]
public class GameObjectPool : MonoBehaviour
{
	[SerializeField]
	public List<PooledObject> prefabs;	
	[SerializeField]
	public int defaultNum = 20;

	/// <summary>
	/// Holds the template and count for each name; Spawn reads the template from here whenever it
	/// must create a new copy.
	/// </summary>
	Dictionary<string, PooledObject> prefabsDictionary;
	/// <summary>
	/// Holds, per name, every instance the pool has made, free or in use. Whether an instance is in
	/// use is kept by GOAdditionalParameters, not by its place in the list.
	/// </summary>
	Dictionary<string, LinkedList<GameObject>> pooledObjectDictionray;
	
	/// <summary>
	/// Holds the list found by the most recent Spawn lookup and is only meaningful within one Spawn
	/// call.
	/// </summary>
	LinkedList<GameObject> tempList;	
	
	void Awake()
	{
		transform.hierarchyCapacity = 200;
		// Setup waits until GlobalGameController.initialized is true, so both dictionaries are
		// null until then; AddObjectToPool checks for that and destroys whatever it is given.
		StartCoroutine(InitCoroutine());
	}
	
	IEnumerator InitCoroutine()
	{
		yield return new WaitUntil(() => { return GlobalGameController.initialized; });
		
		prefabsDictionary = new Dictionary<string, PooledObject>();
		pooledObjectDictionray = new Dictionary<string, LinkedList<GameObject>>();
		
		for (int i = 0; i < prefabs.Count; i++)
		{
			LinkedList<GameObject> pooledObjectList = new LinkedList<GameObject>();
			
			int amountToBuffer = prefabs[i].num;
			// A num of 0 falls back to defaultNum, so 0 with the default builds 20 copies; a
			// negative num builds none.
			amountToBuffer = amountToBuffer != 0 ? amountToBuffer : defaultNum;
			
			PooledObject pooledObj = prefabs[i];
			GameObject template = CreatePrefabTemplate(pooledObj.prefab);
			// Overwrites the serialized entry, so later name lookups and all further copies use
			// the inactive template that carries GOAdditionalParameters.
			pooledObj.prefab = template;
			
			// When two entries share a name, the first one wins here and in the list map below;
			// copies built for the later entry stay children of the pool but belong to no list.
			if (!prefabsDictionary.ContainsKey(prefabs[i].prefab.name))
			{
				prefabsDictionary.Add(prefabs[i].prefab.name, prefabs[i]);
			}
			
			for (int j = 0; j < amountToBuffer; j++)
			{
				if (pooledObj.prefab != null)
				{
					GameObject obj = Instantiate(pooledObj.prefab, transform.position, pooledObj.prefab.transform.rotation, transform);
					// Copies are renamed because Instantiate appends a clone suffix, and every
					// pool lookup matches the exact name.
					obj.name = pooledObj.prefab.name;
					obj.SetActive(false);
					
					pooledObjectList.AddLast(obj);
				}
			}
			
			if (!pooledObjectDictionray.ContainsKey(pooledObj.prefab.name))
			{
				pooledObjectDictionray.Add(pooledObj.prefab.name, pooledObjectList);
			}
		}
	}
	
	public void PushToPoolDictionary(PooledObject pooledObject)
	{
		// Refuses null prefabs, non-positive counts and names that either map already knows. Both
		// maps must already exist, so this must only be called after setup has finished.
		if (pooledObject.prefab == null || pooledObject.num <= 0 || prefabsDictionary.ContainsKey(pooledObject.prefab.name) || pooledObjectDictionray.ContainsKey(pooledObject.prefab.name))
		{
			return;
		}
			
		GameObject template = CreatePrefabTemplate(pooledObject.prefab);
		pooledObject.prefab = template;
		
		prefabsDictionary.Add(pooledObject.prefab.name, pooledObject);
		
		LinkedList<GameObject> pooledObjectList = new LinkedList<GameObject>();
		for (int i=0; i<pooledObject.num; i++)
		{
			// Copies of the inactive template start out inactive, so no SetActive call is needed
			// here.
			GameObject obj = Instantiate(pooledObject.prefab, transform);
			obj.name = pooledObject.prefab.name;
			pooledObjectList.AddLast(obj);
		}

		pooledObjectDictionray.Add(pooledObject.prefab.name, pooledObjectList);
	}	
	
	GameObject CreatePrefabTemplate(GameObject prefab)
	{
		// The template is itself a child of the pool, so ClearPool destroys it along with the idle
		// copies.
		GameObject template = Instantiate(prefab, transform);
		template.SetActive(false);
		template.AddComponent<GOAdditionalParameters>();
		template.name = prefab.name;
		return template;
	}
	
	/// <summary>
	/// Before setup has run, the object is destroyed and the call still returns true.
	/// </summary>
	public bool AddObjectToPool(GameObject obj)
	{
		if (pooledObjectDictionray == null)
		{
			Destroy(obj);
			return true;
		}
		
		return AddObjectToPool(obj, true);
	}
	
	public bool AddObjectToPool(GameObject obj, bool resetParent)
	{
		if (pooledObjectDictionray == null)
		{
			Destroy(obj);
			return true;
		}
		
		// The key test uses obj.name, so an object whose name no longer matches a pool name is
		// destroyed and false is returned.
		if(pooledObjectDictionray.ContainsKey(obj.name))
		{
			OnObjectAdded(obj, resetParent);
			return true;
		}
		else
		{
			Destroy(obj);
		}
		
		return false;
	}
	
	public GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation, Transform parent)
	{
		if (prefab == null)
		{
			return null;
		}
		
		string prefabName = prefab.name;
		
		GameObject obj  = null;
		// An unknown name leaves tempList null, which selects the branch that starts a new pool on
		// demand.
		pooledObjectDictionray.TryGetValue(prefabName, out tempList);
		
		if (tempList == null)
		{
			// This is the first request for an unconfigured prefab. A template is registered with
			// count 1 so that later creation for this name can read its template from
			// prefabsDictionary.
			LinkedList<GameObject> newPooledObjectList = new LinkedList<GameObject>();
			pooledObjectDictionray.Add(prefabName, newPooledObjectList);
			
			GameObject template = CreatePrefabTemplate(prefab);
			
			//we need fake temp to keep linkedlist's integrity
			prefabsDictionary.Add(prefabName, new PooledObject(template, 1));
			
			obj = Instantiate(template, position, rotation, parent);
			obj.name = prefabName;
			newPooledObjectList.AddLast(obj);
			OnObjectRemoved(obj);
		}
		else if (tempList.Count > 0)
		{
			// Only the head node is examined. For example, a list [A in use, B free] moves A to
			// the back and builds C, giving [B, A, C]; the next Spawn then reuses B.
			LinkedListNode<GameObject> first = tempList.First;
			if (first != null && first.Value == null)
			{
				//this can happen when a object is destroyed
				tempList.RemoveFirst();
			}
			else if(first != null && first.Value != null)
			{
				GOAdditionalParameters goParams = first.Value.GetComponent<GOAdditionalParameters>();
				if (goParams != null)
				{
					if (!goParams.isUsing)
					{
						//re-configure the transformation
						first.Value.transform.SetParent(parent, false);
						// Position and rotation are written after reparenting, so they are world
						// values whatever the new parent is.
						first.Value.transform.position = position;
						first.Value.transform.rotation = rotation;
						OnObjectRemoved(first.Value);
						
						//conduct a first to last swap
						tempList.RemoveFirst();
						tempList.AddLast(first);

						obj = first.Value;
					}
					else
					{
						//conduct a first to last swap
						tempList.RemoveFirst();
						tempList.AddLast(first);
					}
				}
			}
			
			// Reached when the head was destroyed, in use, or had no GOAdditionalParameters (in
			// that last case the head stays in place). A fresh copy of the template is appended at
			// the back.
			if (obj == null)
			{
				//create new if can not fit other
				obj = Instantiate(prefabsDictionary[prefabName].prefab, position, rotation, parent);
				obj.name = prefabsDictionary[prefabName].prefab.name;
				tempList.AddLast(obj);
				OnObjectRemoved(obj);
			}
		}
		
		// Only an existing but empty list, such as one emptied by ClearPool, reaches here. The raw
		// prefab is instantiated without renaming or tracking, so its name keeps the clone suffix
		// and AddObjectToPool will normally not find its key and will destroy it.
		if (obj == null)
		{
			obj = Instantiate(prefab, position, rotation, parent);
		}
		
		return obj;
	}

	public GameObject Spawn(GameObject _gameObject, Vector3 position, Quaternion rotation)
	{
		if (_gameObject == null)
		{
			return null;
		}
		return Spawn(_gameObject, position, rotation, null);
	}

	public GameObject Spawn(GameObject _gameObject, Vector3 position, Transform parent)
	{
		if (_gameObject == null)
		{
			return null;
		}
		// Without a rotation argument, the prefab's own rotation is used.
		return Spawn(_gameObject, position, _gameObject.transform.rotation, parent);
	}

	public GameObject Spawn(GameObject _gameObject, Vector3 position)
	{
		if (_gameObject == null)
		{
			return null;
		}
		return Spawn(_gameObject, position, _gameObject.transform.rotation, null);
	}

	public bool ContainsPrefab(GameObject _object)
	{
		// Scans only the serialized list, so names added through PushToPoolDictionary or on-demand
		// Spawn are not reported.
		for (int i=0; i<prefabs.Count; i++)
		{
			if (prefabs[i].prefab.name == _object.name)
			{
				return true;
			}
		}
		return false;
	}

	public void RetrieveAll()
	{
		if (pooledObjectDictionray.Count == 0)
		{
			return;
		}

		// Returns every live instance of every pool, including ones in use elsewhere; destroyed
		// nodes are skipped but stay in the lists.
		foreach (KeyValuePair<string, LinkedList<GameObject>> element in pooledObjectDictionray)
		{
			int count = 0;
			string name = string.Empty;
			for (LinkedListNode<GameObject> node = element.Value.First; node != null; node = node.Next)
			{
				GameObject pooledObject = node.Value;
				if (pooledObject != null)
				{
					name = pooledObject.name;
					GOAdditionalParameters goParams = node.Value.GetComponent<GOAdditionalParameters>();
	
					OnObjectAdded(pooledObject, true);
					count ++;
				}
			}
		}
	}
		
	public void ClearPool()
	{
		foreach (KeyValuePair<string, LinkedList<GameObject>> element in pooledObjectDictionray)
		{
			// Keys stay in both maps, so PushToPoolDictionary keeps refusing these names and Spawn
			// for them takes the empty-list path.
			element.Value.Clear();
		}
		
		// Walks the children backwards by index and destroys each one, templates included; spawned
		// objects parented elsewhere survive but are no longer listed.
		for (int i = transform.childCount - 1; i >= 0; i--)
		{
			Destroy(transform.GetChild(i).gameObject);
		}
	}
	
	void OnObjectAdded(GameObject obj, bool resetParent)
	{
		if (obj == null)
		{
			return;
		}
		
		if (resetParent)
		{
			obj.transform.SetParent(transform, false);
		}
		
		GOAdditionalParameters goParams = obj.GetComponent<GOAdditionalParameters>();
		if(goParams != null)
		{
			goParams.isUsing = false;
		}
		
		obj.SetActive(false);
	}
	
	void OnObjectRemoved(GameObject obj)
	{
		if (obj == null)
		{
			return;
		}
		
		// Objects already placed under another parent stay there; only direct children of the pool
		// are moved to the scene root.
		if (obj.transform.parent == transform)
		{
			obj.transform.SetParent(null);
		}
			
		// If the object has no GOAdditionalParameters, GetComponent returns null and the resulting
		// exception is swallowed, so the object is still activated.
		try
		{
			obj.GetComponent<GOAdditionalParameters>().isUsing = true;
		}
		catch
		{
		}
		
		obj.SetActive(true);
	}
}
