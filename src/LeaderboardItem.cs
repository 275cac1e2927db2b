/*
 * Holds the text and image references for one leaderboard row, which EnIyilerPopup fills on each
 * clone.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardItem : MonoBehaviour
{
	public Text placeText;
	public Text nameText;
	public Text mlText;
	public GameObject firstImage;
	public Image profileImage;
	public string id;

	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}
}
