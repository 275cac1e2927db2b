/*
 * Plays one of two clips through a shared AudioSource and triggers handheld vibration, each gated
 * by a GameSettings flag, while Awake publishes the latest instance through the static field.
 */
using UnityEngine;

public class AudioManager : MonoBehaviour {
    public static AudioManager instance;
    public AudioSource src;
    public AudioClip zar;
    public AudioClip sira;

    void Awake() {
        instance = this;
    }

    public void playZar() {
        if(GameSettings.soundOn) {
            src.clip = zar;
            src.Play();
        }
    }

    public void playSira() {
        if (GameSettings.soundOn) {
            src.clip = sira;
            src.Play();
        }
    }

    public void vibrate() {
        if(GameSettings.vibrationOn) {
            Handheld.Vibrate();
        }
    }
}
