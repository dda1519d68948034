/*
 * Turns a set of lights on while a dance ultimate skill is active and off when it ends. It does
 * this by listening to UltimateSkill's static begin and finish events for as long as the component
 * is enabled. The lights start switched off in Start.
 */
using UnityEngine;

public class DanceLight : MonoBehaviour
{
    public Light[] lights;

    void OnEnable()
    {
        // Subscribing in OnEnable and removing the handlers in OnDisable keeps the static events
        // from calling a disabled component.
        UltimateSkill.OnSkillBegan += HandleOnSkillCasteBegan;
        UltimateSkill.OnSkillFinished += HandleOnSkillCasteOver;
    }

    void OnDisable()
    {
        UltimateSkill.OnSkillBegan -= HandleOnSkillCasteBegan;
        UltimateSkill.OnSkillFinished -= HandleOnSkillCasteOver;
    }

    void Start()
    {
        for (int i = 0; i < lights.Length; i++)
        {
            lights[i].enabled = false;
        }
    }
    void Update()
    {
    }

    private void Show()
    {
        for (int i = 0; i < lights.Length; i++)
        {
            lights[i].enabled = true;
        }

        // On each show, the rig moves to a fixed offset of (0, 7.5, -20) from the current stage's
        // position.
        transform.position = BattleController.Instance.CurrentStage.transform.position + new Vector3(0f,7.5f,-20);
    }
    private void Hide()
    {
        for (int i = 0; i < lights.Length; i++)
        {
            lights[i].enabled = false;
        }
    }

    private void HandleOnSkillCasteBegan(UltimateSkill skill)
    {
        // Only the dance subtype reacts. Other ultimate skills leave the lights as they are.
        if (skill is UltimateSkill_Dance)
        {
            Show();
        }
    }
    private void HandleOnSkillCasteOver(UltimateSkill skill)
    {
        if (skill is UltimateSkill_Dance)
        {
            Hide();
        }
    }

}
