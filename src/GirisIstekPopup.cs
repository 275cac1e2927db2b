/*
 * Popup for a request to join a game. It shows the requester's name, the localized message and
 * their formatted puan. Accepting sends the stored id over the socket and then closes; rejecting
 * only closes.
 */
using UnityEngine;
using UnityEngine.UI;

public class GirisIstekPopup : PopUp
{
    public string id;
    public Text text;

    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
    }

    public void Initialize(string name, long puan, string id)
    {
        this.id = id;
        // If the localization key is missing, the text is left unchanged.
        if (LocalizationManager.instance.GetLocalizedValue("oyunagirmekistiyor") != null)
        {
            string baseText = LocalizationManager.instance.GetLocalizedValue("oyunagirmekistiyor");
            text.text = name + baseText + Utils.numberFormat(puan);
        }
    }

    public void kabulEt()
    {
        SocketController.instance.sendOyunGirisKabul(id);
        close();
    }

    public void reddet()
    {
        close();
    }
}
