/*
 * A room-list entry: clicking it connects to the room's server with its stored address, name and
 * stake range, then swaps the room popup for the table list.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonOdaSec : MonoBehaviour
{
    public int port;

    public string ip;

    public int kisi;

    public int minPara;

    public int maxPara;

    public Text odaIsmi;

    public Text kisiSayisi;

    public Text paraAraligi;

    public void odayaGir()
    {
        MenuManager.connectRoom(this.ip, this.port, this.odaIsmi.text, this.minPara, this.maxPara);
        OdaSecPopup.Instance.close();
        MenuManager.instance.masaListesi.open();
    }
}
