/*
 * Draws the connection menu while no network session exists: a window for hosting a game under a
 * typed name, and a list of the hosts NetworkManager has found, each with a Connect button. Once a
 * session exists, only a Quit button remains, and it leaves the session through
 * Network.Disconnect.
 */
using UnityEngine;
using System.Net.Sockets; 

public class NetworkMenu : MonoBehaviour {
		
	//2 MANAGERS
	public NetworkManager netManager;
	public NetworkController netController;

	//STARTING NEW SERVER
	private string serverName = "Follow Me";
		
	//GUIStuff
	private Rect mainWindowRect = new Rect(Screen.width/2 - 250, Screen.height/2 -200, 500, 400);	
	private Vector2 scrollPosition = new Vector2(0,0);

	// Use this for initialization
	public void Awake () {
        // Lets the game keep running and answering the network while its window is unfocused.
        Application.runInBackground = true;
        
        if(!netManager)
        Debug.LogWarning("Attach A NetworkManager");
        
        if(!netController)
        Debug.LogWarning("Attach A NetworkController"); 
		        
	}
	

	public void OnGUI(){				
			
		if(!netManager.IsConnected()){
							
			// GUI.Window calls FollowMeNetConnect to draw the window's contents each GUI pass.
			GUI.Window(0, mainWindowRect , FollowMeNetConnect, "FollowMe Net Example");

		} else {	
			
			if(GUILayout.Button("Quit")){										
				if(Network.isServer)
					MasterServer.UnregisterHost();				
						// The if covers only UnregisterHost, so Network.Disconnect runs for server
						// and client alike.
						Network.Disconnect();			
			}
		}	
	}
		
	//-----------------------------------SERVER CONNECTION
	void FollowMeNetConnect(int id){

		GUILayout.BeginVertical();			
			GUILayout.Space(10);
			SetServer(); GetServer();						
		GUILayout.EndVertical();
	}
	
	void GetServer(){
		
		GUILayout.BeginHorizontal();			
            if(GUILayout.Button("Re-List")){
            	// FetchHostList polls only once its one-second throttle has passed, so quick
            	// repeated clicks do nothing extra.
            	netManager.FetchHostList();                
            }
		GUILayout.EndHorizontal();
                
		scrollPosition = GUILayout.BeginScrollView(scrollPosition);		
			
			int i = 0;
			string[] strings = null;
			if (netManager.hostData != null && netManager.hostData.Length > 0) {
				foreach(HostData hosts in netManager.hostData){
					
					GUILayout.BeginHorizontal();
						// Set to 1 when at least one host is listed, which suppresses the "No
						// Games Found" label after the loop.
						i = 1;
						string hostInfo = hosts.gameName + " ";						
							GUILayout.Box(" ",GUILayout.Width(15),GUILayout.Height(20));
							GUILayout.Label(hostInfo,GUILayout.Width(125));													
							GUILayout.Space(1);	
							GUILayout.Label("" + hosts.connectedPlayers + " : " + hosts.playerLimit,GUILayout.Width(60));							
							GUILayout.Space(1);
							// StartHost registers the comment as map and mode joined by '~', so
							// the two parts are map and mode; strings[1] needs that separator.
							strings = hosts.comment.Split('~');
							GUILayout.Label( " " + strings[0],GUILayout.Width(80));
							GUILayout.Space(1);	
							GUILayout.Label( " " + strings[1],GUILayout.Width(80));													
							GUILayout.FlexibleSpace();
							// Connect is hidden while an attempt is pending; NetworkManager clears
							// nowConnecting on failure or disconnect.
							if(!netManager.nowConnecting){
							if(GUILayout.Button("Connect",GUILayout.Width(80))){
								netManager.Connect(hosts);						
							}
							}
					GUILayout.EndHorizontal();
				}				
			}
		
		GUILayout.EndScrollView();	
		if(i == 0)
		GUILayout.Label("No Games Found..");	
	}

	//NET START
	void SetServer(){
		GUILayout.BeginHorizontal();
			GUILayout.Label("Game Name : ",GUILayout.Width(100));
			GUILayout.FlexibleSpace();
			serverName = GUILayout.TextField(serverName,GUILayout.Width(180));			
			if(GUILayout.Button("Host",GUILayout.Width(80))){				
				// Hosts with a limit of 3 connections and fixed map and mode labels, which the
				// host list shows split on '~'.
				netManager.StartHost(serverName,3,"Map","Mode");
			}
		GUILayout.EndHorizontal();
	}
}
