/*
 * Serializable counters for the number of messages sent and received.
 */
using UnityEngine;

[System.Serializable]
public class ServerStatistics {

	public int msgsSent;
	public int msgsReceived;
}
