/*
 * Keeps a countdown label current. Each second, setUpdate reads PlayFabManager's limitedStoreTimer
 * as seconds and writes the prefix text followed by HH:MM:SS.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UI_RefreshTimer : MonoBehaviour
{
    float refreshTimer;
    public Text uiRefreshTimerText;

    public string prefixText;

    WaitForSeconds waitForUpdate;
    Coroutine updateCoroutine;

    private void Start(){
        prefixText = Singleton<TextDatabase>.Instance.uielementData.newitemsin;
        // InvokeRepeating calls setUpdate by name, first immediately and then every second, so
        // renaming the method stops the updates.
        InvokeRepeating("setUpdate", 0f, 1f);
    }

    IEnumerator UpdateCoroutine(){
        waitForUpdate = new WaitForSeconds(1);
        while(true){
            setUpdate();
            yield return waitForUpdate;
        }
    }
    void setUpdate(){
        if(Singleton<PlayFabManager>.Instance!=null){
            refreshTimer = Singleton<PlayFabManager>.Instance.limitedStoreTimer;
            // For example, 3725 seconds gives 3725/3600 = 1 hour, 125/60 = 2 minutes and 125%60 =
            // 5 seconds, shown as 01:02:05. D2 only pads, so 100 or more hours print three digits.
            uiRefreshTimerText.text =  $"{prefixText} {(int)((refreshTimer)/3600):D2}"
                + $":{(int)((refreshTimer % 3600) / 60):D2}"
                + $":{(int)((refreshTimer % 3600) % 60):D2}";
        }
    }
}
