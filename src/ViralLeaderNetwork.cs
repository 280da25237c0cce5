using UnityEngine;
using System.Collections.Generic;

// Leader script, assign to a game object with a network view attached
// Also need to assign the indicator object and spawn point
// REMEMBER: Store ALL data in LEADER, so followers are just objects
// that the leader can move around, NEVER make the followers store data
// Store all information in the leader class, VERY IMPORTANT
[System.Serializable]
public class ViralLeaderNetwork : MonoBehaviour
{
	// Public Fields
	// Type			
	private bondType Type = bondType.delayed;
	
	// Do they have control while connecting?
	private bool initialized = false;

	// Following vars
	public int maxFollowers = 50;				// Max Followers
	
	//You can't follow more then one person, 
	//but everyone can follow/break with you, this is the best data structure for this kind of behaviour
	private List<ViralFollowerNetwork> followers = new List<ViralFollowerNetwork>();
	
	// Movement
	private Vector3 moveDirection = new Vector3();	// Direction of movement
	public float moveSpeed = 10;					// Movement Speed
	public float turnSpeed = 2.5f;					// Turn Speed
	
	// Indicator
	private Transform lastFollower;	   				// Last follower transform
	private Transform myTransform;					// Leaders transform
	public Transform indicator;						// Indicator transform, used for displaying what position is selectable
	public float indicatorOffset = 0.5f;			// Indicator offset
	public float bondDistance = 2;					// Bond distance
	public float bondDamping = 3;					// Damping for looking towards anchor group
	
	//Controller
	private float vDirection;						// Vertical controller Movement
	private float hDirection;						// Horizontal controller Movement
	private bool isMoving;							// Is the object moving
	
	//Rotation vars
	private Quaternion wantedRotation, currentRotation;// Wanted rotation, rotation tmp
	private float wantedRotationAngle,currentRotationAngle; // Angle of rotation
	private Vector3 wantedPosition; 				// Wanted Position
	
	//GameManager Reference
	[HideInInspector]
	public NetworkPlayer currentNetworkPlayer;		// Current Network Player
	private NetworkGameManager gameManager;			// Gamemanager handling this user

	// Get reference, first called
	public virtual  void  Start()
	{
		gameManager = (NetworkGameManager)FindObjectOfType (typeof(NetworkGameManager));
		//Cache transform
		myTransform = transform;

	}
	
	// Returns last follower
	public virtual Transform ReturnLast()
	{
		// With no followers the leader's own transform is returned, so the indicator hovers over
		// the leader.
		if (followers.Count > 0)
			return followers[followers.Count - 1].transform;
		return myTransform;
	}
	
	// Used for RPC
	public virtual NetworkViewID GetViewID()
	{
		// Uses the first NetworkView found on this object or its children. If none is found,
		// indexing the empty array throws.
		Component[] mNetViewSources = gameObject.GetComponentsInChildren(typeof(NetworkView));
		return (mNetViewSources[0] as NetworkView).viewID;
	}
	
		// Initialize a new leader
	// When a new player connects, the leader is initialized over all the machines
	public virtual void Initialize(UserClass user)
	{
		// Buffered, so players who connect later also receive the initialisation.
		networkView.RPC("InitializeNet", RPCMode.AllBuffered, 
			user.name, user.netPlr, user.netID);
	}
	
	// Deinitialize the leader, the reverse of initialize
	public virtual void DeInitialize(NetworkViewID netID)
	{
		// Also buffered; late joiners replay initialise and deinitialise in the order they were
		// sent.
		networkView.RPC("DeInitializeNet", RPCMode.AllBuffered, netID);
	}
	
