/*
 * On Awake, reads its own SingleInstance accessor and discards the id.
 */
using UnityEngine;
using TMPro;

public class UI_MapWorldCanvas : SingleInstance<UI_MapWorldCanvas>
{
	void Awake()
	{
        SingleInstance<UI_MapWorldCanvas>.Instance.GetInstanceID();
	}
}
