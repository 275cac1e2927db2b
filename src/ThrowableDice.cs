/*
 * Dice display for the game screen. The roll button hides itself and asks the server for a roll;
 * rollDice later shows Dice.first and Dice.second, plays the sound and, on the player's turn,
 * records the moves the dice allow. updateAlpha dims a die once its value is gone from that
 * recorded list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ThrowableDice : MonoBehaviour {
    public static ThrowableDice instance;

    //Iki zarin resimleri
    public Image[] images;
    //Zar yuzleri (1-6), varsa
    public Sprite[] faces;

    void Awake() {
        instance = this;
    }

    public void sendRollMessage() {
        GameStateController.instance.zarButton.SetActive(false);
        SocketController.instance.sendZarAt();
    }

    public void rollDice() {
        zarGoster(images[0], Dice.first);
        zarGoster(images[1], Dice.second);
        AudioManager.instance.playZar();

        if (GameStateController.instance.isPlayersTurn()) {
            List<int> zarlar = new List<int>();
            // A double gives four moves: 3-3 records [3,3,3,3], while 2-5 records [2,5].
            if (Dice.isDouble) {
                zarlar.Add(Dice.first);
                zarlar.Add(Dice.second);
            }
            zarlar.Add(Dice.first);
            zarlar.Add(Dice.second);
            Board.instance.gameRecord.Peek().boardInfos.Peek().zarlar = zarlar;

            //Oynanacak hamle yoksa sira rakibe gecer
            if (!Board.instance.checkAllMovements(GameStateController.isPlayerWhite)) {
                Board.instance.endTurn();
                Board.instance.endTurn(!GameStateController.isPlayerWhite, new List<int>());
            }
        }
    }

    private void zarGoster(Image image, int zar) {
        // Sprites are set only when all six faces exist; zar - 1 maps the values 1 to 6 onto
        // indices 0 to 5.
        if (faces != null && faces.Length >= 6) {
            image.sprite = faces[zar - 1];
        }
        // Full opacity undoes any dimming left by updateAlpha from the previous roll.
        image.color = new Color(1f, 1f, 1f, 1f);
        Text text = image.GetComponentInChildren<Text>();
        if (text != null) {
            text.text = zar.ToString();
        }
    }

    //Kullanilan zarin rengini soluklastirir
    public void updateAlpha() {
        List<int> zarlar = Board.instance.gameRecord.Peek().boardInfos.Peek().zarlar;
        // With a double, both dice stay bright until the last matching value in the list has been
        // used.
        images[0].color = new Color(1f, 1f, 1f, zarlar.Contains(Dice.first) ? 1f : 0.5f);
        images[1].color = new Color(1f, 1f, 1f, zarlar.Contains(Dice.second) ? 1f : 0.5f);
    }
}
