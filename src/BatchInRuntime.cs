using UnityEngine;

/// <summary>
/// Marks a group of static stage meshes that are batched together once the stage is set up; Batch
/// does it, once.
/// </summary>
public class BatchInRuntime : MonoBehaviour
{
    bool batched;

    public void Batch()
    {
        if (batched)
        {
            return;
        }
        batched = true;
        StaticBatchingUtility.Combine(gameObject);
    }
}
