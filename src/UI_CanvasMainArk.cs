/*
 * Wires every PlayFabShop under this canvas, including inactive ones, to PlayFab store results,
 * then requests all stores. It subscribes before requesting so no reply is missed, and
 * unsubscribes the same set when destroyed.
 */
using System;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.ServerModels;
using UnityEngine;

public class UI_CanvasMainArk : SingleInstance<UI_CanvasMainArk>
{
	private void Awake()
	{
		if (Singleton<PlayFabManager>.Instance != null)
		{
			foreach (PlayFabShop playFabShop in base.GetComponentsInChildren<PlayFabShop>(true))
			{
				PlayFabManager.onReceivedStoreData += playFabShop.onStoreReceiveCurrencyItems;
			}
			Singleton<PlayFabManager>.Instance.retrieveAllStores();
		}
	}

	protected override void OnDestroy()
	{
		if (Singleton<PlayFabManager>.Instance != null)
		{
			foreach (PlayFabShop playFabShop in base.GetComponentsInChildren<PlayFabShop>(true))
			{
				PlayFabManager.onReceivedStoreData -= playFabShop.onStoreReceiveCurrencyItems;
			}
		}
		base.OnDestroy();
	}
}
