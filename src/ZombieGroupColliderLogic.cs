using UnityEngine;

public class ZombieGroupColliderLogic : MonoBehaviour
{
    public int groupNumber;

    // Start is called before the first frame update
    void Start()
    {
        // Reads the group number from the parent's group data; transform.parent must not be null
        // here, and a parent without ZombieGroupLogic leaves the group as 0.
        ZombieGroupLogic parentData = transform.parent.GetComponent<ZombieGroupLogic>();
        if (parentData != null)
        {
            groupNumber = parentData.data.groupNumber;
        }
        else
        {
            groupNumber = 0;
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
