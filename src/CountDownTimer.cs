/*
 * Shows a countdown on a Text and asks DailyBonus to fetch the bonus once time runs out.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class CountDownTimer : MonoBehaviour
{
	public Text timerText;

	private float endTime;

	private bool running;

	public void StartTimer(long seconds)
	{
		endTime = Time.time + seconds;
		running = true;
		showTime(seconds);
	}

	void Update()
	{
		if (!running)
		{
			return;
		}
		// Ceiling keeps a partial second on screen: with 0.2 s left it shows 00:01. Running is
		// cleared first, so the fetch fires only once.
		long left = (long)Math.Ceiling(endTime - Time.time);
		if (left <= 0)
		{
			running = false;
			showTime(0);
			DailyBonus.instance.FetchBonus();
		}
		else
		{
			showTime(left);
		}
	}

	private void showTime(long seconds)
	{
		TimeSpan time = TimeSpan.FromSeconds(seconds);
		// Hours appear only from one hour up: 3725 s gives 01:02:05, while 59 s gives 00:59.
		if (seconds >= 3600)
		{
			timerText.text = string.Format("{0:00}:{1:00}:{2:00}", (int)time.TotalHours, time.Minutes, time.Seconds);
		}
		else
		{
			timerText.text = string.Format("{0:00}:{1:00}", time.Minutes, time.Seconds);
		}
	}
}
