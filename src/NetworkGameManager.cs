/*
 * Runs the match rules in which bonding a follower to a player adds a point and losing it removes
 * one, and mirrors match settings and scores to clients. Start collects every leader and follower
 * model in the scene. Initialize or StartGame then numbers the followers by array index and keys
 * followerHash with those numbers, which the bond RPCs need before they can act. On the server,
 * Update counts down the clock, eases bonded followers toward the positions their owners send, and
 * breaks bonds whose health is used up. Score changes go to other peers as buffered UpdateScore
 * calls, while OnSerializeNetworkView streams the shared gameFields.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent (typeof (NetworkView))]
public class NetworkGameManager : MonoBehaviour {

	//Initialize
	private ViralLeaderNetwork[] userModels;
	/// <summary>
	/// One flag per leader model, true while that model is assigned to a player; its indexes line
	/// up with userModels.
	/// </summary>
	public bool[] usedUserModels;
	public ViralFollowerNetwork[] followerModels;
	/// <summary>
	/// Maps follower ID, which is the follower's index in followerModels, to the follower; it is
	/// null until Initialize or StartGame runs.
	/// </summary>
	private Hashtable followerHash;
	
	//GameVariables
	public GameFields gameFields = new GameFields();
	
	//Other Managers
	public NetworkController networkController;
	
	public void Start () {
		// Makes this component the observed target, so the network view calls
		// OnSerializeNetworkView on it.
		networkView.observed = this;
		userModels = FindObjectsOfType(typeof(ViralLeaderNetwork)) as ViralLeaderNetwork[];
		followerModels = FindObjectsOfType(typeof(ViralFollowerNetwork)) as ViralFollowerNetwork[];
	}
	
	//------------------------GENERAL METHODS---------------------------------------
	public ViralFollowerNetwork GetFollower(int followerID){
		// Linear scan by followerID; returns null when no follower carries that ID.
		for(int i = 0 ; i < followerModels.Length ; i++)
    		if(followerModels[i].followerID == followerID)
    			return followerModels[i];
		return null;
	}
	
	//-----------------------NETWORKGAME--------------------------------------------
	public void Initialize () {

		followerHash = new Hashtable();	

		for(int i = 0 ; i < followerModels.Length ; i++){
			
			// IDs equal array positions, so the same number works for followerHash lookups and for
			// GetFollower.
			followerModels[i].followerID = i;
			// Targets start at the current pose, so the easing in ManageFollowers does not pull
			// the follower elsewhere.
			followerModels[i].nextPosition = followerModels[i].transform.position;
			followerModels[i].nextRotation = followerModels[i].transform.rotation;	
        	
        	followerHash.Add(i,followerModels[i]);
        	
		}
		
		for(int i = 0 ; i < userModels.Length ; i++){
        	// Every leader model goes back to the local peer and is deinitialized, which leaves
        	// none assigned.
        	userModels[i].currentNetworkPlayer = Network.player;
        	userModels[i].DeInitialize(NetworkViewID.unassigned);        	
		}
		
	}
	
	/// <summary>
	/// Coroutine: it resets match state at once, waits waitTime seconds, then gives leader model i
	/// to playerList[i] in list order.
	/// </summary>
	public IEnumerator StartGame ( List<UserClass> playerList, int waitTime ) {
		
      	gameFields.gameStarted = true;
		gameFields.startTime = Time.time;
		gameFields.timeIndexPT = 0;
		
		gameFields.teamRedScore = 0;
		gameFields.teamBlueScore = 0;
		
		networkController.ResetPlayerList();
		
		// Buffered, so peers that join later also run ResetGame.
		networkView.RPC("ResetGame",RPCMode.OthersBuffered);
		
		// A fresh table is needed because Hashtable.Add throws on a key that is already present.
		followerHash = new Hashtable();
		
		for(int i = 0 ; i < followerModels.Length ; i++){	
			followerModels[i].followerID = i;
			followerModels[i].bonded = false;
			followerModels[i].bondHealth = 0;
			// -1 marks a follower that belongs to no team; ManageFollowers uses the same value.
			followerModels[i].currentOwnedTeam = -1;
        	followerModels[i].currentNetworkPlayer = Network.player;			
        	followerHash.Add(i,followerModels[i]);
		}
		
		yield return new WaitForSeconds(waitTime);
		
		// A new bool array starts all false, so only the first playerList.Count models end up
		// marked as used.
		usedUserModels = new bool [userModels.Length];
		for(int i = 0 ; i < playerList.Count ; i++){
			usedUserModels[i] = true;
			userModels[i].currentNetworkPlayer = playerList[i].netPlr;
        	userModels[i].Initialize(playerList[i]);
		}
		
		yield return null;
	}
	
	/// <summary>
	/// Update calls this when the clock reaches zero; clearing gameStarted stops any further calls.
	/// </summary>
	public void EndGame () {
		gameFields.gameStarted = false;

		networkController.utilities.AddMessage("GAME OVER",5,true);
		
		string str = "";
		if(gameFields.isTeamGame){
			// Scores are compared only in team games, and equal scores, including 0 to 0, report a
			// tie.
			if(gameFields.teamBlueScore > gameFields.teamRedScore)
				str = "Team Blue Won";	
			else if(gameFields.teamBlueScore == gameFields.teamRedScore)
				str = "Game was a Tie";
			else
				str = "Team Red Won";
			
			networkController.utilities.AddMessage(str,15,true);
		}
		
		for(int i = 0 ; i < followerModels.Length ; i++){	
			followerModels[i].followerID = i;
			followerModels[i].nextPosition = followerModels[i].transform.position;
			followerModels[i].nextRotation = followerModels[i].transform.rotation;
			followerModels[i].bonded = false;
        	followerModels[i].currentNetworkPlayer = Network.player;
			followerModels[i].currentOwnedTeam = -1;
		}
		
		for(int i = 0 ; i < userModels.Length ; i++){
        	userModels[i].currentNetworkPlayer = Network.player;
        	userModels[i].DeInitialize(NetworkViewID.unassigned);        	
		}
	}
	
	// Ends on this copy alone what a game left running, once the connection is gone: no RPC.
	public void DeInitialize () {
		gameFields.gameStarted = false;
		gameFields.currentGameTime = 0;
		
		for(int i = 0 ; i < followerModels.Length ; i++){
			followerModels[i].bonded = false;
			followerModels[i].currentOwnedTeam = -1;
		}
		
		for(int i = 0 ; i < userModels.Length ; i++)
        	userModels[i].DeInitializeNet(NetworkViewID.unassigned);
	}
	
	[RPC]
	public void ResetGame () {
		// Clients clear their player list when the server starts a game.
		networkController.ResetPlayerList();
	}
	
	public void SetUpPlayer(UserClass player){
		for(int i = 0 ; i < userModels.Length ; i++)
    		if(usedUserModels[i] == false){
    			usedUserModels[i] = true;
    			userModels[i].currentNetworkPlayer = player.netPlr;
	        	userModels[i].Initialize(player);
	        	break;
			}
	}
	
	public void CleanUpPlayer(UserClass player){
		for(int i = 0 ; i < userModels.Length ; i++)    		
    		if(usedUserModels[i] == true && userModels[i].GetViewID() == player.netID){
	        	userModels[i].currentNetworkPlayer = Network.player;
	        	userModels[i].DeInitialize(NetworkViewID.unassigned);  
    			usedUserModels[i] = false;			
    			break;
    		}
    }
    
    //-----------------------UPDATE--------------------------------------------
    public void Update(){
		// The clock, follower easing and team totals run only on the server; clients receive the
		// results through OnSerializeNetworkView.
		if(Network.isServer){
      					
			if(gameFields.gameStarted){
				
				// Example: totalGameTime 120 with a start at time 10 gives currentGameTime 120 -
				// 115 = 5 at time 125.
				float currentTime = Time.time - gameFields.startTime;
				gameFields.currentGameTime = gameFields.totalGameTime - currentTime;
				
				// Because the branches are chained, each frame runs at most one of them, so even a
				// clock already at zero shows both warnings on two frames before EndGame runs.
				if(gameFields.currentGameTime <= 10 && gameFields.timeIndexPT < 1){
					networkController.utilities.AddMessage("10 Seconds Left",2,true);
					gameFields.timeIndexPT ++;
				} else if(gameFields.currentGameTime <= 5 && gameFields.timeIndexPT < 2){
					networkController.utilities.AddMessage("5 Seconds Left",2,true);
					gameFields.timeIndexPT ++;
				} else if(gameFields.currentGameTime <= 0){
					EndGame();
				}		

			}
			
			
			ManageFollowers();
			
			if(gameFields.isTeamGame){
				
				// Totals are rebuilt from zero each frame: team 0 adds to blue, team 1 adds to
				// red, and other team values are ignored.
				gameFields.teamRedScore = 0; 
				gameFields.teamBlueScore = 0;
				
				foreach(UserClass userPlr in networkController.playerList)
					if(userPlr.team == 0){
						gameFields.teamBlueScore += userPlr.score;
					} else if(userPlr.team == 1){
						gameFields.teamRedScore += userPlr.score;
					}
			}
						
		}
	}
	
	public void PerformUtilities(List<UserClass> plList){
		
	}
	
	void ManageFollowers(){
						
		foreach(ViralFollowerNetwork fllwr in followerModels){
			
			if(fllwr.bonded){
				// A lerp factor of Time.deltaTime * 5 closes about 8% of the gap per frame at 60
				// fps (5/60), so the follower glides instead of jumping.
				fllwr.transform.position = Vector3.Lerp(fllwr.transform.position,fllwr.nextPosition,Time.deltaTime * 5);  
				fllwr.transform.rotation = Quaternion.Slerp(fllwr.transform.rotation,fllwr.nextRotation,Time.deltaTime * 5);  
				if(fllwr.bondHealth <= 0){
					// Passes the current owner, so the owner check in RequestingBreakBond holds;
					// the break still waits until collideWithUserTimer has passed.
					RequestingBreakBond(fllwr.followerID,fllwr.currentNetworkPlayer);
				}
			}
			
			if(!fllwr.bonded){
				fllwr.currentOwnedTeam = -1;
			} else {				
				// If looking up the owner throws, the follower counts as teamless and the loop
				// goes on.
				try{
					UserClass plr = networkController.GetUser(fllwr.currentNetworkPlayer);
					fllwr.currentOwnedTeam = plr.team;
				} catch (System.Exception){
					fllwr.currentOwnedTeam = -1;
				}
			}
			
		}
			
	}
	
	#region BondsAndScore

	[RPC]
	public void RequestingBreakBond ( int followerID, NetworkPlayer player ) {
		
		if(followerHash.Contains(followerID)){
			Debug.Log("Bond Break Request : " + followerID);
			ViralFollowerNetwork flwr = followerHash[followerID] as ViralFollowerNetwork;
			
			// The cooldown blocks a break within 3 seconds of bonding or 1 second of the last
			// damage.
			if(flwr.currentNetworkPlayer == player && flwr.bonded && Time.time > flwr.collideWithUserTimer){
				
				flwr.bonded = false;
				flwr.bondHealth = 0;	
				// Saved before ownership returns to the server below; the check above makes it
				// equal to player.
				NetworkPlayer prevPlayer = flwr.currentNetworkPlayer;
				flwr.collideWithUserTimer = Time.time + 3;
				
				UserClass user = networkController.GetUser(player);
				// Losing a bond costs one point, and the new score is pushed to other peers,
				// buffered for late joiners.
				user.score --;
				networkView.RPC("UpdateScore",RPCMode.OthersBuffered,player,user.score);
						
				flwr.currentNetworkPlayer = Network.player;
				flwr.currentOwnedTeam = -1;
				
				// Notifies the former owner's leader model: a direct call when that owner is this
				// peer, otherwise an RPC sent only to that player.
				for(int i = 0 ; i < userModels.Length ; i++)
					if(player == Network.player && userModels[i].currentNetworkPlayer == player){
						userModels[i].BondRemoveCommand(followerID,player);
						break;						
					} else if(userModels[i].currentNetworkPlayer == player){
						userModels[i].networkView.RPC("BondRemoveCommand",player,followerID,prevPlayer);
						break;
					}
				
			}
		}
	
	}
	
	
	[RPC]
	public void RequestingDamageBond ( int followerID, NetworkPlayer player, int dmg, NetworkMessageInfo info = new NetworkMessageInfo() ) {
		
		// Only the server's own breaking objects damage bonds: a direct call's sender is player 0, the server.
		if(followerHash.Contains(followerID) && info.sender == Network.player){
			Debug.Log("Bond Damage Request : " + followerID);
			ViralFollowerNetwork flwr = followerHash[followerID] as ViralFollowerNetwork;
			
			// Each hit pushes collideWithUserTimer one second ahead, so a follower takes damage at
			// most once per second; ManageFollowers handles health at or below zero.
			if(flwr.currentNetworkPlayer == player && flwr.bonded && Time.time > flwr.collideWithUserTimer){
				flwr.bondHealth -= dmg;						
				flwr.collideWithUserTimer = Time.time + 1;
			}
		}
	}
	
	[RPC]
	public void RequestingNewBond ( int followerID, NetworkPlayer player, NetworkMessageInfo info = new NetworkMessageInfo() ) {
		
		// A user asks for a bond for itself alone; the server's direct call has the server as sender.
		if(followerHash.Contains(followerID) && info.sender == player){
			 
			ViralFollowerNetwork flwr = followerHash[followerID] as ViralFollowerNetwork;
			
			// A follower is free when the server owns it and it is not bonded; bonding then blocks
			// breaks for 3 seconds.
			if(flwr.currentNetworkPlayer == Network.player && !flwr.bonded && Time.time > flwr.collideWithUserTimer){
				
				flwr.bonded = true;
				flwr.bondHealth = 100;	
				flwr.currentNetworkPlayer = player;
				flwr.collideWithUserTimer = Time.time + 3;
				// Team is taken from the requesting player.
				flwr.currentOwnedTeam = networkController.GetUser(player).team;
				
				for(int userID = 0 ; userID < userModels.Length ; userID++)
					if(player == Network.player && userModels[userID].currentNetworkPlayer == player){
						userModels[userID].BondRequestRespose(followerID,player);						
						break;
					} else if(userModels[userID].currentNetworkPlayer == player){
						userModels[userID].networkView.RPC("BondRequestRespose",player,followerID,player);						
						break;
					}
					
				UserClass user = networkController.GetUser(player);
				// Each new bond adds one point, mirrored to other peers by UpdateScore.
				user.score ++;	
				
				networkView.RPC("UpdateScore",RPCMode.OthersBuffered,player,user.score);
			}
		}
	
	}
	
	
	[RPC]
	public void UpdateScore(NetworkPlayer netPlr, int score){
				
		// Receivers overwrite their copy of the player's score with the value the server sent.
		UserClass plr = networkController.GetUser(netPlr);
		plr.score = score;		
	}
	#endregion
		
	[RPC]
	public void UpdateFollowerPosition ( int followerID, NetworkPlayer player, Vector3 pos, Quaternion rot, NetworkMessageInfo info = new NetworkMessageInfo() ) {
		
		// Only the follower's owner moves it.
		if(followerHash.Contains(followerID) && info.sender == player){
			 
			ViralFollowerNetwork flwr = followerHash[followerID] as ViralFollowerNetwork;
			
			
			// Only the targets change; ManageFollowers on the server moves the transform toward
			// them.
			if(flwr.currentNetworkPlayer == player){
				flwr.nextPosition = pos;
				flwr.nextRotation = rot;		
			}
		}
	}
	
	//--------------------------STREAM----------------------------------------
	public void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info){
	
		// Serialize reads or writes through ref depending on direction, so both branches must list
		// the same fields in the same order and types, or values land in the wrong fields.
		if(stream.isWriting){
						
			stream.Serialize(ref gameFields.teamRedScore);
			stream.Serialize(ref gameFields.teamBlueScore);
			
			stream.Serialize(ref gameFields.totalGameTime);
			stream.Serialize(ref gameFields.currentGameTime);
			stream.Serialize(ref gameFields.gameStarted);
			
			stream.Serialize(ref gameFields.breakOwnTeamBonds);		
			stream.Serialize(ref gameFields.breakOwnBonds);		
			stream.Serialize(ref gameFields.breakEnemyBonds);		
			stream.Serialize(ref gameFields.followersBreakWithParent);
			stream.Serialize(ref gameFields.isTeamGame);

			
		} else {
			
			stream.Serialize(ref gameFields.teamRedScore);
			stream.Serialize(ref gameFields.teamBlueScore);
			
			stream.Serialize(ref gameFields.totalGameTime);
			stream.Serialize(ref gameFields.currentGameTime);		
			stream.Serialize(ref gameFields.gameStarted);

			stream.Serialize(ref gameFields.breakOwnTeamBonds);		
			stream.Serialize(ref gameFields.breakOwnBonds);		
			stream.Serialize(ref gameFields.breakEnemyBonds);		
			stream.Serialize(ref gameFields.followersBreakWithParent);	
			stream.Serialize(ref gameFields.isTeamGame);	
		
			
		}
	}
	
	
	public void OnGUI(){
		if(Network.peerType != NetworkPeerType.Disconnected){

			float currentTime = gameFields.currentGameTime;
			
			// Rounding up makes the display reach 00:00 only at zero; for example, 65.2 seconds
			// becomes 66 and shows as 01:06.
			int min = Mathf.CeilToInt(currentTime) / 60;
			int sec = Mathf.CeilToInt(currentTime) % 60;
			
			string timeTxt = string.Format("{0:00}:{1:00}",min,sec);
		
			// The timer box sits left of center and the score box right of it; in non-team games
			// an empty box keeps the same layout.
			GUI.Box(new Rect(Screen.width / 2 - 125, 0, 100, 35),"Time [ " + timeTxt + " ]");
			if(gameFields.isTeamGame)
			GUI.Box(new Rect(Screen.width / 2 - 25, 0, 150, 35),"[ Red " + gameFields.teamRedScore + " : " + gameFields.teamBlueScore + " Blue ]");
			else
			GUI.Box(new Rect(Screen.width / 2 - 25, 0, 150, 35),string.Empty);
		}
	}
}
