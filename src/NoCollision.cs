/*
 * Makes a UI element ignore every pointer raycast, so clicks pass through it.
 */
using UnityEngine;
using UnityEngine.UI;

public class NoCollision : MonoBehaviour , ICanvasRaycastFilter{
	public  bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera){
		return false;
	}	
}
