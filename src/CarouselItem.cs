using UnityEngine;
using UnityEngine.UI;

public class CarouselItem : MonoBehaviour
{
    public Image item, container, overlay;


    // Use this for initialization
    void Start ()
    {
	
	}
	
	// Update is called once per frame
	void Update ()
    {
	
	}
}
