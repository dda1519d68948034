using UnityEngine;
using UnityEngine.UI;
#if UNITY_ANDROID
using UnityEngine.SceneManagement;
#endif
using System;

#if UNITY_ANDROID
public class DownloadObbExample: MonoBehaviour {
    public GameObject downloadWindow;
    public Text title;
    public Text description;
    public Text accept;

    private String mainPath;
    private bool obbisok = false;
    private string nextScene = "SettingMenu";

    void Awake()
    {
    }

    void OnEnable()
    {
        #if UNITY_ANDROID
        if (CheckWritePermission () != AndroidRuntimePermissions.Permission.Granted || !UnityEngine.Application.dataPath.Contains(".obb"))
        {
            downloadWindow.SetActive(true);
        }

        switch (UnityEngine.Application.systemLanguage)
        {
            case SystemLanguage.ChineseSimplified:
            case SystemLanguage.ChineseTraditional:
            case SystemLanguage.Chinese:
                title.text = "注意";
                description.text = "弹珠大作战需要读取位于您手机储存空间内的游戏资源才可以运行，因此需要您赋予弹珠大作战手机存储空间的读写权限。\n\n如果您已经拒绝了权限请求，请您前往手机设置-弹珠大作战内打开存储空间读写权限。";
                accept.text = "接受并继续";
                break;
            case SystemLanguage.Japanese:
                title.text = "注意";
                description.text = "ゾンビローラズはユーザーのスマートフォンの内容量を確認する必要があるので、ゾンビローラズへの確認権限をお願いします。\n\nもし、権限の請求を拒否した場合、設置からゾンビローラズの内容量確認をオンにしてください。";
                accept.text = "受け入れて続行";
                break;
            default:
                title.text = "INFO";
                description.text = "Zombie Rollerz needs read/ write storage permission in order to download additional necessary game resources.\n\nIf you have denied the request, please enable read/ write storage permission for Zombie Rollerz in your SETTINGS.";
                accept.text = "ACCEPT & CONTINUE";
                break;
        }
        #endif
    }

    void Update()
    {        
        #if UNITY_ANDROID
        if (CheckWritePermission () != AndroidRuntimePermissions.Permission.Granted) {
            return;
        }

        if(UnityEngine.Application.dataPath.Contains(".obb") && !obbisok)
        {
            downloadWindow.SetActive(false);
            obbisok = true;

            if(DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.HIGH))
            {
                Debug.Log("zombierollerz mainPath: " + mainPath);
                Debug.Log("zombierollerz Application.dataPath: " + UnityEngine.Application.dataPath);
            }
            try{
                SceneManager.LoadScene(nextScene);
            }catch(Exception e)
            {
                if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.HIGHEST))
                {
                    Debug.Log("zombierollerz exception: " + e.ToString() + "\n" + e.Message + "\n" + e.StackTrace);
                }
            }
        }
        #endif
    }

    void OnGUI()
    {
        if (!GooglePlayDownloader.RunningOnAndroid()) {
            GUI.Label(new Rect (10, 10, Screen.width-10, 20), "Use GooglePlayDownloader only on Android device!");
            return;
        }

        String expPath = GooglePlayDownloader.GetExpansionFilePath();
        if (expPath == null) {
            if (Debug.isDebugBuild)
            {
                GUI.Label(new Rect (10, 10, Screen.width-10, 20), "External storage is not available!");
            }
        } else {
            mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
            if (Debug.isDebugBuild)
            {
                GUI.Label(new Rect (10, 10, Screen.width-10, 20), "Main = ..." + ((mainPath == null) ? " NOT AVAILABLE" : mainPath));
            }
        }
    }

    public void OnClick(GameObject btn)
    {
#if UNITY_ANDROID
        if(CheckWritePermission() == AndroidRuntimePermissions.Permission.Granted)
        {
            btn.SetActive(false);
            if (mainPath == null) {
                GooglePlayDownloader.FetchOBB (); // Main file is not available so we try to download it
            }
        }
        else if(CheckWritePermission() == AndroidRuntimePermissions.Permission.Denied)
        {
            Debug.Log("Permission == Denied. Redirect");
            try
            {
                using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                using (var currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    Debug.Log("Permission == Denied. Redirect. getPackageName");
                    var packageName = currentActivity.Call<string>("getPackageName");

                    using (var uriClass = new AndroidJavaClass("android.net.Uri"))
                    using (var uriObject = uriClass.CallStatic<AndroidJavaObject>("fromParts","package", packageName, null))
                    using (var intentObject = new AndroidJavaObject("android.content.Intent", new object[2] {"android.settings.APPLICATION_DETAILS_SETTINGS", uriObject}))
                    {
                        Debug.Log("Permission == Denied. Redirect. call addCategory");
                        intentObject.Call<AndroidJavaObject>("addCategory", "android.intent.category.DEFAULT");
                        Debug.Log("Permission == Denied. Redirect. setFlags");
                        intentObject.Call<AndroidJavaObject>("setFlags", 0x10000000);
                        Debug.Log("Permission == Denied. Redirect. startActivity");
                        currentActivity.Call("startActivity", intentObject);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        else if(CheckWritePermission() == AndroidRuntimePermissions.Permission.ShouldAsk)
        {
            Debug.Log("Permission == should ask. Request permission");
            AndroidRuntimePermissions.RequestPermission("android.permission.WRITE_EXTERNAL_STORAGE");
        }
#endif
        
    }

    AndroidRuntimePermissions.Permission CheckWritePermission()
    {
        return AndroidRuntimePermissions.CheckPermission ("android.permission.WRITE_EXTERNAL_STORAGE");
    }
}
#endif
