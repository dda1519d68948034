/*
 * Swaps RenderSettings.skybox to the material mapped to each day moment, falling back to dayMat,
 * and overrides it while fever is on. Day-moment changes arrive through the
 * GlobalDayTimeController event and fever toggles through the HeroFeverManager event, both hooked
 * in OnEnable. While inFever is set, SwitchToMoment returns early and Update tints a copy of the
 * current skybox with a cycling color instead. Leaving fever asks the global controller to switch
 * to its current moment again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class SkyboxManager : MonoBehaviour, ISwitchToMoment
{
    private bool initialized;
    public Material dayMat;

    [Serializable]
    public struct SkyboxMaterialToDayMoment
    {
        public DayMoment daymoment;
        public Material skyboxMaterial;
    }

    /// <summary>
    /// SwitchToMoment searches this in order and the first entry whose day moment matches wins. A
    /// moment with no entry, or with a null material, uses dayMat.
    /// </summary>
    public SkyboxMaterialToDayMoment[] skyboxMaterialsToDayMoments;

    private Material tempSkyboxMat;
    private Material prevSkyboxMat;
    private bool inFever = false;
    public float feverModeColorChangeInterval = 0.5f;
    public List<Color> feverModeColors = new List<Color>() { Color.red, Color.yellow };
    private float feverModeLastChangeColorTime;

    private DayMoment lastDaymoment;
    private DayMoment currentDaymoment;
    private int feverModeColorId;

    private void OnEnable()
    {
        GlobalDayTimeController.OnDaymomentSwitched += SwitchToMoment;
        HeroFeverManager.OnEnterFever += HeroPowerUpManager_OnEnterFever;
    }

    private void OnDisable()
    {
        GlobalDayTimeController.OnDaymomentSwitched -= SwitchToMoment;
        HeroFeverManager.OnEnterFever -= HeroPowerUpManager_OnEnterFever;
    }

    private void Update()
    {
        // 处于FeverMode的时候，SkyBox循环显示红色和黄色
        if (inFever)
        {
            // The color steps at most once per interval: with the 0.5 default, a change at time
            // 10.0 lets the next one happen on the first frame after 10.5.
            if (Time.time - feverModeLastChangeColorTime > feverModeColorChangeInterval)
            {
                feverModeLastChangeColorTime = Time.time;
                // Once every color in the list has been shown, the index wraps to 0 and the list
                // is reshuffled, so each pass uses a new order. The index is not reset when fever
                // starts.
                if (feverModeColorId >= feverModeColors.Count)
                {
                    feverModeColorId = 0;
                    CustomMethods.ShuffleList(feverModeColors);
                }

                tempSkyboxMat.SetColor("_Tint", feverModeColors[feverModeColorId]);
                RenderSettings.ambientSkyColor = feverModeColors[feverModeColorId];
                feverModeColorId += 1;
                RenderSettings.skybox = tempSkyboxMat;
            }
        }
    }

    public void SwitchToMoment(DayMoment moment, bool instantly)
    {
        if (inFever)
        {
            return;
        }
        // On the first call there is no earlier moment, so lastDaymoment takes the new one; after
        // that it keeps the moment being left.
        if (!initialized)
        {
            lastDaymoment = moment;
            initialized = true;
        }
        else
        {
            lastDaymoment = currentDaymoment;
        }
        currentDaymoment = moment;

        try
        {
            Material targetMaterial = null;
            for (int i = 0; i < skyboxMaterialsToDayMoments.Length; i++)
            {
                if (skyboxMaterialsToDayMoments[i].daymoment == currentDaymoment)
                {
                    targetMaterial = skyboxMaterialsToDayMoments[i].skyboxMaterial;
                    break;
                }
            }
            if (targetMaterial == null)
            {
                targetMaterial = dayMat;
            }
            RenderSettings.skybox = targetMaterial;
        }
        catch
        {
            // Any exception during the lookup, such as an unassigned mapping array, also leaves
            // dayMat as the skybox.
            RenderSettings.skybox = dayMat;
        }
    }

    public void PreviewLightingPreset(LightingPreset preset)
    {
        // Previews apply only the skybox mapped to the preset's day moment; no other field of the
        // preset is read here.
        SwitchToMoment(preset.dayMoment, true);
    }

    private void HeroPowerUpManager_OnEnterFever(bool enterFever)
    {
        inFever = enterFever;
        if (inFever)
        {
            // Works on a new Material copied from the active skybox, so Update's tint changes do
            // not touch the mapped material asset.
            tempSkyboxMat = new Material(RenderSettings.skybox);
        }
        else
        {
            // inFever is already false by this call, so a switch routed back into SwitchToMoment
            // is not blocked by its early return.
            Singleton<GlobalDayTimeController>.Instance.SwitchToMoment(Singleton<GlobalDayTimeController>.Instance.currentDayMoment, true);
        }
    }
}