	// (Un)Initialize networked leader
	[RPC]
	public virtual void InitializeNet(string name, NetworkPlayer netPlayer, NetworkViewID netId)
	{
		//Set id
		Component[] mNetViewSources = gameObject.GetComponentsInChildren(typeof(NetworkView));
		(mNetViewSources[0] as NetworkView).viewID = netId;
		
		// Freeze rotation
		if (rigidbody)
			rigidbody.freezeRotation = true;
			
		// The view ID assigned just above decides networkView.isMine below, so that assignment
		// must come first.
		currentNetworkPlayer = netPlayer;				// Store netPlayer
		gameObject.name = name;							// Assign Leader a name (Owner or you)

		if (!networkView.isMine) 							//Remote player
		{
			myTransform.tag = "Remote";
			initialized = false;
		}
		else 											// Local player
		{
			myTransform.tag = "Player";
			initialized = true;
			// Set our camera target
			ViralCameraNetwork.target = transform;
		}	
		
		// The follower list is reset on every initialise, dropping any earlier bonds on this
		// machine.
		followers = new List<ViralFollowerNetwork>();
	}
	
	// Deinitialize
	[RPC]
	public virtual void DeInitializeNet(NetworkViewID netID)
	{
		// Clearing this stops input and chain updates in Update.
		initialized = false;
		Component[] mNetViewSources = gameObject.GetComponentsInChildren(typeof(NetworkView));
		(mNetViewSources[0] as NetworkView).viewID = netID;
	}
	
	// Keyboard controller
	public virtual bool Controller()
	{
		//Controller Input
		hDirection = Input.GetAxis("Horizontal");
		vDirection = Input.GetAxis("Vertical");

		//Standard first person control
		moveDirection = new Vector3(0,0,vDirection);
		myTransform.Translate(moveDirection*Time.deltaTime*moveSpeed);
		// Turn rate is hDirection * 100 * turnSpeed degrees per second; full input with turnSpeed
		// 2.5 gives 250 degrees per second.
		myTransform.Rotate(Vector3.up*Time.deltaTime*hDirection*100 * turnSpeed);

		//Boolean check
		return hDirection != 0 || vDirection != 0;
	}
	
	// Controller giving movement, and finding everyone leader is following
	public virtual  void  Update()
	{
		// Input
		if (Network.player == currentNetworkPlayer && networkView.isMine && initialized)
		{
			// The leader moves before the chain is positioned, so followers use this frame's
			// leader position.
			isMoving = Controller();						// Move as well
			
			//Find last follower
			lastFollower = ReturnLast();
				
			// Make indicator hover over last follower
			if (indicator)
			{
				indicator.position = lastFollower.position + new Vector3(0, indicatorOffset,0);
				indicator.rotation = transform.rotation;
			}

			// Positioning of followers in a link
			Transform anchor = null; 					// The link before our follower	
			Transform follower = null;					// Our follower tmp
			

			// Every follower
			for (int i = 0; i < followers.Count; i++)
			{
				// If it's not bonded, or if we don't have control, stop here
				if (followers[i].bonded == false || followers[i].currentNetworkPlayer != Network.player)
					return;
			
				// First link is always the leader's transform
				if (i == 0)
					anchor = transform;
				else // Not first link, so move an anchor towards it
					anchor = followers[i-1].transform;
	
				// Set the new follower as our tmp
				follower = followers[i].transform;
        
				// Determine position and rotation
				wantedPosition = anchor.TransformPoint(0,0, -bondDistance); 
				// The wanted position is bondDistance behind the anchor along its local z; with
				// bondDistance 2 the follower sits 2 units behind, facing the anchor. Clients send
				// one RPC per follower per frame; the server applies it directly.
				wantedRotation = Quaternion.LookRotation(anchor.position - follower.position , anchor.up);
				
				// Update this followers position and rotation
				if (Network.isClient)
					gameManager.networkView.RPC("UpdateFollowerPosition", RPCMode.Server, followers[i].followerID, 
					Network.player, wantedPosition, wantedRotation);
				else
					gameManager.UpdateFollowerPosition(followers[i].followerID, 
						Network.player, wantedPosition, wantedRotation);
			}
		}
	}
	
