/*
 * Shows the end-of-game message. open works out from the payload whether the local player won,
 * then writes a localized sentence with the points won or lost placed between a prefix and a
 * suffix.
 */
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
        bool beyazKazandi = true;
        UnityEngine.Debug.Log(data["sebep"]);
        // Only a kazanan of "s" marks black as the winner; any other value counts as a white win.
        if (string.Compare(data["kazanan"], "s", StringComparison.Ordinal) == 0)
        {
            beyazKazandi = false;
        }
        // A winning colour that differs from the player's colour means the player lost.
        if (beyazKazandi != GameStateController.isPlayerWhite)
        {
            // When sebep is oyunolsun, the loss uses the rakipkabuletti prefix instead of
            // oyunukaybettiniz.
            if (string.Compare(data["sebep"], "oyunolsun", StringComparison.Ordinal) == 0)
            {
                // Each branch writes only if its prefix key exists; otherwise the text stays as it
                // was.
                if (LocalizationManager.instance.GetLocalizedValue("rakipkabuletti") != null)
                {
                    this.text.text = LocalizationManager.instance.GetLocalizedValue("rakipkabuletti") + (string)data["puan"] + LocalizationManager.instance.GetLocalizedValue("puankaybettiniz");
                    return;
                }
            }
            else if (LocalizationManager.instance.GetLocalizedValue("oyunukaybettiniz") != null)
            {
                this.text.text = LocalizationManager.instance.GetLocalizedValue("oyunukaybettiniz") + (string)data["puan"] + LocalizationManager.instance.GetLocalizedValue("puankaybettiniz");
                return;
            }
        }
        else if (LocalizationManager.instance.GetLocalizedValue("oyunukazandiniz") != null)
        {
            this.text.text = LocalizationManager.instance.GetLocalizedValue("oyunukazandiniz") + (string)data["puan"] + LocalizationManager.instance.GetLocalizedValue("puankazandiniz");
        }
    }
}
