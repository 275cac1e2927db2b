/*
 * Leaderboard popup. Opening it requests the top list over HTTP. Each row of the reply becomes a
 * clone of the sample LeaderboardItem under the sample's parent, and the container is resized to
 * fit. Closing removes the clones and logs the menu screen.
 */
using UnityEngine;

using UnityEngine.UI;
using SimpleJSON;
using TNetSdk;

public class EnIyilerPopup : PopUp
{
	public LeaderboardItem sample;
	public VerticalLayoutGroup layout;
	public RectTransform containerRect;

	public float itemHeight = -1;

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			close();
		}
	}

	public override void open()
	{
		base.open();

		HTTPController.instance.GetTopList(new HTTPController.Callback(onTopListData));

        GoogleAnalyticsV3.instance.LogScreen("EnIyiler");
    }

	public override void close()
	{
		if (containerRect != null)
		{
			// Destroys children until only the first remains. DestroyImmediate is used because it
			// drops childCount right away, which the loop needs in order to end.
			while (containerRect.transform.childCount > 1)
			{
				Transform t = containerRect.transform.GetChild(1);
				if (t != null && t.gameObject != null)
				{
					GameObject.DestroyImmediate(t.gameObject);
				}
			}

		}

		base.close();
        GoogleAnalyticsV3.instance.LogScreen("AnaMenu");
    }

	public void onTopListData(string response)
	{
		// -1 marks the height as unread. The sample's height is read once and reused by later
		// calls.
		if (itemHeight == -1)
		{
			itemHeight = sample.GetComponent<RectTransform>().rect.height;
		}
		JSONNode root = JSON.Parse(response);
		JSONArray rootArray = (JSONArray) root["toplist"];
		for (int i = 0; i < rootArray.Count; i++)
		{
			LeaderboardItem item = Instantiate(sample);
			// The top row shows firstImage in place of a number, and every other row shows its
			// place, counted from 1.
			if (i == 0)
			{
				item.firstImage.SetActive(true);
			}
			else
			{
				item.placeText.text = (i + 1).ToString();
			}
			item.nameText.text = rootArray[i]["username"];

			item.mlText.text = Utils.numberFormat(long.Parse(rootArray[i]["puan"]));

			item.transform.SetParent(sample.transform.parent);
			item.transform.localScale = sample.transform.localScale;
			item.gameObject.SetActive(true);
		}
		// The height is scaled by 0.85 per row. For example, 10 rows with a height of 100 make the
		// container 850 tall.
		containerRect.sizeDelta = new Vector2(containerRect.sizeDelta.x, rootArray.Count * itemHeight * 0.85f);
	}
}
