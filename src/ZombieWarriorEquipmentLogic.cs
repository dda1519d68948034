/*
 * Equips the shield object whenever the component is enabled and resets it on disable. Without a
 * shield instance, the component disables itself in Awake.
 */
using UnityEngine;

public class ZombieWarriorEquipmentLogic : EquipmentOwner {

    public GameObject shieldInstance;
    IEquipable shield;
    protected override void Awake()
    {
        base.Awake();
        if (shieldInstance != null)
        {
            this.shield = this.shieldInstance.GetComponent<IEquipable>();
        }
        else
        {
            this.enabled = false;
        }
    }
    public override void OnEnable()
    {
        base.OnEnable();
        Equip(this.shield);
    }
    public override void OnDisable()
    {
        base.OnDisable();
        this.shield.Reset();
    }
	
}
