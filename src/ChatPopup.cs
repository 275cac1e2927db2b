/*
 * A chat popup that tracks whether it is open, adds a text line for each incoming message and
 * sends typed text to the server. The send route depends on which controller is around: the menu's
 * room chat while the menu is active in the hierarchy, otherwise the in-game chat.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChatPopup : PopUp
{
    public bool isOpen;

    public Text sample;

    public InputField input;

    public override void open()
    {
        base.open();
        this.isOpen = true;
    }

    public override void close()
    {
        base.close();
        this.isOpen = false;
    }

    public void newMessage(string mesaj, bool mine, string name)
    {
        // Each message clones the inactive sample Text under the same parent and keeps its scale,
        // so the lines pile up there in the order they arrive.
        Text line = UnityEngine.Object.Instantiate(this.sample);
        line.transform.SetParent(this.sample.transform.parent);
        line.transform.localScale = this.sample.transform.localScale;
        if (mine)
        {
            line.text = "Ben: " + mesaj;
        }
        else if (name != string.Empty)
        {
            line.text = name + ": " + mesaj;
        }
        else
        {
            line.text = mesaj;
        }
        line.gameObject.SetActive(true);
    }

    public void send()
    {
        if (this.input.text == string.Empty)
        {
            return;
        }
        if (MenuManager.instance != null && MenuManager.instance.gameObject.activeInHierarchy)
        {
            SocketController.instance.sendOdaMesaj(this.input.text);
        }
        else if (GameStateController.instance != null)
        {
            SocketController.instance.sendOdaOyunMesaj(this.input.text);
        }
        // The field is cleared even when neither controller exists and nothing was sent.
        this.input.text = string.Empty;
    }
}