	// Used for bonding and unbonding
	public virtual  void OnCollisionEnter(Collision obj)
	{
		// If we hit a follower
		if (obj.collider.transform.tag == "Follower" && networkView.isMine)
		{
			// Get the follower information
			ViralFollowerNetwork vf = (ViralFollowerNetwork)obj.collider.gameObject.GetComponent(typeof(ViralFollowerNetwork));
			
			// If the follower is not in my bonded list
			if (!followers.Contains(vf))
			{
				//If bonded
				if (vf.bonded)
				{
					// A bonded follower in someone else's chain may be broken only if the game
					// rules below allow it; the server still decides.
					bool canBreakBond = false;	

					// The follower's owning team is compared with the team of the local user, who
					// touched it. If they match, breakOwnTeamBonds applies, otherwise breakEnemyBonds.
					// A non-team game always allows it.
					if (gameManager.gameFields.isTeamGame)
					{
						//Check if the user i hit owns the follower
						if (vf.currentOwnedTeam == gameManager.networkController.GetUser(Network.player).team)
						{
							// If on my team
							if (gameManager.gameFields.breakOwnTeamBonds)
								canBreakBond = true;
						}
						else
						{
							if (gameManager.gameFields.breakEnemyBonds)
								canBreakBond = true;
						}
					}
					else
						canBreakBond = true; // not a team game
					
					// Can break bonds and requested break by server
					if (canBreakBond)
					{
						if (Network.isClient)
							gameManager.networkView.RPC("RequestingBreakBond", RPCMode.Server, vf.followerID, vf.currentNetworkPlayer);
						else
							gameManager.RequestingBreakBond(vf.followerID, vf.currentNetworkPlayer);
					}
				}
				else if (followers.Count < maxFollowers) 
				{
					// Can user bond
					if (Network.isClient)
						gameManager.networkView.RPC("RequestingNewBond", RPCMode.Server, vf.followerID, Network.player);
					else
						gameManager.RequestingNewBond(vf.followerID, Network.player);
				}
			}
			else if (gameManager.gameFields.breakOwnBonds) // Own follower, break
			{
				// Touching one of our own followers breaks it only when breakOwnBonds is set.
				if (Network.isClient)
					gameManager.networkView.RPC("RequestingBreakBond", RPCMode.Server, vf.followerID, vf.currentNetworkPlayer);
				else
					gameManager.RequestingBreakBond(vf.followerID, vf.currentNetworkPlayer);
			}
		}	
	}
		
	// Recived when recieving response from server to bond to somebody
	[RPC]
	public virtual void BondRequestRespose(int followerID, NetworkPlayer player)
	{
		// Only the machine whose player matches adds the follower. It is appended, so it becomes
		// the last link and the indicator target.
		Debug.Log("Bond Request Response : " + followerID);
		//If this bond is mine we can handle it
		if (Network.player == player)
		{
			// Debug
			Debug.Log (gameManager);
			//Find who we are trying to bond to
			ViralFollowerNetwork follower = gameManager.GetFollower(followerID);
			Debug.Log (follower);
			//Add
			followers.Add(follower);
		}
	}
	
	// Sends cmd to other players that we need to remove a follower from our list
	// Usually when a user decides to break off a bond
	[RPC]
	public virtual void BondRemoveCommand(int followerID, NetworkPlayer player)
	{
		// While followersBreakWithParent is set, nothing is removed from the list here.
		Debug.Log("Bond Remove Command : " + followerID);
		//If this is my follower group
		if (Network.player == player && !gameManager.gameFields.followersBreakWithParent)
		{
			// Find the follower and remove it from our list
			for (int i = (followers.Count-1); i >= 0; i--)
			{
				// Both ID and owner must match. The loop stops after one removal, so shifting
				// indices never matters.
				if (followers[i].currentNetworkPlayer == player && followers[i].followerID == followerID)
				{
					followers.RemoveAt(i);
					break;
				}
			}
		}
	}
	
	// Updates our score
	[RPC]
	public virtual void UpdateScoreCommand(NetworkViewID userID, int score)
	{
		// Looked up by view ID here, not by NetworkPlayer.
		UserClass user = gameManager.networkController.GetUser(userID);
		user.score = score;
	}
}
