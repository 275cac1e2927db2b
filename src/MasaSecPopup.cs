/*
 * Shows a live list of open tables inside a joined room, with one TableButton per table id.
 * Initialize builds the list from the room's member-list payload. After that, the observer
 * callbacks registered in open add, refresh or remove single tables as server events arrive. The
 * tables dictionary is the shared state: every change goes through it and then resizes
 * containerRect to fit. Closing disconnects from the game server, tears down the buttons and
 * returns to the room chooser.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

public class MasaSecPopup : PopUp
{
    public Text title;

    public int min;

    public int max;

    /// <summary>
    /// Keyed by the table id string from the server. Initialize creates it fresh, so addTable and
    /// removeTable need Initialize to have run first.
    /// </summary>
    public Dictionary<string, TableButton> tables;

    public TableButton sample;

    public GridLayoutGroup layout;

    public RectTransform containerRect;

    public PopUp katilmaok;

    private void Start()
    {
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            this.close();
        }
    }

    public override void open()
    {
        base.open();

        // Registered on every open. Each event name maps to the like-named method on this
        // GameObject, which receives the JSON payload.
        ObserverCenter.getInstance().AddObserver("onOdaoyuniptal", "onOdaoyuniptalReceived", base.gameObject);
        ObserverCenter.getInstance().AddObserver("onOdaoyunekle", "onOdaoyunekleReceived", base.gameObject);
        ObserverCenter.getInstance().AddObserver("onOdaoyunbasladi", "onOdaoyunbasladiReceived", base.gameObject);
        ObserverCenter.getInstance().AddObserver("onKatilmaok", "onKatilmaokReceived", base.gameObject);
        GoogleAnalyticsV3.instance.LogScreen("MasaSec");
    }

    /// <summary>
    /// A cancelled table leaves the list the same way as a started one, by its id.
    /// </summary>
    public void onOdaoyuniptalReceived(JSONClass json)
    {
        this.removeTable(json["id"]);
    }

    public void onOdaoyunekleReceived(JSONClass json)
    {
        this.addTable(json);
    }

    public void onOdaoyunbasladiReceived(JSONClass json)
    {
        this.removeTable(json["id"]);
    }

    public void onKatilmaokReceived()
    {
        this.katilmaok.open();
    }

    public override void close()
    {
        // The leave message is sent only while a live game connection exists; otherwise the send
        // is skipped.
        if (SocketController.instance.gameConnection != null && SocketController.instance.gameConnection.IsConnected())
        {
            SocketController.instance.sendDisconnect();
        }
        if (this.containerRect != null)
        {
            // Removes every child except the first. It always takes index 1 because each
            // DestroyImmediate shifts the remaining children down at once; a deferred Destroy
            // would leave the count unchanged and the loop would not end.
            while (this.containerRect.transform.childCount > 1)
            {
                Transform child = this.containerRect.transform.GetChild(1);
                if (child != null && child.gameObject != null)
                {
                    UnityEngine.Object.DestroyImmediate(child.gameObject);
                }
            }
        }
        if (this.tables != null)
        {
            this.tables.Clear();
        }
        base.close();
        // Relies on OdaSecPopup.Instance, which is set only when that popup's open has run.
        OdaSecPopup.Instance.open();
        GoogleAnalyticsV3.instance.LogScreen("AnaMenu");
    }

    public void Initialize(JSONClass json)
    {
        this.tables = new Dictionary<string, TableButton>();
        // The room name and point range come from GameSettings, which MenuManager.connectRoom
        // fills before connecting.
        this.title.text = GameSettings.roomName;
        this.min = GameSettings.min;
        this.max = GameSettings.max;
        JSONArray oyunlar = (JSONArray)json["oyunlar"];
        for (int i = 0; i < oyunlar.Count; i++)
        {
            this.addTable(oyunlar[i].AsObject);
        }
        // Rows of three, using integer division plus one extra row: 7 tables give 7/3+1 = 3 rows,
        // and 6 tables also give 3, leaving one row spare.
        this.containerRect.sizeDelta = new Vector2(this.containerRect.rect.width, (this.tables.Count / 3 + 1) * this.layout.cellSize.y);
    }

    public void addTable(JSONClass tableInfo)
    {
        // A duplicate id refreshes the existing button instead of adding a second one, so repeated
        // add events do not create copies.
        if (this.tables.ContainsKey(tableInfo["id"]))
        {
            this.updateTable(tableInfo);
        }
        else
        {
            this.newTable(tableInfo);
        }
        this.containerRect.sizeDelta = new Vector2(this.containerRect.rect.width, (this.tables.Count / 3 + 1) * this.layout.cellSize.y);
    }

    public void removeTable(string id)
    {
        // An unknown id is ignored, but the container is still resized.
        if (this.tables.ContainsKey(id))
        {
            // Unity's null check also covers a button whose GameObject was already destroyed.
            if (this.tables[id] != null)
            {
                UnityEngine.Object.Destroy(this.tables[id].gameObject);
            }
            this.tables.Remove(id);
        }
        this.containerRect.sizeDelta = new Vector2(this.containerRect.rect.width, (this.tables.Count / 3 + 1) * this.layout.cellSize.y);
    }

    public void newTable(JSONClass tableInfo)
    {
        TableButton tableButton = UnityEngine.Object.Instantiate(this.sample);
        // The clone joins the template's parent so the grid layout places it, and its scale is
        // reset to 1.
        tableButton.transform.parent = this.sample.transform.parent;
        tableButton.transform.localScale = new Vector3(1f, 1f, 1f);
        // katlamali arrives as a number and becomes true only for 1. hemen must be text that
        // bool.Parse accepts, such as true or false; any other text throws.
        tableButton.initialize(tableInfo["id"], tableInfo["uyebilgi"]["username"], tableInfo["puan"], tableInfo["sayi"], tableInfo["sure"], int.Parse(tableInfo["katlamali"]) == 1, tableInfo["uyebilgi"]["id"], bool.Parse(tableInfo["hemen"]));
        tableButton.gameObject.SetActive(true);
        this.tables.Add(tableInfo["id"], tableButton);
    }

    public void updateTable(JSONClass tableInfo)
    {
        TableButton tableButton = this.tables[tableInfo["id"]];
        tableButton.initialize(tableInfo["id"], tableInfo["uyebilgi"]["username"], tableInfo["puan"], tableInfo["sayi"], tableInfo["sure"], int.Parse(tableInfo["katlamali"]) == 1, tableInfo["uyebilgi"]["id"], bool.Parse(tableInfo["hemen"]));
    }
}
