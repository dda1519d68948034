/*
 * Debug panel that lists the player's play time. Init clears the list, shows the total time and
 * adds one row per daily record from the current save, formatting each second count as hours,
 * minutes and seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_Debug_PlayerRecordPanel : MonoBehaviour
{
	public GameObject ui_dailyRecord_prefab;
	public Transform list;
	public Text ui_totalTime;


	public void Init()
	{
		// Destroy takes effect at the end of the frame, so the old rows are still present while
		// the new ones are added.
		for (int i = list.childCount - 1; i >= 0; i--) {
			Destroy(list.GetChild(i).gameObject);
		}

		Player curPlayer = Singleton<GlobalGameController>.Instance.CurrentPlayer;
		// Total is the saved total plus the game controller's TotalGameTime value.
		ui_totalTime.text = "Total play time: " + ConvertTime(curPlayer.currentSave.basicData.totalTime + Singleton<GlobalGameController>.Instance.TotalGameTime);

		for (int i = 0; i < curPlayer.currentSave.basicData.playTimeRecord.Count; i++) {
			GameObject ui = Instantiate(ui_dailyRecord_prefab);
			// Resetting the scale after SetParent undoes any scaling introduced by the list's
			// transform.
			ui.transform.SetParent(list);
			ui.transform.localScale = Vector3.one;
			ui.GetComponent<Text>().text = string.Format("{0} -         {1}", curPlayer.currentSave.basicData.playTimeRecord[i].date, ConvertTime(curPlayer.currentSave.basicData.playTimeRecord[i].playTime));
		}
	}


	private string ConvertTime(int time)
	{
		// For example, 3725 seconds gives h = 1, m = 2 and s = 5, shown as "1h 2m 5s". Hours are
		// not wrapped at 24.
		int h = time / 3600;
		int m = (time - h * 3600) / 60;
		int s = time - (h * 3600) - (m * 60);
		return string.Format("{0}h {1}m {2}s", h, m, s);
	}
}
