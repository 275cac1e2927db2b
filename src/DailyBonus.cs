/*
 * Opens the daily-bonus dialog, asks the game server for the player's bonus list with a
 * "checktime" form post, and fills the dialog with one DailyBonusItem per entry. The first load
 * creates the item rows from a prefab. Later loads, including the one each item triggers after a
 * successful claim through the static instance, reuse the existing rows by index. DailyBonusData
 * is the shape JsonUtility fills from the server reply.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;

public class DailyBonus : MonoBehaviour
{

	/// <summary>
	/// Set in Awake so that DailyBonusItem can start a refresh after a claim without holding a
	/// reference to the dialog.
	/// </summary>
	public static DailyBonus instance;

	public GameObject DailyBonusDialog;
	public GameObject dailyBonusContent;

	/// <summary>
	/// Replaced with the newly parsed reply on every fetch.
	/// </summary>
	public DailyBonusData List { get; set; }

	void Awake()
	{
		instance = this;
	}

	void Start()
	{
		
	}

	/// <summary>
	/// Activating the dialog before the fetch matters, because the coroutine only fills the content
	/// while it is active in the hierarchy.
	/// </summary>
	public void ShowDailyDialog()
	{
		DailyBonusDialog.SetActive(true);
		FetchBonus();
	}

	public void CloseDailyDialog()
	{
		DailyBonusDialog.SetActive(false);
	}

	public void FetchBonus()
	{
		StartCoroutine(DailyBonusCheckTime());
	}

	public IEnumerator DailyBonusCheckTime()
	{
		WWWForm form = new WWWForm();

		form.AddField("type", "checktime");
		form.AddField("fuid", GameSettings.facebookID);
		// Each DailyBonusItem sends its own id on a claim, but this list request always sends "0".
		form.AddField("bonusId", "0");

		var www = new WWW("https://api.example/mobile/check_dailybonus_api.php", form);
		// Polls once per frame until the request completes, so the rest runs on a later frame.
		while (!www.isDone)
		{
			yield return null;
		}
		Debug.Log(www.text);
		List = JsonUtility.FromJson<DailyBonusData>(www.text);
		if (www.error == null)
		{
			if (dailyBonusContent.activeInHierarchy)
			{
				// With no children yet, one row is built per bonus entry. For example, three
				// entries give three rows, and each is filled from the entry at its own index.
				if (dailyBonusContent.transform.childCount == 0)
				{
					for (int i = 0; i < List.bonusTimerList.Length; i++)
					{
						// Each row is created under this object, then moved under the content and
						// reset to zero position and unit scale so that the layout places it.
						GameObject item = Instantiate(Resources.Load("Prefabs/DailyBonusItem"), transform) as GameObject;
						item.transform.SetParent(dailyBonusContent.transform);
						item.GetComponent<RectTransform>().localPosition = new Vector3(0, 0, 0);
						item.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
						if (item != null)
						{
							item.GetComponent<DailyBonusItem>().setItems(List.bonusTimerList[i]);
						}
					}
				}
				else
				{

				
				
				// Later refreshes rewrite the existing rows in child order, so child j shows
				// bonusTimerList[j].
				for(int j=0;j<dailyBonusContent.transform.childCount;j++)
				{
					dailyBonusContent.transform.GetChild(j).GetComponent<DailyBonusItem>().setItems(List.bonusTimerList[j]);
				}
			}
		}
    }
	}
}


[Serializable]
public class DailyBonusData
{
	[Serializable]
	public struct DailyBonus
	{
		public int id;
		public int value;
		public bool free;
		/// <summary>
		/// A value above zero makes the row show its waiting button and start a countdown from this
		/// value.
		/// </summary>
		public long time;
	}

	public DailyBonus[] bonusTimerList;

}
