/*
 * Shows a server-configured promotional popup. Static fields set what the button does and where
 * the image comes from, and Start loads that image only while isDestroyed is false. Pressing the
 * button opens a store page or link, opens the shop, or asks the server for a rating reward, which
 * MenuManager pays ten seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MultiPurposePop : MonoBehaviour
{
    public static string packetName;

    public static float refWidth = 1920f;

    public static float refHeight = 1080f;

    public static bool destroyOnClick = true;

    public static string type = "rate";

    public static string data = "http://www.google.com";

    public static string data2 = string.Empty;

    public static string imagePath = "https://images.example/popup/banner.png";

    public Image image;

    public RectTransform imageRect;

    public Button button;

    public PopUp shopPop;

    private string rateText;

    public long amount;

    /// <summary>
    /// Starts as true, so the image is loaded only after other code clears it. Once a press hides
    /// the popup, it is set to true again so a later Start skips the download.
    /// </summary>
    public static bool isDestroyed = true;

    public static MultiPurposePop instance;

    private bool scaleByWidth = true;

    private void Awake()
    {
        MultiPurposePop.instance = this;
    }

    private void Start()
    {
        if (!MultiPurposePop.isDestroyed)
        {
            base.StartCoroutine(this.loadPopImage(MultiPurposePop.imagePath, this.image));
        }
    }

    public IEnumerator loadPopImage(string url, Image img)
    {
        WWW www = new WWW(url);
        // A placeholder texture; LoadImageIntoTexture replaces its size and contents with the
        // downloaded image.
        Texture2D texture = new Texture2D(128, 128, TextureFormat.RGB24, false);
        yield return www;
        www.LoadImageIntoTexture(texture);
        if (img != null)
        {
            // The sprite's pivot is the bottom-left corner.
            img.sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0f, 0f));
        }
        // The popup becomes visible and clickable only after the download has been waited on.
        this.image.color = Color.white;
        this.button.enabled = true;
    }

    public void OnButtonPressed()
    {
        if (MultiPurposePop.type == "storeLink")
        {
            Application.OpenURL("market://details?id=" + MultiPurposePop.data);
        }
        else if (MultiPurposePop.type == "link")
        {
            Application.OpenURL(MultiPurposePop.data);
        }
        else if (MultiPurposePop.type == "store")
        {
            this.shopPop.open();
        }
        else if (MultiPurposePop.type == "rate")
        {
            HTTPController.instance.GetRateReward(new HTTPController.Callback(this.onRateData), MultiPurposePop.data);
        }
        else if (MultiPurposePop.type == "packet")
        {
        }
        // The popup is hidden by zero alpha and a disabled button, not destroyed, and the packet
        // type does nothing beyond this.
        if (MultiPurposePop.destroyOnClick)
        {
            MultiPurposePop.isDestroyed = true;
            this.image.color = new Color(1f, 1f, 1f, 0f);
            this.button.enabled = false;
        }
    }

    public void onRateData(string response)
    {
        UnityEngine.Debug.Log(response);
        SimpleJSON.JSONNode json = SimpleJSON.JSON.Parse(response);
        if (json != null && json["success"].AsBool)
        {
            this.amount = json["amount"].AsInt;
            this.rateText = json["message"];
            // Invoke finds the method by name after 10 seconds, so giveRateReward must keep this
            // exact name.
            base.Invoke("giveRateReward", 10f);
            UnityEngine.Debug.Log(json["device"]);
        }
    }

    private void giveRateReward()
    {
        MenuManager.instance.hediyeKazan(this.amount, this.rateText);
    }
}
