using UnityEngine;
using System.Net.Sockets; 

public class NetworkManager : MonoBehaviour {
		
	public string gameName = "FollowMe";
	public int hostPort = 35000;
	[HideInInspector] public HostData[] hostData = new HostData[0];
	[HideInInspector] public bool nowConnecting;

	private float lastHostListRequest;

	//Connected To Host?	
	private bool isConnected;
	
	//Server Checks
	private bool useNat = false;
	private bool doneTesting = false;
	private string testStatus = "Testing network connection capabilities.";
	private string testMessage = "Test in progress";
    private string shouldEnableNatMessage = "";
    private bool probingPublicIP = false;
    private ConnectionTesterStatus connectionTestResult = ConnectionTesterStatus.Undetermined;
    private float timer = 0;

	//Other Manager
	public NetworkController netController;
	
	// Use this for initialization
	public void Awake () {       

	    Network.isMessageQueueRunning = true;
		
		lastHostListRequest = Time.time;
				
		hostData = new HostData[0];
		
		useNat = !Network.HavePublicAddress();
	}
	
	public bool IsConnected(){
		if(Network.peerType == NetworkPeerType.Disconnected)
			return false;
		
		return true;
	}
	
	public void Update(){
		if(!isConnected){			
			if(!doneTesting)
			TestConnection();				
			FetchHostList();		
		}
	}
	
	public void Connect(HostData hostInfo){	
		hostInfo.useNat = true;
		Network.Connect(hostInfo.guid);
		nowConnecting = true;	
	}
	
	//START DEDICATED SERVER
	public void StartHost(string serverName, int players, string map, string gameMode){
		
		Debug.Log("Initializing Host");
		
		//Start Server
		Network.InitializeServer(players, hostPort, useNat);
		MasterServer.RegisterHost(gameName, serverName, map + "~" + gameMode);
	}


	//-----------------------------------CALLBACKS
	public void FetchHostList() {
		if (Time.time > lastHostListRequest) {
			lastHostListRequest = Time.time + 1.0f;
			hostData = MasterServer.PollHostList();
			
			MasterServer.RequestHostList(gameName);
		}
	}
	
	//FAIL TO CONNECT TO MS
	public void OnFailedToConnectToMasterServer(NetworkConnectionError info) {
		Debug.Log("Failed To Connect(MS) info : " + info);		
	}
	
	//FAIL TO CONNECT TO SERVER
	public void OnFailedToConnect(NetworkConnectionError info) {
		Debug.Log("Failed To Connect(SS) info : " + info);		
		nowConnecting = false;
	}
	
	//CONNECT TO SERVER
	public void OnConnectedToServer() {
		Debug.Log("Connected To Server");	
		netController.Initialize();
		isConnected = true;	
	}

	//START SERVER
	public void OnServerInitialized() {
		Debug.Log("Server Started");
		netController.Initialize();
		isConnected = true;	
	}
	
	//PLAYER DISCONNECTED
	public void OnPlayerDisconnected(NetworkPlayer player){
		netController.CleanUpPlayer(player);		
		networkView.RPC("DeRegisterUser",RPCMode.OthersBuffered,player);
		Network.RemoveRPCs(player);
	}
	
	//DISCONNECT
	public void OnDisconnectedFromServer (NetworkDisconnection info){

			isConnected = false;
			nowConnecting = false;
			netController.DeInitialize();

		if (Network.isServer){
			Debug.Log("Local server connection disconnected");	
		}
	}
	
	public void TestConnection(){
		connectionTestResult = Network.TestConnection();
		switch (connectionTestResult) {
		    case ConnectionTesterStatus.Error: 
		    	testMessage = "Problem determining NAT capabilities";			
		    	doneTesting = true;
		    	break;
		    	    
		    case ConnectionTesterStatus.Undetermined: 
		    	testMessage = "Undetermined NAT capabilities";
		    	doneTesting = false;		
		    	break;
		    
		    case ConnectionTesterStatus.PublicIPIsConnectable:
		    	testMessage = "Directly connectable public IP address.";
		    	useNat = false;
		    	doneTesting = true;
		    	break;
		    
		    case ConnectionTesterStatus.PublicIPPortBlocked:		    
				testMessage = "Non-connectable public IP address (port " +
					hostPort+" blocked), running a server is impossible.";	
				useNat = false;	
				if (!probingPublicIP) {
					connectionTestResult = Network.TestConnectionNAT();
					probingPublicIP = true;
					testStatus = "Testing if blocked public IP can be circumvented";
					timer = Time.time + 10;
				}
				else if (Time.time > timer) {
					probingPublicIP = false;		//No longer probing public IP, we give up.	
					useNat = true;
					doneTesting = true;
				}	
				break;
				
			//If no connectivity public IP address, IP is probably blocked by firewall, 
			//the server will not receive any connections. No use launching a server without
			//the public IP problem fixed. As we probe server connectivity we may get an error
			//if the public IP is not initialized (e.g. we are just after
			//starting the server and the public IP is not yet known by router) --  the host caller 
			//should invoke this function again if an error is returned.		    
		    case ConnectionTesterStatus.PublicIPNoServerStarted:
				testMessage = "Public IP address but server not initialized, " +
					"it must be started to check server accessibility. Restart " +
					"connection test when ready.";

		    break;
		    
		    
		    //Limited NAT punchthrough capabilities. Cannot connect to all types of NAT servers.
		    //Running a server is ill advised as not everyone can connect.
		    case ConnectionTesterStatus.LimitedNATPunchthroughPortRestricted:
		    	testMessage = "Limited NAT punchthrough capabilities. Cannot " +
					"connect to all types of NAT servers. Running a server " +
					"is ill advised as not everyone can connect.";
				useNat = true;
		    	doneTesting = true;
		    break;
		    
		    case ConnectionTesterStatus.LimitedNATPunchthroughSymmetric:
		    	testMessage = "Limited NAT punchthrough capabilities. Cannot " +
					"connect to all types of NAT servers. Running a server " +
					"is ill advised as not everyone can connect.";
				useNat = true;
				doneTesting = true;
		    break;
		    
		    case ConnectionTesterStatus.NATpunchthroughAddressRestrictedCone:
		    case ConnectionTesterStatus.NATpunchthroughFullCone:
				testMessage = "NAT punchthrough capable. Can connect to all " +
					"servers and receive connections from all clients. Enabling " +
					"NAT punchthrough functionality.";
				useNat = true;
				doneTesting = true;	
		    break;
		    
		    default: testMessage = "Error in test routine, got " + connectionTestResult;
			break;
		}
		
		if (doneTesting) {
			if (useNat)
				shouldEnableNatMessage = "When starting a server the NAT " +
					"punchthrough feature should be enabled (useNat parameter)";
			else
				shouldEnableNatMessage = "NAT punchthrough not needed";
			
			testStatus = "Done testing";
			Debug.Log(testMessage);
			
		}				
	}
}
