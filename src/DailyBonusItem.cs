/*
 * Drives one row of the daily-bonus list. setItems picks which of three buttons to show from the
 * server entry: a waiting button with a countdown, a claim button, or a third button. The row
 * switches to the claim button after an ad, either through WatchAdsButton or directly. Claiming
 * posts the row's id, adds the returned value to the player's money, and asks DailyBonus to reload
 * every row.
 */
using UnityEngine.UI;
using UnityEngine;
using System.Collections;

public class DailyBonusItem : MonoBehaviour
{
	public int id;
	public Text money;
	public bool free;

	/// <summary>
	/// Index 0 is shown while the timer runs, index 1 when the bonus can be claimed, and index 2
	/// otherwise.
	/// </summary>
	public GameObject[] Buttons;

	public ClaimData ClaimDataList { get; set; }

	public void setItems(DailyBonusData.DailyBonus response)
	{
		// Hides every button first, so the row shows nothing until the entry has been read.
		ChangeButton(-1);
		id = response.id;
		money.text = response.value.ToString();
		if (response.time > 0)
		{
			ChangeButton(0);
			GetComponent<CountDownTimer>().StartTimer(response.time);
		}
		else
		{
			if (response.free)
			{
				ChangeButton(1);
			}
			else{
				ChangeButton(2);
			}
		}

		id = response.id;
		id = response.id;
	}

	/// <summary>
	/// Called by DailyRewardedAds once an ad finishes or fails, or when no ad is ready. It switches
	/// the row to the claim button.
	/// </summary>
	public void WatchAdsButton()
	{
		ChangeButton(1);
	}

	public void OnClaimClickMulti()
	{
		StartCoroutine(ClaimDailyBonus());
		// Buttons are hidden right away, so a second tap cannot start another claim while the
		// request is running.
		ChangeButton(-1);
	}

	public IEnumerator ClaimDailyBonus()
	{
		WWWForm form = new WWWForm();

		form.AddField("type", "claim");
		form.AddField("fuid", GameSettings.facebookID);
		form.AddField("bonusId", id);

		var www = new WWW("https://api.example/mobile/check_dailybonus_api.php", form);
		while (!www.isDone)
		{
			yield return null;
		}
		Debug.Log(www.text);
		ClaimDataList = JsonUtility.FromJson<ClaimData>(www.text);
		if (www.error == null)
		{
			if (ClaimDataList.status == 1)
			{
				// Money is kept as a string. It is parsed as long, summed and stored back: "1000"
				// plus a returned "250" gives "1250".
				GameSettings.myUser.Money = (long.Parse(GameSettings.myUser.Money) + long.Parse(ClaimDataList.value)).ToString();
				MenuManager manager = GameObject.Find("Canvas").GetComponent<MenuManager>();
				manager.updatePuan();
				UIPurchaseNotify.ShowMessage("Bonus Alındı.", null);
				// The reload rewrites this row and its siblings with the server's new timers.
				StartCoroutine(DailyBonus.instance.DailyBonusCheckTime());
			}
		}
	}

	/// <summary>
	/// Shows only the button at index val. With -1, or any index outside the array, every button is
	/// hidden.
	/// </summary>
	public void ChangeButton(int val)
	{
		if (val == -1)
		{
			for (int i = 0; i < Buttons.Length; i++)
			{
				Buttons[i].SetActive(false);
			}
		}
		else{
			for (int i = 0; i < Buttons.Length; i++)
			{
				if (i == val)
				{
					Buttons[i].SetActive(true);
				}
				else
				{
					Buttons[i].SetActive(false);
				}
			}	
		}
	}

	public class ClaimData
	{
		public int id;
		public string value;
		public int status;
	}
}
