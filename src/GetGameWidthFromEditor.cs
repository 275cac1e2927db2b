/*
 * In the editor outside play mode, before each render it finds the objects named Carousel and
 * Canvas, caches their components, and raises the carousel's screenRatio to screen width over the
 * canvas reference width, never lowering it.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class GetGameWidthFromEditor : MonoBehaviour
{
    Carousel carousel;
    CanvasScaler canvas;

    void OnPreRender()
    {
        if (Application.isEditor)
        {
            if (Application.isPlaying)
            {
                return;
            }
            if (carousel == null)
            {
                carousel = GameObject.Find("Carousel").GetComponent<Carousel>();
            }

            if (canvas == null)
            {
                canvas = GameObject.Find("Canvas").GetComponent<CanvasScaler>();
            }

            if (Screen.width/canvas.referenceResolution.x > carousel.screenRatio)
            {
                carousel.screenRatio = (Screen.width / canvas.referenceResolution.x);
            }
        }
    }
}
