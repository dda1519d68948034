/*
 * Routes each user-data upload to a TitleDataKeyQueue for that save key, kept in a dictionary.
 * Callers push serialized JSON by key, either one at a time or as a dictionary that becomes one
 * push per pair. A key that was not preregistered gets a new queue on first use. Upload results
 * come back as the same key-to-data dictionary, and each key's queue is told of success or
 * failure.
 */
using UnityEngine;
using System.Collections.Generic;

//this class manages a bunch of TitleDataKeyQueue to consolidate user savedata upload operations and reduce possibility of race conditions(primarily cause data corruptions)
public class PlayFabTitleDataManager : Singleton<PlayFabTitleDataManager> {
	
	/// <summary>
	/// One queue per save key: eleven are preregistered in the constructor, and
	/// uploadCurrentUserTitleData adds more for unknown keys.
	/// </summary>
	private Dictionary<string, TitleDataKeyQueue> keyQueueList;
	
	public PlayFabTitleDataManager() {
		keyQueueList = new Dictionary<string, TitleDataKeyQueue>
		{
			{PlayFabManager.UserData.Key.BASIC, new TitleDataKeyQueue(PlayFabManager.UserData.Key.BASIC)},
			{PlayFabManager.UserData.Key.ITEM, new TitleDataKeyQueue(PlayFabManager.UserData.Key.ITEM)},
			{PlayFabManager.UserData.Key.HERO, new TitleDataKeyQueue(PlayFabManager.UserData.Key.HERO)},
			{PlayFabManager.UserData.Key.UPGRADE, new TitleDataKeyQueue(PlayFabManager.UserData.Key.UPGRADE)},
			{PlayFabManager.UserData.Key.MAP, new TitleDataKeyQueue(PlayFabManager.UserData.Key.MAP)},
			{PlayFabManager.UserData.Key.TUTORIAL, new TitleDataKeyQueue(PlayFabManager.UserData.Key.TUTORIAL)},
			{PlayFabManager.UserData.Key.QUEST_BASIC, new TitleDataKeyQueue(PlayFabManager.UserData.Key.QUEST_BASIC)},
			{PlayFabManager.UserData.Key.QUEST_PROGRESS, new TitleDataKeyQueue(PlayFabManager.UserData.Key.QUEST_PROGRESS)},
			{PlayFabManager.UserData.Key.ZOMBIE, new TitleDataKeyQueue(PlayFabManager.UserData.Key.ZOMBIE)},
			{PlayFabManager.UserData.Key.BUNDLE, new TitleDataKeyQueue(PlayFabManager.UserData.Key.BUNDLE)},
			{PlayFabManager.UserData.Key.QUEST_CLAIM_DATA, new TitleDataKeyQueue(PlayFabManager.UserData.Key.QUEST_CLAIM_DATA)},
		};
	}
	
	/// <summary>
	/// Returns the first queue flagged as the primary sync uploader in dictionary enumeration
	/// order, or null when none is flagged.
	/// </summary>
	public TitleDataKeyQueue getPrimaryUploader() {
		foreach(KeyValuePair<string, TitleDataKeyQueue> entry in keyQueueList) {
			if(entry.Value.isPrimarySyncUploader) {
				return entry.Value;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Only the keys are used: values are ignored and keys with no queue are skipped.
	/// dataUploadFailed follows the same pattern.
	/// </summary>
	public void dataUploadSuccessful(Dictionary<string, string> data) {
		if(DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.LOW)) {
			Debug.LogFormat("<color=yellow>[TitleData]</color>:<color=green>SYNC UPLOAD SUCCESS</color> key count: {0}", data.Count);
		}
		TitleDataKeyQueue keyQueue;
		foreach(KeyValuePair<string, string> keyValuePair in data) {
			if(keyQueueList.TryGetValue(keyValuePair.Key, out keyQueue)) {
				keyQueue.dataUploadSuccessful();
			}
		}
	}
	
	public void dataUploadFailed(Dictionary<string, string> data) {
		if(DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.LOW)) {
			Debug.LogFormat("<color=yellow>[TitleData]</color>:<color=red>SYNC UPLOAD FAILED</color> key count: {0}", data.Count);
		}
		TitleDataKeyQueue keyQueue;
		foreach(KeyValuePair<string, string> keyValuePair in data) {
			if(keyQueueList.TryGetValue(keyValuePair.Key, out keyQueue)) {
				keyQueue.dataUploadFailed();
			}
		}
	}
	
	//externally call this function to sync/async upload user data
	//data should be serialized json string format
	public void uploadCurrentUserTitleData(string key, string data) {
		TitleDataKeyQueue keyQueue;
		
		if(keyQueueList.TryGetValue(key, out keyQueue)) {
			keyQueue.push(data);
		}
		else {
			//something strange happened but anyway, instantiate stuff

			if(DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.HIGH)) {
				Debug.LogErrorFormat("Couldn't find TitleDataKeyQueue with key:{0}, create a new one instead.", key);
			}

			// The new queue is stored, so later uploads for this key reuse it instead of logging
			// again.
			keyQueue = new TitleDataKeyQueue(key);
			keyQueueList.Add(key, keyQueue);
			keyQueue.push(data);
		}
	}
	
	public void uploadCurrentUserTitleData(Dictionary<string, string> data) {
		if(data.Count > 1 && DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.LOW)) {
			Debug.LogFormat("<color=yellow>[TitleData]</color>:<color=red>Multiple Title Data</color> upload of size {0} received", data.Count);
		}
		// Each pair goes to its own key's queue; nothing here merges them into one request.
		foreach(KeyValuePair<string, string> keyValuePair in data) {
			uploadCurrentUserTitleData(keyValuePair.Key, keyValuePair.Value);
		}
	}
}
