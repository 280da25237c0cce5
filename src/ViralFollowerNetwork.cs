using UnityEngine;

// State for Network Syncing
[System.Serializable]
internal class State
{
	internal double timestamp;
	internal Vector3 pos;
	internal Quaternion rot;
}

// Follower script, Assign to a game object with an rigidbody, network view, and collider attached
// Also need to assign the bond link
[System.Serializable]
public class ViralFollowerNetwork : MonoBehaviour
{
	//User
	[System.NonSerialized]
	public int followerID;							// ID of this follower
	[System.NonSerialized]
	public NetworkPlayer currentNetworkPlayer;		// Current network player controlling this follower
	
	//Bond
	[System.NonSerialized]
	public Vector3 nextPosition;					// Next position this follower will be positioned at
	[System.NonSerialized]
	public Quaternion nextRotation;					// Next rotation this follower will be positioned at
	[System.NonSerialized]
	public int currentOwnedTeam = -1; 				// -1 if no owning team, until this enities gets bonded
	[System.NonSerialized]
	public bool bonded = false;						// is the follower bonded? Server event
	public float bondHealth = 100;					// bond health
	[System.NonSerialized]
	public float collideWithUserTimer = 0; 			// A timer used on collision	
	
	//User
	public GameObject bondLink;						// "Bond", a visable attachment used to attach to each follower
	public TextMesh Hp;								// bond health
	private bool canMakeBonds = true;				// Can this follower make bonds? False while within boundaries
	private ViralLeaderNetwork leader;				// Leader of this user
			
	//Networking		
	private Vector3 tmpPos;							// Temp client position until recieved
	private Quaternion tmpQuat;						// Temp client rotation until recieved
	/// <summary>
	/// If this is shorter than the gap between received updates, the newest state is often older
	/// than timeBack and Update snaps instead of interpolating.
	/// </summary>
	public  double interpolationBackTime = 0.1f;	// When interpolating, this will interpolate back in time rather then instantly set the position and rotation
	/// <summary>
	/// Newest state is at index 0 and older ones follow. Twenty slots are filled in Start, so no
	/// entry is ever null.
	/// </summary>
	private State[] m_BufferedState = new State[20]; // Network buffer: used for both interpolation and FPS extrapolation.

	private int m_TimestampCount;					// Timestamp count
	
	// Start
	public virtual void  Start()
	{
		// Tag this follower
		transform.tag = "Follower";
		
		// Initialize our buffer
		for (int i = 0; i < m_BufferedState.Length; i++)
			m_BufferedState[i] = new State();
			
		//Always have a rigidbody
		if (rigidbody)
			rigidbody.freezeRotation = true;			
	}

	// LateUpdate
	public virtual void  LateUpdate()
	{
		// Client has to interpolate towards server computed transform
		if (Network.isClient && rigidbody.isKinematic == false)
			rigidbody.isKinematic = true;
		
		// Bond Link
		if (bonded && bondLink && !bondLink.activeSelf)
			bondLink.SetActive(true);
		else if (!bonded && bondLink && bondLink.activeSelf)
			bondLink.SetActive(false);

		// Bond Health
		if(Hp)
			Hp.text = bondHealth.ToString();
	}
		

	// Serialize Network View and synchronize and interpolate client-side
	public virtual  void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
	{
		// The writing branch and the reading branch must serialize the same fields in the same
		// order and types, or every later value is read wrong.
		if (stream.isWriting)
		{
			// Share with clients
			stream.Serialize(ref followerID);
			stream.Serialize(ref currentNetworkPlayer);
			stream.Serialize(ref bonded);
			stream.Serialize(ref bondHealth);
			stream.Serialize(ref currentOwnedTeam);
			//Synchronize
			tmpPos = transform.position;
			tmpQuat = transform.rotation;
			stream.Serialize(ref tmpPos);
			stream.Serialize(ref tmpQuat);
		}
		else // Recieving
		{
			// Recieve client-side information
			stream.Serialize(ref followerID);
			stream.Serialize(ref currentNetworkPlayer);
			stream.Serialize(ref bonded);
			stream.Serialize(ref bondHealth);
			stream.Serialize(ref currentOwnedTeam);

			// Temp until synchronized
			tmpPos = Vector3.zero;
			// Reset before reading; Serialize with ref then overwrites them with the received
			// values.
			tmpQuat = Quaternion.identity;
			stream.Serialize(ref tmpPos);
			stream.Serialize(ref tmpQuat);
			
			//Make sure that the state variables are in order
			for (int i = m_BufferedState.Length - 1; i >= 1; i--)
				m_BufferedState[i] = m_BufferedState[i - 1];
			
			// Recieve state
			State state = new State();
			// The sender's timestamp on the network clock, compared later against Network.time.
			state.timestamp = info.timestamp;
			state.pos = tmpPos;
			state.rot = tmpQuat;
			m_BufferedState[0] = state;
			
			// Timestamp
			m_TimestampCount = Mathf.Min(m_TimestampCount + 1, m_BufferedState.Length);
			
			// Check ordering of buffer
			for (int i = 0; i < m_TimestampCount - 1; i++)
			{
				// Timestamps should fall as the index rises. An out-of-order packet is only
				// logged, not reordered.
				if (m_BufferedState[i].timestamp < m_BufferedState[i + 1].timestamp)
					Debug.Log("State inconsistent");
			}			
		}
	}

	// Client Interpolation
	public virtual void  Update()
	{
		// Lag compensation
		if (Network.peerType != NetworkPeerType.Disconnected && Network.isClient) 
		{
			double currentTime = Network.time;
			// Rendering 0.1 s in the past usually leaves a buffered state on each side of timeBack
			// to blend between.
			double timeBack = currentTime - interpolationBackTime;
			
			// Interpolate if the newest state is recent enough
			if (m_BufferedState[0].timestamp > timeBack)
			{
				//Find state to infer from and guess when and how we should be moving towards it
				for (int i = 0; i < m_TimestampCount; i++) 
				{
					// If this state is old enough, or it is the last one
					if (m_BufferedState[i].timestamp <= timeBack || i == m_TimestampCount - 1) 
					{
						// Newer neighbour of the chosen state. Max guards index -1 when only one
						// state is buffered.
						State state = m_BufferedState[Mathf.Max(i - 1, 0)];
						State last = m_BufferedState[i];
						// Example: last at 10.00, state at 10.10, timeBack 10.05 gives t = 0.5.
						// When both are the same state, length is 0 and t stays 0.
						double length = state.timestamp - last.timestamp;
						float t = 0.0F;
						// Less length means more time has passed
						if (length > 0.0001f)
							t = (float)((timeBack - last.timestamp) / length);
						
						// If more time has passed, go towards our last known position
						transform.position = Vector3.Lerp(last.pos, state.pos, t);
						// Lerp and Slerp clamp t to 0..1, so a negative t from a still-too-new
						// oldest state holds at that state.
						transform.rotation = Quaternion.Slerp(last.rot, state.rot, t);
						
						break;
					}
				}
			}
			else if (m_TimestampCount > 0)
			{
				//Simply take our last position and set it, since no interpolation is possible.
				// Before the first state has come the follower stays where it is.
				// No state is newer than timeBack, so the newest is applied as is with no
				// extrapolation.
				transform.position = m_BufferedState[0].pos;
				transform.rotation = m_BufferedState[0].rot;
			}
		}
	}
}
