using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// This script is used for Debugging stuff over the network
[RequireComponent (typeof(NetworkView))]
[System.Serializable]
public class NetworkUtilities : MonoBehaviour 
{
	/// <summary>
	/// Non-generic queue; everything enqueued here is an MSG, which the cast on dequeue depends on.
	/// </summary>
	private Queue messageQueue = new Queue(); 	 	//Message queues for debug
	private float nextMsgTimer;						// Next message timer
	private string nextMsgMessage = string.Empty;   //Current message
	private Rect boxPosition = new Rect(Screen.width/2 + 190, Screen.height/2 + 225, 200, 50);
	
	public virtual void  Start()
	{	
		//Debugging
		messageQueue = new Queue();
	}
	
	public virtual void  Update()
	{	
		RunMessageQueue();
	}
	
	public virtual void  OnGUI()
	{
		// Draws only while the current message is within its duration; once the timer passes,
		// nothing is drawn until the next message is taken.
		if (Time.time >= nextMsgTimer)
			return;
		
		// Message
		GUI.Box(boxPosition, nextMsgMessage);
	}
	
	// Adds a message to a queue and increments it based on its duration
	public virtual void AddMessage(string msg, int duration, bool sendToOthers)
	{
		MSG m = new MSG(msg, duration);
		messageQueue.Enqueue(m);
	
		// Send our message to others
		if (sendToOthers)
		networkView.RPC("AddMessageNet", RPCMode.Others, msg, duration);
    }
    
	// The above, but over the network through RPC
	[RPC]
	public virtual void AddMessageNet(string msg, int duration)
	{
		MSG m = new MSG(msg, duration);
		messageQueue.Enqueue(m);
	}
	
	// Runs our queue
	private void RunMessageQueue()
	{
		// A new message is taken only a second after the current one expires. That leaves a
		// one-second gap, so the first message appears once Time.time passes 1.
		if (messageQueue.Count > 0 && Time.time > nextMsgTimer + 1)
		{
			MSG m = messageQueue.Dequeue() as MSG;
			nextMsgMessage = m.msg;
			nextMsgTimer = Time.time + m.duration;
		}
	}
}
