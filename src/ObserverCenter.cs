/*
 * Message hub that maps string keys to GameObjects and method names, and delivers posted data to
 * them on Unity's main thread. PostMessage takes a lock and turns each registration under the key
 * into a queued Notification. LateUpdate drains the queue once per frame and calls SendMessage on
 * each receiver that still exists. getInstance lazily creates a persistent GameObject carrying
 * this component, and its Awake sets the static instance. AddObserver also attaches an
 * ObserverRemover, so a destroyed receiver unregisters itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

public class ObserverCenter : MonoBehaviour {

	
	private static ObserverCenter instance;
	private static float SANITY_CHECK_WAIT_TIME = 10;
	
	private static bool inited;
	private static GameObject myGameObject;
	
	/// <summary>
	/// Maps key to receiver to method name. A GameObject holds one method per key, so a second
	/// AddObserver for the same pair replaces the name.
	/// </summary>
	private Dictionary<String, Dictionary<GameObject, String>> observers = new Dictionary<String, Dictionary<GameObject, String>>();
	private List<Notification> notifications = new List<Notification>();

	private object lockObj = new object();

	private double lastSanityCheck;

	
	private ObserverCenter()
	{
	}
	void Awake()
	{
		instance = this;	
	}
	public static void init()
	{
		if(!inited)
		{
			inited = true;
			myGameObject = new GameObject();
			myGameObject.isStatic = true;
			myGameObject.name = "ObserverCenter";
			// AddComponent runs Awake immediately, so instance is set before getInstance returns.
			myGameObject.AddComponent(typeof(ObserverCenter));
			DontDestroyOnLoad(myGameObject);
		}
	}
	public static ObserverCenter getInstance()
	{
		
		if(!inited)
		{	
			init();
		}
		
		return instance;
	}
	
	void LateUpdate(){
		
		// TryEnter does not wait: if another thread is inside PostMessage, this frame delivers
		// nothing and the queue is sent on a later frame.
		if( Monitor.TryEnter(lockObj) ){
			
			try
			{
				
				// A receiver may post again while these are sent; what it posts waits for the next frame.
				Notification[] pending = notifications.ToArray();
				notifications.Clear();
				foreach (Notification notification in pending)
				{
					// Unity's null check is also true for destroyed objects, so receivers
					// destroyed since posting are skipped.
					if(notification.Receiver != null) 
					{
						// DontRequireReceiver keeps a missing method from raising an error.
						notification.Receiver.SendMessage(notification.MethodName, notification.Data, SendMessageOptions.DontRequireReceiver);
					}
				}
			}
			finally
			{
				Monitor.Exit(lockObj);
			}
		}
	}


	public void PostMessage(string key, object data)
	{
		Monitor.Enter(lockObj);
		try 
		{
			if (observers.ContainsKey(key)) { 
				IEnumerator<GameObject> it = observers[key].Keys.GetEnumerator();
				while (it.MoveNext())
				{
					if( it.Current != null)
					{
						try
						{
							String function = observers[key][it.Current];
							
							// Each Notification holds the same data reference, so every receiver
							// of one post gets the same object.
							Notification not = new Notification();
							not.MethodName = function;
							not.Data = data;
							not.Receiver = it.Current;
							notifications.Add(not);
							
						}catch (Exception e){ Debug.Log(key + " is inactive");}
					}else{
						Debug.Log(key + " has a null object");
					}
				}
				
			}   
		}
		finally 
		{
			Monitor.Exit(lockObj);
		}
	}
	
	public void AddObserver(string key, string methodName, GameObject obj)
	{
		if(observers.ContainsKey(key))
		{
			// Overwrites any method name already registered for this object under the key.
			observers[key][obj] = methodName;         
		}else
		{
			observers[key] = new Dictionary<GameObject,String>();
			observers[key][obj] = methodName;
		}
		// One ObserverRemover per GameObject is enough, because it removes the object from every
		// key.
		if(obj.GetComponent<ObserverRemover>() == null)
		{
			obj.AddComponent<ObserverRemover>();
		}
	}
	
	public void RemoveObserver(GameObject obj) 
	{
		// Removes obj from every key. Keys where it is not registered are left unchanged.
		IEnumerator<string> it = observers.Keys.GetEnumerator();
		while (it.MoveNext())
		{
			observers[it.Current].Remove(obj); 
		} 
	}
	
  /// <summary>
  /// Empties every key's receivers but keeps the keys themselves.
  /// </summary>
  public void removeAll(){
    IEnumerator<string> it = observers.Keys.GetEnumerator();
    while (it.MoveNext())
    {
      observers[it.Current].Clear(); 
    } 
  }
}
/// <summary>
/// Holds one pending SendMessage call: target, method name and argument.
/// </summary>
class Notification
{
	private string methodName;
	private object data;
	private GameObject receiver;
	
	public Notification()
	{
		
	}
	
	public string MethodName
	{
		get { return methodName; }
		set { methodName = value; }
	}
	public object Data
	{
		get { return data; }
		set { data = value; }
	}
	public GameObject Receiver
	{
		get { return receiver; }
		set { receiver = value; }
		
	}
}
