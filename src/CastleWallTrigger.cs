/*
 * Invokes its event when an object tagged Ship enters during the between-stage state, then
 * disables its own collider so later entries raise no more trigger callbacks.
 */
using UnityEngine;
using UnityEngine.Events;

public class CastleWallTrigger : MonoBehaviour {

    public UnityEvent OnShipEnterTrigger;
    private void OnTriggerEnter(Collider other)
    {
        if(SingleInstance<BattleController>.Instance.CurrentBattleState == BattleController.State.betweenStage && other.CompareTag("Ship"))
        {
            OnShipEnterTrigger.Invoke();
            this.GetComponent<Collider>().enabled = false;
        }
    }
}
