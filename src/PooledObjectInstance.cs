/*
 * Marks a pooled object with an id and a link to another instance.
 */
using UnityEngine;

public class PooledObjectInstance : MonoBehaviour {
	public int id;
	public PooledObjectInstance next;
}
