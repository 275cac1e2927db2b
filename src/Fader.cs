/*
 * Drives a full-screen Image colour fade through static fields, so a later Awake replaces the
 * image used by any earlier one. The fade method sets the colour and starting alpha and activates
 * the object. Update then steps alpha by deltaTime times fadeSpeed, hiding the object when a
 * fade-out reaches zero or loading the given scene index when a fade-in reaches one.
 */
using UnityEngine;
using UnityEngine.UI;

public class Fader : MonoBehaviour {
    private static float fadeSpeed;
    private static Color color;
    private static bool fadeIn;
    private static Image fader;
    private static int level;
    private static bool fading;

    void Awake() {
        fader = gameObject.GetComponent<Image>();
        fader.transform.SetAsLastSibling();
        // The object starts hidden, and Update runs only after fade reactivates it.
        gameObject.SetActive(false);
    }

    public static void fade(float fadeSpeed, Color color, bool fadeIn, int level) {
        fading = true;
        fader.gameObject.SetActive(true);
        Fader.fadeSpeed = fadeSpeed;
        Fader.color = color;
        Fader.fadeIn = fadeIn;
        Fader.level = level;
        if (fadeIn) {
            fader.color = new Color(color.r, color.g, color.b, 0);
        } else {
            fader.color = new Color(color.r, color.g, color.b, 1);
        }
    }

    void Update() {
        if(fading) {
            if(!fadeIn) {
                if (fader.color.a > 0) {
                    fader.color = new Color(fader.color.r, fader.color.g, fader.color.b, fader.color.a - (Time.deltaTime * fadeSpeed));
                } else {
                    fader.color = new Color(fader.color.r, fader.color.g, fader.color.b, 0);
                    fader.gameObject.SetActive(false);
                    fading = false;
                }
            } else {
                if (fader.color.a < 1) {
                    // With a fadeSpeed of 2, going from 0 to 1 takes about half a second.
                    fader.color = new Color(fader.color.r, fader.color.g, fader.color.b, fader.color.a + (Time.deltaTime * fadeSpeed));
                } else {
                    fading = false;
                    Application.LoadLevel(level);
                }
            }
        }
    }
}
