/*
 * Lets the player set up a new table. Two sliders choose the stake and the time, two toggles
 * choose the katlamali and hemenOyna options, and kur sends the choice over the socket.
 */
using UnityEngine;
using UnityEngine.UI;

public class OyunKurPopup : PopUp
{
    public Slider puanSlider;

    public Slider sureSlider;

    public Text puanText;

    public Text sureText;

    public GameObject katlamaliOpen;

    public GameObject katlamaliClosed;

    public GameObject hemenOynaOpen;

    public GameObject hemenOynaClosed;

    public bool katlamali = true;

    public bool hemenOyna = true;

    private void Start()
    {
    }

    private void Update()
    {
        // The labels follow the sliders every frame. Each sure step is 30 seconds, so a slider
        // value of 4 shows "120 sn".
        this.puanText.text = Utils.numberFormat((long)this.puanSlider.value);
        this.sureText.text = this.sureSlider.value * 30f + " sn";
    }

    public override void open()
    {
        base.open();
        // The stake is bounded by the current room's range, which connectRoom stored in
        // GameSettings.
        this.puanSlider.minValue = GameSettings.min;
        this.puanSlider.maxValue = GameSettings.max;
    }

    public void toggleKatlama()
    {
        this.katlamali = !this.katlamali;
        // Exactly one of the two indicator objects is active, matching the flag.
        this.katlamaliOpen.SetActive(this.katlamali);
        this.katlamaliClosed.SetActive(!this.katlamali);
    }

    public void toggleHemenOyna()
    {
        this.hemenOyna = !this.hemenOyna;
        this.hemenOynaOpen.SetActive(this.hemenOyna);
        this.hemenOynaClosed.SetActive(!this.hemenOyna);
    }

    public void kur()
    {
        long puan = (long)this.puanSlider.value;
        // Uses the same 30-second step as the label, truncated to whole seconds.
        int sure = (int)(this.sureSlider.value * 30f);
        // Both flags go to the server as 1 or 0.
        int katlamali = 0;
        int hemenOyna = 0;
        if (this.katlamali)
        {
            katlamali = 1;
        }
        if (this.hemenOyna)
        {
            hemenOyna = 1;
        }
        SocketController.instance.sendOyunKur(puan, sure, katlamali, hemenOyna);
    }
}
