/*
 * Lists the game rooms the player can pick, filtered to a point range that the player chooses and
 * that is kept in PlayerPrefs. Each open re-reads the saved range and fetches the room list over
 * HTTP. onRoomsData reuses one button per room id in roomDict, refreshes its fields and shows it
 * only if the room's range fits inside the chosen one. setMinMax changes the range, and
 * updateButtons reapplies the same filter without a new request. open also publishes the instance
 * that MasaSecPopup.close uses to come back here.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

public class OdaSecPopup : PopUp
{
    /// <summary>
    /// Kept across opens, so a room id seen before reuses its button instead of cloning a new one.
    /// </summary>
    private Dictionary<int, ButtonOdaSec> roomDict;

    public ButtonOdaSec sample;

    public GridLayoutGroup layout;

    public RectTransform containerRect;

    public int min;

    public int max;

    public PopUp aralikPopUp;

    public Text aralikText;

    public static OdaSecPopup Instance;

    public override void open()
    {
        OdaSecPopup.Instance = this;
        base.open();
        this.getRoomData();
        GoogleAnalyticsV3.instance.LogScreen("OdaSec");
    }

    public void getRoomData()
    {
        // Defaults to the lowest band, 10 to 2000, until setMinMax has saved a choice.
        this.min = PlayerPrefs.GetInt("min", 10);
        this.max = PlayerPrefs.GetInt("max", 2000);
        this.aralikText.text = Utils.numberFormat(this.min) + "-" + Utils.numberFormat(this.max);
        if (this.roomDict == null)
        {
            this.roomDict = new Dictionary<int, ButtonOdaSec>();
        }
        HTTPController.instance.GetRooms(new HTTPController.Callback(this.onRoomsData));
    }

    public void Update()
    {
        // GetKey is true on every frame the key is held, so close is called repeatedly;
        // PopUp.close acts only while the popup is still active.
        if (Input.GetKey(KeyCode.Escape))
        {
            this.close();
        }
    }

    public void onRoomsData(string response)
    {
        JSONNode json = JSON.Parse(response);
        if (json != null)
        {
            JSONArray rooms = (JSONArray)json["rooms"];
            int shownRooms = 0;
            // Stays empty when the localization key is missing, so the count is shown followed
            // only by a space.
            string playerText = string.Empty;
            if (LocalizationManager.instance.GetLocalizedValue("playerText") != null)
            {
                playerText = LocalizationManager.instance.GetLocalizedValue("playerText");
            }
            // A room no longer listed stays hidden; the rooms listed are shown again below.
            foreach (ButtonOdaSec oldButton in this.roomDict.Values)
            {
                oldButton.gameObject.SetActive(false);
            }
            for (int i = 0; i < rooms.Count; i++)
            {
                int key = int.Parse(rooms[i]["id"]);
                ButtonOdaSec buttonOdaSec;
                if (this.roomDict.ContainsKey(key))
                {
                    buttonOdaSec = this.roomDict[key];
                }
                else
                {
                    // New rooms clone the template under the same parent so the grid layout places
                    // them.
                    buttonOdaSec = UnityEngine.Object.Instantiate(this.sample);
                    buttonOdaSec.transform.parent = this.sample.transform.parent;
                    this.roomDict.Add(key, buttonOdaSec);
                }
                buttonOdaSec.port = int.Parse(rooms[i]["port"]);
                buttonOdaSec.ip = rooms[i]["host"];
                buttonOdaSec.kisi = int.Parse(rooms[i]["online"]);
                buttonOdaSec.maxPara = int.Parse(rooms[i]["max"]);
                buttonOdaSec.minPara = int.Parse(rooms[i]["min"]);
                buttonOdaSec.odaIsmi.text = rooms[i]["isim"];
                buttonOdaSec.kisiSayisi.text = (string)rooms[i]["online"] + " " + playerText;
                buttonOdaSec.paraAraligi.text = Utils.numberFormat(buttonOdaSec.minPara) + " - " + Utils.numberFormat(buttonOdaSec.maxPara);
                buttonOdaSec.transform.localScale = new Vector3(1f, 1f, 1f);
                // A room shows only if its whole range lies inside the chosen one. With 2000-10000
                // chosen, a 2000-10000 room shows, but a 1000-5000 room is hidden because 1000 is
                // below 2000.
                if (buttonOdaSec.minPara < this.min || buttonOdaSec.maxPara > this.max)
                {
                    buttonOdaSec.gameObject.SetActive(false);
                }
                else
                {
                    shownRooms++;
                    buttonOdaSec.gameObject.SetActive(true);
                }
            }
            // Four buttons per row, counting only visible ones: 9 shown give 9/4+1 = 3 rows.
            this.containerRect.sizeDelta = new Vector2(this.containerRect.rect.width, (shownRooms / 4 + 1) * this.layout.cellSize.y);
        }
    }

    public void setMinMax(int value)
    {
        // Values 0 to 3 select the four bands. Any other value keeps the current range but still
        // saves it and refreshes the buttons.
        if (value == 0)
        {
            this.min = 10;
            this.max = 2000;
        }
        else if (value == 1)
        {
            this.min = 2000;
            this.max = 10000;
        }
        else if (value == 2)
        {
            this.min = 10000;
            this.max = 100000;
        }
        else if (value == 3)
        {
            this.min = 100000;
            this.max = 5000000;
        }
        this.aralikText.text = Utils.numberFormat(this.min) + "-" + Utils.numberFormat(this.max);
        PlayerPrefs.SetInt("min", this.min);
        PlayerPrefs.SetInt("max", this.max);
        this.updateButtons();
        this.aralikPopUp.close();
    }

    public void updateButtons()
    {
        int shownRooms = 0;
        foreach (KeyValuePair<int, ButtonOdaSec> current in this.roomDict)
        {
            if (current.Value.minPara < this.min || current.Value.maxPara > this.max)
            {
                current.Value.gameObject.SetActive(false);
            }
            else
            {
                shownRooms++;
                current.Value.gameObject.SetActive(true);
            }
        }
        // Scrolls the list back to the top before resizing it.
        this.containerRect.transform.localPosition = new Vector2(0f, 0f);
        this.containerRect.sizeDelta = new Vector2(this.containerRect.rect.width, (shownRooms / 4 + 1) * this.layout.cellSize.y);
    }

    public void toggleAralikPopup()
    {
        if (this.aralikPopUp.gameObject.activeInHierarchy)
        {
            this.aralikPopUp.close();
        }
        else
        {
            this.aralikPopUp.open();
        }
    }

    public override void close()
    {
        base.close();
        GoogleAnalyticsV3.instance.LogScreen("AnaMenu");
    }
}
