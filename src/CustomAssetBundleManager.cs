using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using AssetBundles;
using PlayFab;
using PlayFab.ClientModels;

/// <summary>
/// Downloads and loads asset bundles for the game.
/// This class will require of customizing the asset bundle downloading.
/// </summary>
public class CustomAssetBundleManager : Singleton<CustomAssetBundleManager> 
{
	// if there is any asset bundle dependency, use asset bundle manifest.
	protected AssetBundleManifest m_AssetBundleManifest;

	// Current assetbundle
	protected AssetBundle m_AssetBundle;

	// Loaded asset bundle list
	public Dictionary<string, AssetBundle> loadedAssetBundles;

	// Indicate if the version manifest is checked already or not
	public bool isVersionCached = false;

	// platform key 
	protected string platformKey;

	// folder key which contain versionned data
	protected string bundleKey;

	// downloaded manifest dataw
	protected string manifestFileName;

	// indicate if assetbundle manager is initialized yet
	public bool initialized = false;

	public string baseDownloadingUrl;

	public string bundleRoot = "AssetBundles";

	// Indicate if the assetbundle files will load from web
	protected bool downloadFromWeb = true;

	/// <summary>
	/// Returns current downloaded asset bundle
	/// </summary>
	public AssetBundle CurretnAssetBundle
	{
		get
		{
			return m_AssetBundle;
		}
	}

	/// <summary>
	/// Gets an already loaded asset bundle.
	/// </summary>
	/// <returns>The asset bundle.</returns>
	/// <param name="assetBundleName">Asset bundle name or path.</param>
	public AssetBundle GetLoadedAsssetBundle(string assetBundleName)
	{
		AssetBundle bundle = null;
		// Returns null when the name was never added; throws if Initialize has not created the
		// dictionary.
		loadedAssetBundles.TryGetValue(assetBundleName, out bundle);
		return bundle;
	}
	/// <summary>
	/// Generates an asset bundle name using versioned relative path.
	/// </summary>
	/// <returns>Asset bundle relative path.</returns>
	/// <param name="assetBundleName">Asset bundle full name.</param>
	public string GetAssetBundleRelativeName(string assetBundleName)
	{
		return string.Format("{0}{1}", bundleKey, assetBundleName);
	}

	/// <summary>
	/// get downloaded assetbundle manifest name
	/// </summary>
	/// <returns>Asset bundle manifest relative path.</returns>
	public string GetAssetBundleManifestRelativeName()
	{
		return string.Format(bundleKey + manifestFileName);
	}

	/// <summary>
	/// Gets the asset bundle name without its path
	/// </summary>
	/// <returns>The asset bundle manifest name.</returns>
	/// <param name="assetBundleName">Asset bundle name.</param>
	public string GetAssetBundleManifestName(string assetBundleName)
	{
		int lastSlashIndex = assetBundleName.LastIndexOf("/");
		// With no slash, lastSlashIndex is -1, so the whole name is returned; "a/b/c" gives "c".
		return assetBundleName.Substring(lastSlashIndex + 1, assetBundleName.Length - lastSlashIndex - 1);
	}

	/// <summary>
	/// Initialize this instance.
	/// </summary>
	public IEnumerator Initialize(bool fromWeb = true)
	{
		downloadFromWeb = fromWeb;

		// get version file from resources
		platformKey = string.Format("{0}/", Utility.GetPlatformName());
		// For example, with platform "Android" this gives "AssetBundles/Android/", and the
		// manifest key becomes "AssetBundles/Android/Android".
		bundleKey = string.Format("{0}/{1}/", bundleRoot, Utility.GetPlatformName());
		manifestFileName = Utility.GetPlatformName();

		// init dictionary
		loadedAssetBundles = new Dictionary<string, AssetBundle>();

		// get assetbundle manifest path
		string assetBundleManifestPath = GetAssetBundleManifestRelativeName();
		string fullManfiestUrl = string.Empty;

		// use playfab to get the CDN url.
		if(downloadFromWeb)
		{
			PlayFab.ClientModels.GetContentDownloadUrlRequest request = new GetContentDownloadUrlRequest()
			{
				Key = assetBundleManifestPath,
				HttpMethod = "GET",
				ThruCDN = true
			};
			
			PlayFabClientAPI.GetContentDownloadUrl(request, (GetContentDownloadUrlResult contentDownloadResult) => {
				fullManfiestUrl = contentDownloadResult.URL;
			}, PlayFabErrorHandler.HandlePlayFabError);
			
			// wait until we get the url
			yield return new WaitUntil(()=> {return !string.IsNullOrEmpty(fullManfiestUrl);});
		} else
		{
			fullManfiestUrl = Singleton<GlobalGameController>.Instance.GetDataFilePathOnCurrentDevice(string.Format("{0}/{1}", Application.streamingAssetsPath, assetBundleManifestPath));
		}

		// download assetbundle manifest
		yield return StartCoroutine(DownloadAssetBundleManifest(fullManfiestUrl));

		// load the real manifest file
		if(m_AssetBundle != null)
		{
			// Bundles built with a manifest store it under the fixed asset name
			// "AssetBundleManifest".
			AssetBundleRequest request = m_AssetBundle.LoadAssetAsync("AssetBundleManifest");
			yield return request;
			
			if(request.asset == null)
			{
				Debug.LogError("Assetbundle manifestis not loaded successfully. The asset is null");
			} else
			{
				// get asset bundle manifest to resolve the dependency in AssetBundlesLoadAsset() method
				m_AssetBundleManifest = (AssetBundleManifest)request.asset;
			}
		}

		// Unload current asset bundle
		if(m_AssetBundle != null)
		{
			// Unload(false) frees the bundle file but keeps the manifest object loaded above, so
			// m_AssetBundleManifest stays usable.
			m_AssetBundle.Unload(false);
		}
	}

