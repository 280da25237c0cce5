/*
 * Serializable per-player record with name, team, score and network identifiers, plus IComparer
 * classes that sort records by name or score.
 */
using UnityEngine;
using System.Collections;
 
using System;
 
[System.Serializable]
class CompareByName : System.Collections.IComparer {
	public virtual int Compare( object userA, object userB ) {
		// Both arguments must be non-null UserClass objects, since as yields null for anything
		// else and the following access then throws.
		UserClass a = userA as UserClass;
		UserClass b = userB as UserClass;
		return a.name.CompareTo( b.name );
	}
}

[System.Serializable]
class CompareByScore : System.Collections.IComparer {
	public virtual int Compare( object userA, object userB ) {
		UserClass a = userA as UserClass;
		UserClass b = userB as UserClass;
		return a.score.CompareTo( b.score );
	}
}

[System.Serializable]
public class UserClass {
	public string name = "Player";

	public int team;
	public int score;
	public NetworkPlayer netPlr;
	public NetworkViewID netID;
	public bool isServer;
	public int isReady;
}
