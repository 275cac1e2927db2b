/*
 * When its GameObject is destroyed, removes that object from every ObserverCenter key.
 */
using UnityEngine;


public class ObserverRemover : MonoBehaviour 
{

	void OnDestroy () 
	{
		ObserverCenter.getInstance().RemoveObserver(gameObject);
	}
}
