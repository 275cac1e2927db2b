/*
 * Plays a rewarded ad for the linked DailyBonusItem and unlocks that item's claim button
 * afterwards. The button's click is wired in Start. The placement shown is placementId joined with
 * the item's id, so "Rewarded" and id 3 give "Rewarded3". If the readiness check fails, the ad is
 * skipped and the item is unlocked at once.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Advertisements;

public class DailyRewardedAds : MonoBehaviour
{

	public GameObject DailyBonusItem;

	public string placementId = "Rewarded";
	private Button m_Button;
	bool showAds;

	void Start()
	{
		m_Button = GetComponent<Button>();
		if (m_Button)
		{
			m_Button.onClick.AddListener(ShowRewardedAd);
		}
	}

	void Update()
	{

	}


	public void ShowRewardedAd()
	{
		if (Advertisement.IsReady(placementId + DailyBonusItem.GetComponent<DailyBonusItem>().id))
		{
			var options = new ShowOptions { resultCallback = HandleShowResult };
			// The result arrives later through HandleShowResult, not when this call returns.
			Advertisement.Show(placementId + DailyBonusItem.GetComponent<DailyBonusItem>().id, options);
		}
		else
		{
			DailyBonusItem.GetComponent<DailyBonusItem>().WatchAdsButton();
		}
	}

	private void HandleShowResult(ShowResult result)
	{
		// Finished and Failed both unlock the claim button. Skipped leaves the row as it was.
		switch (result)
		{
			case ShowResult.Finished:
				Debug.Log("The ad was successfully shown.");
				DailyBonusItem.GetComponent<DailyBonusItem>().WatchAdsButton();
				break;
			case ShowResult.Skipped:
				Debug.Log("The ad was skipped before reaching the end.");
				break;
			case ShowResult.Failed:
				Debug.LogError("The ad failed to be shown.");
				DailyBonusItem.GetComponent<DailyBonusItem>().WatchAdsButton();
				break;
		}
	}
}
