/*
 * A table-list entry: initialize fills its texts and icons from a table's fields and starts
 * loading the player's profile picture; masayaOtur asks the server to join the table by its id.
 */
using UnityEngine;
using UnityEngine.UI;

public class TableButton : MonoBehaviour
{
    public string id;

    public string fuid;

    public bool katlamali;

    public bool hemenoyna;

    public Text usernameText;

    public Text puanText;

    public Text sayiText;

    public Text sureText;

    public GameObject katlamaliIcon;

    public GameObject hemenOynaIcon;

    public Image profileImage;

    public void initialize(string id, string username, string puan, string sayi, string sure, bool katlamali, string fuid, bool hemenoyna)
    {
        this.id = id;
        this.fuid = fuid;
        this.katlamali = katlamali;
        this.hemenoyna = hemenoyna;
        this.usernameText.text = username;
        // puan must be an integer string: long.Parse throws on anything else, and the fields after
        // it are then left unset.
        this.puanText.text = Utils.numberFormat(long.Parse(puan));
        this.sayiText.text = sayi;
        this.sureText.text = sure + " sn";
        this.katlamaliIcon.SetActive(katlamali);
        this.hemenOynaIcon.SetActive(hemenoyna);
        HTTPController.instance.LoadFBImage(fuid, this.profileImage);
    }

    public void masayaOtur()
    {
        SocketController.instance.sendOyunKatil(this.id);
    }
}
