using System;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

public class OyunBittiPopup : PopUp
{
    public Text text;

    public override void open(JSONClass data)
    {
        base.open();
        bool flag = true;
        UnityEngine.Debug.Log(data["sebep"]);
        if (string.Compare(data["kazanan"], "s", StringComparison.Ordinal) == 0)
        {
            flag = false;
        }
        if (flag != GameStateController.isPlayerWhite)
        {
            if (string.Compare(data["sebep"], "oyunolsun", StringComparison.Ordinal) == 0)
            {
                if (LocalizationManager.instance.GetLocalizedValue("rakipkabuletti") != null)
                {
                    string localizedValue = LocalizationManager.instance.GetLocalizedValue("rakipkabuletti");
                    string localizedValue2 = LocalizationManager.instance.GetLocalizedValue("puankaybettiniz");
                    this.text.text = localizedValue + (string)data["puan"] + localizedValue2;
                    return;
                }
            }
            else if (LocalizationManager.instance.GetLocalizedValue("oyunukaybettiniz") != null)
            {
                string localizedValue3 = LocalizationManager.instance.GetLocalizedValue("oyunukaybettiniz");
                string localizedValue4 = LocalizationManager.instance.GetLocalizedValue("puankaybettiniz");
                this.text.text = localizedValue3 + (string)data["puan"] + localizedValue4;
                return;
            }
        }
        else if (LocalizationManager.instance.GetLocalizedValue("oyunukazandiniz") != null)
        {
            string localizedValue5 = LocalizationManager.instance.GetLocalizedValue("oyunukazandiniz");
            string localizedValue6 = LocalizationManager.instance.GetLocalizedValue("puankazandiniz");
            this.text.text = localizedValue5 + (string)data["puan"] + localizedValue6;
        }
    }
}