	// load mutiple source types from assetbundle ex: sprite, unity material, prefab and so on...
	public IEnumerator LoadAllAssetFromAssetBundle<T>(string assetBundleName, string variant, System.Action<Object[]> delegateOnAssetsLoaded) where T:Object
	{
		string assetBundleRelativePath = GetAssetBundleRelativeName(assetBundleName);
		string fullPath = string.Empty;
		float startTime = Time.time;

		if(downloadFromWeb)
		{
			PlayFab.ClientModels.GetContentDownloadUrlRequest request = new GetContentDownloadUrlRequest()
			{
				Key = assetBundleRelativePath,
				HttpMethod = "GET",
				ThruCDN = true
			};
			
			PlayFabClientAPI.GetContentDownloadUrl(request, (GetContentDownloadUrlResult contentDownloadResult) => {
				fullPath = contentDownloadResult.URL;
			}, PlayFabErrorHandler.HandlePlayFabError);
			
			// wait until we get the url
			yield return new WaitUntil (()=> {
				return !string.IsNullOrEmpty (fullPath);
			});
		} else
		{
			fullPath = Singleton<GlobalGameController>.Instance.GetDataFilePathOnCurrentDevice(string.Format("{0}/{1}", Application.streamingAssetsPath, assetBundleRelativePath));
		}
					
		// download asset bundle
		yield return StartCoroutine(DownloadAssetBundle(fullPath, assetBundleName));
		
		// if the asset bundle is downloaded
		if(m_AssetBundle != null)
		{
			// request asset for a specific type of source
			AssetBundleRequest request = m_AssetBundle.LoadAllAssetsAsync<T>();
			yield return request;
			
			// A bundle with no assets of type T counts as an error and the delegate is not called.
			if(request.allAssets.Length == 0)
			{
				Debug.LogError("The asset bundle is empty");
			} else
			{
				// calling delegate method to do somthing after downloading is done
				if(delegateOnAssetsLoaded != null)
				{
					delegateOnAssetsLoaded(request.allAssets);
				}
			}
		} else
		{
			Debug.LogErrorFormat("Assetbundle {0} is not loaded successfully.", assetBundleName);
		}
		
		// Unload current asset bundle
		if(m_AssetBundle != null)
		{
			// Unload(false) keeps the assets already handed to the delegate alive; only the bundle
			// data is released.
			m_AssetBundle.Unload(false);
		}
	}

	/// <summary>
	/// Unload an asset bundle from loaded asset bundle dictionary
	/// </summary>
	/// <param name="assetBundleName">Asset bundle name.</param>
	public void UnloadAssetBundle(string assetBundleName)
	{
		// Names absent from the dictionary are ignored, so repeated calls are harmless.
		if(loadedAssetBundles.ContainsKey(assetBundleName))
		{
			loadedAssetBundles[assetBundleName].Unload(false);
			loadedAssetBundles.Remove(assetBundleName);
		}
	}

	#region Asset Bundle Downloading Implementation

	/// <summary>
	/// Downloads the asset bundle with full URL
	/// </summary>
	/// <returns>The asset bundle.</returns>
	/// <param name="url">URL.</param>
	/// <param name="assetBunleName">Asset bunle name.</param>
	private IEnumerator DownloadAssetBundle(string url, string assetBunleName)
	{
		// Waits for Unity's cache to be ready before a download starts.
		yield return new WaitUntil(()=> {return Caching.ready;});

		// Cleared first so a failed download leaves null here, which callers test to detect
		// failure.
		m_AssetBundle = null;
		using(WWW bundle = new WWW(url))
		{
			yield return bundle;
			if(bundle.error != null)
			{
				Debug.Log(bundle.error);
			}
			else
			{
				m_AssetBundle = bundle.assetBundle;
			}
		}
	}
	
	/// <summary>
	/// Downloads the asset bundle manifest.
	/// </summary>
	/// <returns>The asset bundle manifest.</returns>
	/// <param name="url">URL.</param>
	private IEnumerator DownloadAssetBundleManifest(string url)
	{
		yield return new WaitUntil(()=> {return Caching.ready;});
		
		m_AssetBundle = null;
		using(WWW bundle = new WWW(url))
		{
			yield return bundle;
			if(bundle.error != null)
			{
				Debug.Log(bundle.error);
			}
			else
			{
				m_AssetBundle = bundle.assetBundle;
			}
		}
	}
	#endregion
}
