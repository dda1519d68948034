/*
 * Broadcasts staff changes for a ship slot through the static OnSwitchStaff event and plays a
 * one-off staff-change effect shortly after each battle begins. The public handlers each map to
 * one staff type on this object's slot, and the start of stage 0 resets both slots to the normal
 * staff.
 */
using UnityEngine;

public class StaffGameLogic : MonoBehaviour
{
    public delegate void StaffEvent(StaffTypes type, ShipItemSlot slot);

    public ShipItemSlot slot;
    private Animator shipArmAnim;

    private float playChangeStaffTime = 1;
    private float playChangeStaffTimer;
    public GameObject particleChangeStaff;

    public static event StaffEvent OnSwitchStaff;

    private void OnEnable()
    {
        BattleController.OnStageStart += HandleOnLevelStart;
        BattleController.OnBattleBegan += HandleOnBattleBegan;
    }

    private void HandleOnBattleBegan()
    {
        playChangeStaffTimer = playChangeStaffTime;
    }

    private void OnDisable()
    {
        BattleController.OnStageStart -= HandleOnLevelStart;
        BattleController.OnBattleBegan -= HandleOnBattleBegan;
    }

    private void Awake()
    {
        // The Animator is looked up on this transform's grandparent, so the object must sit
        // exactly two levels under it.
        shipArmAnim = transform.parent.parent.GetComponent<Animator>();
    }

    private void Update()
    {
        // OnBattleBegan loads 1 second and the countdown runs until the timer goes negative. The
        // effect then fires once and the timer is parked at 0, where neither branch runs; a
        // countdown that lands exactly on 0 skips the effect.
        if (playChangeStaffTimer > 0)
        {
            playChangeStaffTimer -= Time.deltaTime;
        }
        else if (playChangeStaffTimer < 0)
        {
            shipArmAnim.SetTrigger("trigChangeStaff");
            GameObject go = GameObject.Instantiate(particleChangeStaff, transform.position, particleChangeStaff.transform.rotation);
            go.transform.SetParent(transform);
            go.transform.localPosition = Vector3.zero;
            playChangeStaffTimer = 0;
        }
    }

    public void SwitchStaff(StaffTypes staff, ShipItemSlot slot)
    {
        // With no subscribers the switch is dropped.
        if (OnSwitchStaff != null)
            OnSwitchStaff(staff, slot);
    }

    public void OnSwitchNoMagicFlipper()
    {
        SwitchStaff(StaffTypes.normal, slot);
    }

    public void OnSwitchFireFlipper()
    {
        SwitchStaff(StaffTypes.fire, slot);
    }

    public void OnSwitchIceFlipper()
    {
        SwitchStaff(StaffTypes.ice, slot);
    }

    private void HandleOnLevelStart(int curLevel)
    {
        if (curLevel == 0)
        {
            Player player = Singleton<GlobalGameController>.Instance.CurrentPlayer;
            // Casts 0 and 1 to ShipItemSlot, so both slots go back to the normal staff on the
            // first stage.
            for (int i = 0; i < 2; i++)
            {
                SwitchStaff(StaffTypes.normal, (ShipItemSlot)i);
            }
        }
    }
}
