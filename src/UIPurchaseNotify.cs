/*
 * Shows a message popup for two seconds, then closes it and runs the callback once. Without an
 * instance, the message is only logged and the callback runs at once.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIPurchaseNotify : MonoBehaviour
{
	public static UIPurchaseNotify instance;

	public Text messageText;

	public PopUp popup;

	private Action callback;

	void Awake()
	{
		instance = this;
	}

	public static void ShowMessage(string message, Action callback)
	{
		if (instance == null)
		{
			Debug.Log(message);
			if (callback != null)
			{
				callback();
			}
			return;
		}
		instance.messageText.text = message;
		instance.callback = callback;
		instance.popup.open();
		instance.Invoke("closeMessage", 2f);
	}

	private void closeMessage()
	{
		popup.close();
		if (callback != null)
		{
			Action done = callback;
			// The callback is cleared before it is called, so a ShowMessage made from inside it
			// keeps its own new callback.
			callback = null;
			done();
		}
	}
}
