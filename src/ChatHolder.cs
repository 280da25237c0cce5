/*
 * Holds a chat log that AddMsg trims to 25 messages by dropping the oldest entry first.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
class ChatHolder {
	public List<string> msgs;
	public string msg;

	public ChatHolder() {
		msg = string.Empty;
		msgs = new List<string>( );
	}

	public virtual void AddMsg( string mss ) {
		if( msgs.Count >= 25 )
			msgs.RemoveAt( 0 );

		msgs.Add( mss );
	}
}
