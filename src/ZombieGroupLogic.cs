/*
 * Holds a ZombieGroupData asset: LoadAsset replaces it only with a non-null asset, and
 * CreateNewData swaps in a fresh in-memory instance.
 */
using UnityEngine;

public class ZombieGroupLogic : MonoBehaviour
{
    public ZombieGroupData data;

    public void SaveData()
    {

    }

    public void LoadAsset(ZombieGroupData _data)
    {
        if(_data != null)
        {
            data = _data;
        }
    }

    public void CreateNewData()
    {
        ZombieGroupData _data = ScriptableObject.CreateInstance<ZombieGroupData>();

        data = _data;
    }
}
