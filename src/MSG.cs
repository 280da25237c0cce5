/*
 * Holds one message text and a duration number, both set at construction.
 */
using UnityEngine;


internal class MSG {
	
	public string msg;
	public int duration;
	
	public MSG(string m, int d){
		msg = m;
		duration = d;
	}	
	
}
