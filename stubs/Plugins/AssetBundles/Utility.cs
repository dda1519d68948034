// Stand-in for the AssetBundleManager sample's Utility: the folder name of the running platform's bundles.
using UnityEngine;

namespace AssetBundles
{
    public class Utility
    {
        public static string GetPlatformName()
        {
            switch (Application.platform.ToString())
            {
                case "Android":
                    return "Android";
                case "IPhonePlayer":
                    return "iOS";
                case "WebGLPlayer":
                    return "WebGL";
                case "WindowsPlayer":
                // The sample names the active build target in the editor; this stub treats the
                // editor as its desktop platform.
                case "WindowsEditor":
                    return "Windows";
                case "OSXPlayer":
                case "OSXEditor":
                    return "OSX";
                default:
                    return null;
            }
        }
    }
}
