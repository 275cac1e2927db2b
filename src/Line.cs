/*
 * A coroutine that shows the glow object for about one second and then hides it; a caller must run
 * it with StartCoroutine.
 */
using System.Collections;
using UnityEngine;

public class Line : MonoBehaviour {
    //Sira yanarken gosterilen obje
    public GameObject glow;

    public IEnumerator startGlow() {
        glow.SetActive(true);
        float end = Time.time + 1f;
        while (Time.time < end) {
            yield return null;
        }
        glow.SetActive(false);
    }
}
