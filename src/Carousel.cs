/*
 * Lays out a horizontal row of buttons and eases this object so the current item sits at the
 * canvas centre whenever the primary mouse button is up. Each item is then rescaled, repositioned
 * and faded by its distance from that centre. The two editor-invoked builders destroy existing
 * children, spawn buttons from a Resources prefab one slot apart, and place the row on a starting
 * item before calling Moving. Moving recomputes currentIndex, so Update's snap target follows
 * whichever item last came within half a slot of centre.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class Carousel : MonoBehaviour
{
    public int count, os;
    public float width = 200f, radius = 3f;
    public bool isItemNativeSize, isOverlayNativeSize, isContainerNativeSize, useContainer, useOverlay;
    public float itemFade, overlayFade, containerFade;
    public Sprite containerSprite, overlaySprite;
    public int itemWidth, itemHeight, containerWidth, containerHeight, overlayWidth, overlayHeight;
    public item[] items;
    public Sprite[] sprites;
    public Button buttonPrefab;
    public Image container, overlay;
    public float height;
    public GameObject canvas;
    public bool containerInfo, itemInfo, overlayInfo, generalInfo;
    public int currentIndex, previousIndex, startingIndex;
    public ScrollRect scroller;
    public float screenRatio;
    /// <summary>
    /// Holds a spawned button and the three images taken from its CarouselItem component, which the
    /// button is expected to carry.
    /// </summary>
    [Serializable]
    public class item
    {
        public Image overlayImage, containerImage, itemImage;
        public Button button;
        public item(Button button)
        {
            this.button = button;
            CarouselItem objectComponents = button.GetComponent<CarouselItem>();
            this.overlayImage = objectComponents.overlay;
            this.containerImage = objectComponents.container;
            this.itemImage = objectComponents.item;
        }
    }

    // Use this for initialization
    void Start()
    {
		// For a 1900-pixel-wide screen this is 2, so a width of 200 spaces items 400 pixels apart.
		screenRatio = Screen.width / 950f;
	}

    public void Moving()
    {
        if (canvas == null)
        {
            canvas = GameObject.Find("Canvas");
        }

        // Offset of the row from the canvas centre; item i is centred when this equals i slots.
        float currentPos = this.transform.position.x - canvas.transform.position.x;
        previousIndex = currentIndex;
        for (int i = 0; i < items.Length; i++)
        {
            var item = items[i];
            // Signed distance of item i from centre: with ratio 1 and width 200, an offset of 300
            // gives item 1 a temp of 100 and item 2 a temp of -100.
            float temp = -(i * ((width * screenRatio)) - currentPos);

            // Scale falls linearly over 500 times radius times screenRatio; with radius 3 and
            // ratio 1, a temp of 300 gives 0.8, and beyond 1200 the check below hides the item.
            item.button.transform.localScale = new Vector2(1f, 1f) * (1f - Mathf.Abs(temp) / (500f * radius * screenRatio));
            if (item.button.transform.localScale.x < .2f)
            {
                item.button.transform.localScale = Vector2.zero;
            }
            // The item within half a slot of centre becomes current and moves to last sibling so
            // it draws above its neighbours; previousIndex was taken on entry, so OnItemChanged
            // fires when this differs from it.
            if (temp < ((width * screenRatio) / 2) && temp > -(width * screenRatio / 2))
            {
                currentIndex = i;
                if (currentIndex != previousIndex)
                {
                    OnItemChanged();
                }
                item.button.transform.SetAsLastSibling();
            }
            // Multiplying the distance by the same scale pulls far items inward, and the vertical
            // position is kept.
            item.button.transform.position = new Vector2(temp * (1f - Mathf.Abs(temp) / (500f * radius * screenRatio)) + canvas.transform.position.x, item.button.transform.position.y);


            if (useContainer)
            {
                // Alpha drops by the fade factor per 100 units of distance, divided by
                // screenRatio; a fade of 0.5 at a temp of 100 with ratio 1 gives 0.5.
                item.containerImage.color = new Color(1f, 1f, 1f, (1f - containerFade * (Mathf.Abs(temp) / 100) / screenRatio));
            }
            item.itemImage.color = new Color(1f, 1f, 1f, (1f - itemFade * (Mathf.Abs(temp) / 100) / screenRatio));

            if (useOverlay)
            {
                item.overlayImage.color = new Color(1f, 1f, 1f, (1f - overlayFade * (Mathf.Abs(temp) / 100) / screenRatio));
            }
        }
    }

    public void Update()
    {
        if (scroller == null)
        {
            scroller = transform.parent.GetComponent<ScrollRect>();
        }
 
        // While the button is held the row is left alone; once it is released the row eases toward
        // the current item by deltaTime times 20 each frame.
        if (!Input.GetMouseButton(0))
        {
            float currentPos = -canvas.transform.position.x;
            // This target puts the row currentIndex slots right of the canvas centre, giving that
            // item a temp of zero in Moving.
            float newPos = currentIndex * ((width * screenRatio)) - currentPos;
            this.transform.position = Vector2.Lerp(this.transform.position, new Vector2(newPos, this.transform.position.y), Time.deltaTime * 20f);
            Moving();
        }
    }

    public void Instantiate() //custom editor button.
    {
        if (scroller == null)
        {
            scroller = transform.parent.GetComponent<ScrollRect>();
        }

        if (canvas == null)
        {
            canvas = GameObject.Find("Canvas");
        }

        // The outer loop repeats the pass until no children remain.
        while (transform.childCount > 0)
        {
            foreach (Transform child in transform)
            {
                DestroyImmediate(child.gameObject);
            }
        }

        // Clamped so that every item has a sprite.
        count = Math.Min(count, sprites.Length);
        items = new item[count];

        buttonPrefab = Resources.Load<Button>("Prefabs/carouselButton");

        for (int i = 0; i < count; i++)
        {
            items[i] = new item(Instantiate(buttonPrefab));
            items[i].button.transform.SetParent(this.transform);
            items[i].button.transform.SetAsFirstSibling();
            items[i].button.name = "carouselItem" + (i + 1);

            // Sprites are assigned in reverse, so item i shows sprites[count - i - 1].
            items[i].itemImage.sprite = sprites[count - i - 1];
            if (isItemNativeSize)
                items[i].itemImage.SetNativeSize();
            else
                items[i].itemImage.rectTransform.sizeDelta = new Vector2(itemWidth, itemHeight);

            if (useContainer)
            {
                items[i].containerImage.sprite = containerSprite;
                if (isContainerNativeSize)
                    items[i].containerImage.SetNativeSize();
                else
                    items[i].containerImage.rectTransform.sizeDelta = new Vector2(containerWidth, containerHeight);
            }
            else
            {
                // Unused container and overlay images are made fully transparent rather than
                // removed.
                items[i].containerImage.color = new Color(0f, 0f, 0f, 0f);
            }

            if (useOverlay)
            {
                items[i].overlayImage.sprite = overlaySprite;
                if (isOverlayNativeSize)
                    items[i].overlayImage.SetNativeSize();
                else
                    items[i].overlayImage.rectTransform.sizeDelta = new Vector2(overlayWidth, overlayHeight);
            }
            else
            {
                items[i].overlayImage.color = new Color(0f, 0f, 0f, 0f);
            }

            // Item i starts at the canvas centre plus i slots, at the scroll view's height.
            items[i].button.transform.position = new Vector3(canvas.transform.position.x, scroller.transform.position.y) + new Vector3((width * screenRatio) * i, 0f);
            items[i].button.transform.SetAsLastSibling();
        }

        currentIndex = startingIndex;
        float currentPos = -canvas.transform.position.x;
        // This centres item count - startingIndex - 1, which shows sprites[startingIndex]; with
        // count 5 and startingIndex 1 that is item 3, and Moving then sets currentIndex to 3.
        float newPos = ((count - currentIndex - 1) * ((width * screenRatio))) - currentPos;
        this.transform.position = new Vector2(newPos, this.transform.position.y);

        // Items from the centred one to the end go to the front of the sibling list and draw
        // beneath the rest until Moving raises the centred one.
        for (int i = (count - currentIndex - 1); i < count; i++)
        {
            items[i].button.transform.SetAsFirstSibling();
        }

        Moving();
    }

	/// <summary>
	/// Performs the same build without sprites or styling, and count is not clamped here.
	/// </summary>
	public void Instantiate2() //custom editor button.
	{
		if (scroller == null)
		{
			scroller = transform.parent.GetComponent<ScrollRect>();
		}

		if (canvas == null)
		{
			canvas = GameObject.Find("Canvas");
		}

		while (transform.childCount > 0)
		{
			foreach (Transform child in transform)
			{
				DestroyImmediate(child.gameObject);
			}
		}

		items = new item[count];

		buttonPrefab = Resources.Load<Button>("Prefabs/carouselButton");

		for (int i = 0; i < count; i++)
		{
			items[i] = new item(Instantiate(buttonPrefab));
			items[i].button.transform.SetParent(this.transform);
			items[i].button.transform.SetAsFirstSibling();
			items[i].button.name = "carouselItem" + (i + 1);

			items[i].button.transform.position = new Vector3(canvas.transform.position.x, scroller.transform.position.y) + new Vector3((width * screenRatio) * i, 0f);
			items[i].button.transform.SetAsLastSibling();
		}

		currentIndex = startingIndex;
		float currentPos = -canvas.transform.position.x;
		float newPos = ((count - currentIndex - 1) * ((width * screenRatio))) - currentPos;
		this.transform.position = new Vector2(newPos, this.transform.position.y);

		for (int i = (count - currentIndex - 1); i < count; i++)
		{
			items[i].button.transform.SetAsFirstSibling();
		}

		Moving();
	}

	/// <summary>
	/// Called by Moving each time the centred item changes.
	/// </summary>
	public void OnItemChanged()
    {
    }
}
