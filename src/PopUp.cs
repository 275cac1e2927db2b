/*
 * Base class for fading popups. open activates the object and raises the CanvasGroup alpha to 1,
 * close lowers it to 0 and deactivates the object, and DestroyPopUp also destroys it. Each of
 * these first stops running coroutines, so a fade in and a fade out never run together.
 */
using System;
using System.Collections;
using SimpleJSON;
using UnityEngine;

public class PopUp : MonoBehaviour
{
    public CanvasGroup group;

    
    public void Start()
    {
        // Caches the CanvasGroup on this object; every fade routine reads and writes its alpha.
        this.group = base.GetComponent<CanvasGroup>();
    }

    public virtual void close()
    {
        // Unity cannot start a coroutine on an inactive object, so closing a popup that is already
        // hidden does nothing.
        if (base.gameObject.activeInHierarchy)
        {
            base.StopAllCoroutines();
            // Started by name; since the routine is virtual, a subclass override is the one that
            // runs.
            base.StartCoroutine("closeRoutine");
        }
    }

    public virtual void DestroyPopUp()
    {
        if (base.gameObject.activeInHierarchy)
        {
            base.StopAllCoroutines();
            base.StartCoroutine("DestroyRoutine");
        }
    }

    public virtual void open(JSONClass data)
    {
        base.gameObject.SetActive(true);
        base.StopAllCoroutines();
        base.StartCoroutine("openRoutine");
    }

    public virtual void open()
    {
        base.gameObject.SetActive(true);
        base.StopAllCoroutines();
        base.StartCoroutine("openRoutine");
    }

    public void OnLogOut()
    {
        PlayerPrefs.DeleteKey("loginType");
        SocketController.getInstance().sendDisconnect();
        SocketController.getInstance().DisconnectFromGame();
        Fader.fade(6f, Color.black, true, 0);
    }

    public virtual IEnumerator closeRoutine()
    {
        while (this.group.alpha > 0f)
        {
            // Alpha changes by 2 per second, so a full fade takes about half a second; each yield
            // waits one frame.
            this.group.alpha -= Time.deltaTime * 2f;
            yield return false;
        }
        // The loop can overshoot below zero, so alpha is clamped before the object is hidden.
        this.group.alpha = 0f;
        base.gameObject.SetActive(false);
    }

    public virtual IEnumerator DestroyRoutine()
    {
        while (this.group.alpha > 0f)
        {
            this.group.alpha -= Time.deltaTime * 2f;
            yield return false;
        }
        this.group.alpha = 0f;
        base.gameObject.SetActive(false);
        UnityEngine.Object.Destroy(base.gameObject);
    }

    public virtual IEnumerator openRoutine()
    {
        while (this.group.alpha < 1f)
        {
            this.group.alpha += Time.deltaTime * 2f;
            yield return false;
        }
        this.group.alpha = 1f;
    }
}
