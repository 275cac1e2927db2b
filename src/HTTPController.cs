/*
 * Persistent MonoBehaviour that sends GET requests to the game's web API and loads profile
 * pictures into UI images. Awake keeps one live instance across scene loads, and other code
 * reaches it through the static instance field. Each request method builds a query URL from
 * GameSettings values and starts the MakeHTTPGET coroutine. That coroutine hands the response text
 * to a Callback, or "-1" on error. Guest ids get a fixed sprite and no download.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.UI;

public class HTTPController : MonoBehaviour
{
	public static HTTPController instance;

	public Sprite guestImg;

	private void Awake()
	{
		// singleton where instance created during initialization
		if (instance != null)
		{
			// When a second HTTPController wakes, the older one's whole GameObject is destroyed
			// and the newest takes over.
			Destroy(instance.gameObject);	
		}
		instance = this;
		DontDestroyOnLoad(this);
	}

	public void LoadFBImage(string fuid, Image sprite)
	{
		// Guest ids skip the network and show guestImg at once.
		if (isGuest(fuid)){
			sprite.sprite = guestImg;
			return;
		}
		string url = string.Format(Constants.FacebookPictureURL, fuid);
		StartCoroutine(LoadHTTPImage(url, sprite));
	}

	public void FbLogin(Callback callback)
	{
		string url = string.Format("https://game.example/mobile/mobile_api_android_v2.php?id={0}&hash={1}&access_token={2}&action=login&dType=android&appVer={3}&device_id={4}",GameSettings.facebookID,GameSettings.apiKey,GameSettings.facebookToken,Application.version,GameSettings.deviceId);
		StartCoroutine (MakeHTTPGET(url,callback));
		// Logs only the part before '?', so the query parameters stay out of the log.
		Debug.Log ("urlfb" + url.Split('?')[0]);
	}
	public void GuestLogin(Callback callback)
	{
		string url;
		// A facebookID of "-1" takes the device-id login. Any other id sends the stored apiKey
		// with an access token of "0".
		if (GameSettings.facebookID == "-1") {
			url = string.Format ("https://game.example/mobile/mobile_api_android_v2.php?id={0}&device_id={1}&ver={2}&action=login&dType=android&appVer={3}", GameSettings.facebookID, GameSettings.deviceId, Application.version, Application.version);
		} else {
			url = string.Format ("https://game.example/mobile/mobile_api_android_v2.php?id={0}&hash={1}&access_token={2}&action=login&dType=android&appVer={3}&device_id={4}",GameSettings.facebookID,GameSettings.apiKey,"0",Application.version,GameSettings.deviceId);
		}
		StartCoroutine (MakeHTTPGET(url,callback));
	}
	public IEnumerator MakeHTTPGET(string url, Callback callback)
	{
		Debug.Log(">> " + url.Split('?')[0]);

		WWW www = new WWW (url);
		yield return www;
		// A failed request still calls the callback, with the string "-1", so callers must test
		// for that value.
		if(www.error == null)
		{

			Debug.Log(www.text);
			callback.Invoke(www.text);
		}
		else
		{
			Debug.Log(www.error);
			callback.Invoke("-1");
		}
	}
	public void sendLog(string data){
		WWWForm form = new WWWForm();
		form.AddField ("boardstate", data);
		// Constructing WWW with a form starts a POST right away. Nothing yields on it, so its
		// response is not read.
		WWW w = new WWW ("https://game.example/mobile-logs/log.php",form);
		Debug.Log ("data");

	}
	public void GetRateReward(Callback callback,string url)
	{
		// The caller supplies the complete URL.
		StartCoroutine (MakeHTTPGET(url,callback));
	}
	public void GetRooms(Callback callback)
	{
		string url = string.Format("https://game.example/mobile/mobile_api_android_v1.php?id={0}&hash={1}&action=rooms", GameSettings.facebookID, GameSettings.apiKey);
		StartCoroutine (MakeHTTPGET(url,callback));
	}
	public void GetTopList(Callback callback)
	{
		string url = string.Format("https://game.example/mobile/mobile_api_android_v1.php?id={0}&hash={1}&action=toplist", GameSettings.facebookID, GameSettings.apiKey);
		StartCoroutine (MakeHTTPGET(url,callback));
	}

	public void Get10MinReward(Callback callback)
	{
		// Parameter h is GameSettings.Md5 of the id joined with a fixed suffix.
		string url = string.Format ("https://game.example/mobile/local_push_award.php?fuid={0}&h={1}", GameSettings.facebookID, GameSettings.Md5(GameSettings.facebookID+"SALT_PLACEHOLDER"));
		Debug.Log (url.Split('?')[0]);
		StartCoroutine (MakeHTTPGET(url,callback));
	}
	public IEnumerator LoadHTTPImage(string url, Image img)
	{
		WWW www = new WWW(url);
		// LoadImageIntoTexture replaces this 128x128 placeholder's size and pixels with the
		// downloaded image.
		Texture2D texture = new Texture2D(128,128, TextureFormat.DXT1, false);

		yield return www;

		www.LoadImageIntoTexture(texture);

		// The Image is checked after the wait because it may have been destroyed during the
		// download. The sprite's pivot is its bottom-left corner.
		if(img != null && string.IsNullOrEmpty(www.error))
		{
			img.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0,0));
		}
	}
	public bool isGuest(string fuid)
	{
		// Ids beginning with either prefix count as guests; for example "990000042" matches the
		// second prefix and "123456" matches neither.
		return fuid.StartsWith ("99900000") || fuid.StartsWith ("9900000");
	}
	public void buyItem(Callback callback,string signature,string data){
		string url = string.Format ("https://game.example/credits/verifyReceiptAndro.php", GameSettings.facebookID,signature,data);
		Debug.Log (url);
		StartCoroutine (MakeHTTPGET(url,callback));
	}
	/// <summary>
	/// Receives the response body, or "-1" when the request failed.
	/// </summary>
	public delegate void Callback(string text);
}
