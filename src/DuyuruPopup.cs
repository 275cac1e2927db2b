/*
 * Shows the base popup and fills its text from the "mesaj" field of the given JSON.
 */
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;

public class DuyuruPopup : PopUp {

	public Text text;

    public override void open(JSONClass data)
    {
        base.open();
        text.text= data["mesaj"];
    }
}
