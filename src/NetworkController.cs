/*
 * Runs the lobby and chat for a Unity legacy-networking session. It keeps a per-peer player list
 * built from buffered RPCs, draws the lobby, chat, options and manager windows through OnGUI, and
 * hands starting, ending and per-frame game work to gameManager. Initialize must run before
 * anything else, since it creates the list, the chat holder and the local view ID, then broadcasts
 * this peer's registration. Only the server creates serverStatistics, assigns teams on join,
 * approves team swaps and counts complaints. Update refreshes the cached team sizes each frame,
 * and the join and swap balancing reads them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
[RequireComponent(typeof (NetworkUtilities))]
[RequireComponent(typeof (NetworkView))]
public class NetworkController:MonoBehaviour {
  /// <summary>
  /// Static and created only on the server in Initialize; StartGame increments it, so that path is
  /// only valid on the server.
  /// </summary>
  public static ServerStatistics serverStatistics;
  private ChatHolder chatHolder;
  /// <summary>
  /// Each peer builds its own copy from the replayed RegisterUser calls, and RegisterUser re-sorts
  /// it by name after every add.
  /// </summary>
  [HideInInspector] public List<UserClass> playerList;
  /// <summary>
  /// Refreshed every frame by GetTeamSizes, so RegisterUser and TeamSwapRequest balance against the
  /// last Update's counts.
  /// </summary>
  private int playersInTeamBlue;
  private int playersInTeamRed;
  /// <summary>
  /// On the server it maps a reported view ID to the list of reporter IDs built by UserComplaint.
  /// On a client it maps a target to the int 1 once this client has voted.
  /// </summary>
  private Hashtable userComplaintTable;
  private string localName = "";
  private NetworkViewID localNetID;
  /// <summary>
  /// Either 0 or 1; flipped by the Ready button and broadcast with ReadyStatus.
  /// </summary>
  private int localReadyStatus;
  private float gameStarting;
  /// <summary>
  /// True draws the lobby window; false draws only the chat window.
  /// </summary>
  private bool menuUp = true;
  private bool showServerOptions;
  private bool showServerManager;
  public NetworkGameManager gameManager;
  public NetworkUtilities utilities;
  public int minUsersForGameStart;
  private Vector2 scrollPosition = new Vector2();
  private Vector2 scrollPositionRed = new Vector2();
  /// <summary>
  /// Computed once from the screen size when the component is created, centring a 500x400 window;
  /// for example, 1024x768 gives x 262 and y 184.
  /// </summary>
  private Rect mainWindowRect = new Rect(Screen.width/2 - 250, Screen.height/2 - 200, 500, 400);
  private Rect chatWindowRect = new Rect(0, Screen.height - 150, 300, 150);

  public void Initialize() {
    // Removes any RPCs buffered in group 1 before this peer's registration is buffered.
    Network.RemoveRPCsInGroup(1);
    if (Network.isServer) {
      serverStatistics = new ServerStatistics();
      gameManager.Initialize();
    }
    this.chatHolder = new ChatHolder();
    this.playerList = new List<UserClass>();
    // Random.Range with ints excludes the upper bound, so names run Guest0 to Guest99 and can
    // repeat; GetUser(string) returns only the first match.
    this.localName = "Guest" + Random.Range(0, 100);
    this.userComplaintTable = new Hashtable();
    this.localNetID = Network.AllocateViewID();
    // AllBuffered also runs RegisterUser locally, and peers that join later still receive it. The
    // isServer flag lets clients mark the host row.
    this.networkView.RPC("RegisterUser", RPCMode.AllBuffered, this.localName, Network.player, this.localNetID, Network.isServer);
  }

  public void DeInitialize() {
    // Resets only the local flag; ResetPlayerList clears the ready and score fields of every
    // entry.
    this.localReadyStatus = 0;
    this.gameManager.DeInitialize();
  }

  public void Hide() {
    this.menuUp = false;
  }

  public void StartGame() {
    // AllUsersReady skips the local player, so the host, who has no Ready button, never blocks the
    // start.
    if (this.AllUsersReady() == true) {
      if (this.gameManager.gameFields.gameStarted == false) {
        // Other peers only start their countdown, while the server runs the game-start coroutine
        // itself.
        this.networkView.RPC("StartingGame", RPCMode.Others);
        serverStatistics.msgsSent++;
        StartCoroutine(gameManager.StartGame(playerList, 1));
        // Three seconds after now, matching the value StartingGame sets on the other peers.
        this.gameStarting = Time.time + 3;
      }
    } else
      this.utilities.AddMessage("Players Not Ready", 2, false);
  }

  [RPC]
  public void StartingGame() {
    this.gameStarting = Time.time + 3;
  }

  public void EndGame() {
    if (this.gameManager.gameFields.gameStarted == true)
      this.gameManager.EndGame();
  }

  public void ResetPlayerList() {
    this.localReadyStatus = 0;
    foreach (UserClass user in playerList) {
      user.score = 0;
      user.isReady = 0;
    }
  }

  public void Update() { 
    // Space toggles the cursor lock whether or not a game is running.
    if (Input.GetKeyDown(KeyCode.Space)) {
      if (Screen.lockCursor)
        Screen.lockCursor = false;
      else
        Screen.lockCursor = true;
    }
    // During a game Tab toggles the lobby; outside a game the lobby is forced back up every frame.
    if (gameManager.gameFields.gameStarted == true) {
      if (Input.GetKeyDown(KeyCode.Tab)) {
        if (!this.menuUp)
          this.menuUp = true;
        else
          this.menuUp = false;
      }
      // Only the server runs the per-frame game utilities over the player list.
      if (Network.isServer)
        this.gameManager.PerformUtilities(this.playerList);
    } else
      this.menuUp = true;
    this.GetTeamSizes();
  }

  public void GetTeamSizes() {
    int blueTeam = 0;
    int redTeam = 0;
    foreach (UserClass user in this.playerList) {
      // A team value other than 0 or 1 is counted in neither team.
      if (user.team == 0)
        blueTeam++;
      else if (user.team == 1)
        redTeam++;
    }
    if (blueTeam != this.playersInTeamBlue)
      this.playersInTeamBlue = blueTeam;
    if (redTeam != this.playersInTeamRed)
      this.playersInTeamRed = redTeam;
  }

  private bool AllUsersReady() {
    foreach (UserClass user in this.playerList) {
      // Fails at the first other user whose status is 0; an empty list counts as all ready.
      if (user.isReady == 0 && user.netPlr != Network.player)
      return false;
    }
    return true;
  }

  public void OnGUI() {
    if (Network.peerType != NetworkPeerType.Disconnected) {
      GUI.Box(new Rect(Screen.width/2 - 50, Screen.height - 30, 100, 30), "#Players : " + this.playerList.Count);
      // Both windows use id 0, and only one of them is drawn per frame.
      if (this.menuUp == true)
        GUI.Window(0, this.mainWindowRect, this.FollowMeNetLobby, "FollowMe Net Lobby");
      else
        GUI.Window(0, this.chatWindowRect, this.FollowMeNetChat, "Chat Window");
    }
  }

  private void FollowMeNetChat(int id) {
    scrollPosition = GUILayout.BeginScrollView(scrollPosition);
    foreach (string msg in chatHolder.msgs)
      GUILayout.Label(msg);
    GUILayout.EndScrollView();
    GUILayout.BeginHorizontal();
    this.chatHolder.msg = GUILayout.TextField(this.chatHolder.msg, GUILayout.Width(250));
    GUILayout.FlexibleSpace();
    // Empty text is not sent, but pressing the button still clears the field and, through
    // keyboardControl 0, drops its focus.
    if (GUILayout.Button(">", GUILayout.Width(25))) {
      if (this.chatHolder.msg.Length > 0)
        this.networkView.RPC("InsertChatMSG", RPCMode.All, this.localName, this.chatHolder.msg);
      GUIUtility.keyboardControl = 0;
      this.chatHolder.msg = "";
    }
    GUILayout.EndHorizontal();
  }

  private void FollowMeNetLobby(int id) {
    GUILayout.BeginHorizontal();
    // The name, start/end and swap controls are hidden while the options or manager panel is open.
    if (this.showServerOptions == false && this.showServerManager == false) {
      if (Network.isClient)
        GUILayout.Box(this.localName, GUILayout.Width(80));
      else {
        if (this.gameManager.gameFields.gameStarted == true) {
          if (GUILayout.Button("End Game", GUILayout.Width(80)))
            this.EndGame();
        } else if (GUILayout.Button("Start", GUILayout.Width(80))) {
          // The count check comes before StartGame's readiness check; for example, with
          // minUsersForGameStart 2 and only the host listed, it shows "2 Players Needed".
          if (this.playerList.Count >= this.minUsersForGameStart)
          this.StartGame();
          else
          this.utilities.AddMessage(this.minUsersForGameStart + " Players Needed", 2, false);
        }
      }
      GUILayout.Space(15);
      if (this.gameManager.gameFields.isTeamGame == true && this.gameManager.gameFields.gameStarted == false) {
        if (GUILayout.Button("Swap Team")) {
          // Clients ask the server, and the server calls the same handler directly, because the
          // balancing rule runs only where the counts are authoritative.
          if (Network.isClient)
            this.networkView.RPC("TeamSwapRequest", RPCMode.Server, Network.player);
          else if (Network.isServer)
            this.TeamSwapRequest(Network.player);
        }
      }
    }
    GUILayout.FlexibleSpace();
    if (GUILayout.Button("Options", GUILayout.Width(80))) {
      this.showServerManager = false;
      // Options and Manager exclude each other: opening one closes the other.
      this.showServerOptions = !this.showServerOptions;
    }
    if (Network.isServer == true) {
      if (GUILayout.Button("Manager", GUILayout.Width(80))) {
        this.showServerOptions = false;
        this.showServerManager = !this.showServerManager;
      }
    } else if (GUILayout.Button("Ready", GUILayout.Width(80))) {
      // Keyed by localNetID and sent AllBuffered, so late joiners see the current readiness
      // through ReadyStatus.
      this.localReadyStatus = (this.localReadyStatus == 0) ? 1 : 0;
      this.networkView.RPC("ReadyStatus", RPCMode.AllBuffered, this.localNetID, this.localReadyStatus);
    }
    GUILayout.EndHorizontal();
    // The body panel is chosen in this order: manager, then options, then the two-team split, then
    // the flat list.
    if (this.showServerManager == true)
      this.ShowManager();
    else if (this.showServerOptions == true)
      this.ShowOptions();
    else if (this.gameManager.gameFields.isTeamGame == true)
      this.SplitUserList();
    else if (this.playerList != null) {
      scrollPosition = GUILayout.BeginScrollView(scrollPosition);
      foreach (UserClass user in playerList) {
        GUILayout.BeginHorizontal();
          this.ProcessUser(user);
        GUILayout.EndHorizontal();
      }
      GUILayout.EndScrollView();
    }
  }

  /// <summary>
  /// Draws one row for a user: a ready marker, name and score, then a right-hand box or button that
  /// depends on the viewer's role.
  /// </summary>
  private void ProcessUser(UserClass user) {
    if (user.isReady == 1)
      GUILayout.Box("*", GUILayout.Width(15), GUILayout.Height(20));
    else
      GUILayout.Box(" ", GUILayout.Width(15), GUILayout.Height(20));
    GUILayout.Label("User : " + user.name, GUILayout.Width(100));
    GUILayout.Space(50);
    GUILayout.Label("Score : " + user.score);
    GUILayout.Space(50);
    GUILayout.Label("");
    if (Network.isServer) {
      // The server shows "**" beside every other user and a blank box for itself.
      if (Network.player == user.netPlr)
        GUILayout.Box("", GUILayout.Width(25));
      else
        GUILayout.Box("**", GUILayout.Width(25));
    } else {
      if (Network.player == user.netPlr)
        GUILayout.Box("", GUILayout.Width(25));
      else if (user.isServer == true)
        GUILayout.Box("H", GUILayout.Width(25));
      else if (GUILayout.Button("X", GUILayout.Width(25))) {
        // Each client votes at most once per target, because it records 1 after sending, and later
        // presses do nothing.
        if (userComplaintTable[user.netID] == null) {
          this.networkView.RPC("UserComplaint", RPCMode.Server, user.netID, this.localNetID);
          this.userComplaintTable.Add(user.netID, 1);
        }
      }
    }
  }

  private void SplitUserList() {
    GUILayout.Box("----Team Blue ----");
    // Blue reuses the scroll position shared with the chat and flat list, while red keeps its own.
    this.scrollPosition = GUILayout.BeginScrollView(this.scrollPosition);
    foreach (UserClass user in playerList) {
      GUILayout.BeginHorizontal();
      if (user.team == 0)
        this.ProcessUser(user);
      GUILayout.EndHorizontal();
    }
    GUILayout.EndScrollView();
    GUILayout.Box("----Team Red ----");
    this.scrollPositionRed = GUILayout.BeginScrollView(this.scrollPositionRed);
    foreach (UserClass user in playerList) {
      GUILayout.BeginHorizontal();
      if (user.team == 1)
        this.ProcessUser(user);
      GUILayout.EndHorizontal();
    }
    GUILayout.EndScrollView();
  }

  private void ShowManager() {
    if (this.playerList != null) {
      GUILayout.Box("Statistics ");
      // On the server, Network.connections lists the connected clients.
      GUILayout.Box("Total Users " + Network.connections.Length);
      this.scrollPosition = GUILayout.BeginScrollView(this.scrollPosition);
      int votes = 0;
      foreach (UserClass user in this.playerList) {
        // The host and the local player get no management row.
        if (user.isServer == false && user.netPlr != Network.player) {
          GUILayout.BeginHorizontal();
          GUILayout.Label("User : " + user.name, GUILayout.Width(100));
          GUILayout.Space(5);
          GUILayout.Label("" + user.netID);
          GUILayout.Space(5);
          GUILayout.Label("IP : " + user.netPlr.externalIP);
          GUILayout.Space(5);
          // Server-side entries hold lists of reporters, so the vote count is the list size; for
          // example, three complaints give 3.
          if (this.userComplaintTable[user.netID] != null)
            votes = (this.userComplaintTable[user.netID] as List<NetworkViewID>).Count;
          else
            votes = 0;
          GUILayout.Label("Votes : " + votes);
          GUILayout.Space(5);
          if (GUILayout.Button("X", GUILayout.Width(25)))
            Network.CloseConnection(user.netPlr, true);
          GUILayout.EndHorizontal();
        }
      }
      GUILayout.EndScrollView();
    }
  }

  private void ShowOptions() {
    GUILayout.BeginHorizontal();
    GUILayout.Box("[Is Team Game]", GUILayout.Width(200));
    GUILayout.FlexibleSpace();
    // Clients draw a toggle whose result is discarded, so it is read-only. The server can edit
    // each option only before the game starts.
    if (Network.isClient)
      GUILayout.Toggle(this.gameManager.gameFields.isTeamGame, "", GUILayout.Width(50));
    else if (Network.isServer) {
      if (this.gameManager.gameFields.gameStarted == true)
        GUILayout.Toggle(this.gameManager.gameFields.isTeamGame, "", GUILayout.Width(50));
      else
        this.gameManager.gameFields.isTeamGame = GUILayout.Toggle(this.gameManager.gameFields.isTeamGame, "", GUILayout.Width(50));
    }
    GUILayout.EndHorizontal();
    GUILayout.BeginHorizontal();
    // This label edits breakOwnTeamBonds.
    GUILayout.Box("[Friendly Fire]", GUILayout.Width(200));
    GUILayout.FlexibleSpace();
    if (Network.isClient)
      GUILayout.Toggle(this.gameManager.gameFields.breakOwnTeamBonds, "", GUILayout.Width(50));
    else if (Network.isServer) {
      if (this.gameManager.gameFields.gameStarted == true)
        GUILayout.Toggle(this.gameManager.gameFields.breakOwnTeamBonds, "", GUILayout.Width(50));
      else
        this.gameManager.gameFields.breakOwnTeamBonds = GUILayout.Toggle(this.gameManager.gameFields.breakOwnTeamBonds, "", GUILayout.Width(50));
    }
    GUILayout.EndHorizontal();
    GUILayout.BeginHorizontal();
    GUILayout.Box("[Break Own Bonds]", GUILayout.Width(200));
    GUILayout.FlexibleSpace();
    if (Network.isClient)
      GUILayout.Toggle(this.gameManager.gameFields.breakOwnBonds, "", GUILayout.Width(50));
    else if (Network.isServer) {
      if (this.gameManager.gameFields.gameStarted == true)
        GUILayout.Toggle(this.gameManager.gameFields.breakOwnBonds, "", GUILayout.Width(50));
      else
        this.gameManager.gameFields.breakOwnBonds = GUILayout.Toggle(this.gameManager.gameFields.breakOwnBonds, "", GUILayout.Width(50));
    }
    GUILayout.EndHorizontal();
    GUILayout.BeginHorizontal();
    GUILayout.Box("[Break Enemy Bonds]", GUILayout.Width(200));
    GUILayout.FlexibleSpace();
    if (Network.isClient)
      GUILayout.Toggle(this.gameManager.gameFields.breakEnemyBonds, "", GUILayout.Width(50));
    else if (Network.isServer) {
      if (this.gameManager.gameFields.gameStarted == true)
        GUILayout.Toggle(this.gameManager.gameFields.breakEnemyBonds, "", GUILayout.Width(50));
      else
        this.gameManager.gameFields.breakEnemyBonds = GUILayout.Toggle(this.gameManager.gameFields.breakEnemyBonds, "", GUILayout.Width(50));
    }
    GUILayout.EndHorizontal();
    GUILayout.BeginHorizontal();
    GUILayout.Box("[Follower break with Parent]", GUILayout.Width(200));
    GUILayout.FlexibleSpace();
    if (Network.isClient)
      GUILayout.Toggle(this.gameManager.gameFields.followersBreakWithParent, "", GUILayout.Width(50));
    else if (Network.isServer) {
      if (this.gameManager.gameFields.gameStarted == true)
        GUILayout.Toggle(this.gameManager.gameFields.followersBreakWithParent, "", GUILayout.Width(50));
      else
        this.gameManager.gameFields.followersBreakWithParent = GUILayout.Toggle(this.gameManager.gameFields.followersBreakWithParent, "", GUILayout.Width(50));
    }
    GUILayout.EndHorizontal();
  }

  /// <summary>
  /// Linear search that returns the first entry with this NetworkPlayer, or null when none matches.
  /// </summary>
  public UserClass GetUser(NetworkPlayer netPlr) {
    for (int i = 0; i < playerList.Count; i++) {
      if (netPlr == this.playerList[i].netPlr)
        return this.playerList[i];
    }
    return null;
  }

  public UserClass GetUser(string name) {
    for (int i = 0; i < playerList.Count; i++) {
      if (name == this.playerList[i].name)
        return this.playerList[i];
    }
    return null;
  }

  public UserClass GetUser(NetworkViewID netID) {
    for (int i = 0; i < playerList.Count; i++) {
      if (netID == this.playerList[i].netID)
        return this.playerList[i];
    }
    return null;
  }

  [RPC]
  public void InsertChatMSG(string name, string msg) {
    // Stored as "name : msg".
    this.chatHolder.AddMsg(name + " : " + msg);
  }

  [RPC]
  public void RegisterUser(string name, NetworkPlayer netPlr, NetworkViewID netID, bool isServer) {
    UserClass user = new UserClass();
    user.name = name;
    // Every new entry starts on team 0, and only the server reassigns it below.
    user.team = 0;
    user.netPlr = netPlr;
    user.netID = netID;
    user.isServer = isServer;
    this.playerList.Add(user);
    Debug.Log(name + "Registered");
    if (Network.isServer) {
      if (this.gameManager.gameFields.isTeamGame == true) {
        int team = 0;
        // The new user joins red only when blue is strictly larger, so ties go to blue. For
        // example, blue 2 and red 1 gives red. The counts date from the last Update and do not
        // include this user.
        if (this.playersInTeamBlue > this.playersInTeamRed)
          team = 1;
        user.team = team;
        // The server sets the team directly, while OthersBuffered sends the choice to the current
        // clients and to later joiners.
        this.networkView.RPC("TeamSwapResponse", RPCMode.OthersBuffered, netPlr, team);
      }
      // A user who joins during a running game is set up immediately.
      if (this.gameManager.gameFields.gameStarted == true)
        this.gameManager.SetUpPlayer(user);
    }
    // Re-sorts by CompareByName after each add and refills the same List instance, so other
    // references to playerList see the sorted order.
    UserClass[] temp = playerList.ToArray();
    System.Array.Sort(temp, new CompareByName());
    playerList.Clear();
    for (int i = 0; i < temp.Length; i++)
      playerList.Add(temp[i]);
  }

  [RPC]
  public void ReadyStatus(NetworkViewID userID, int status) {
    // Matches on the view ID sent by ReadyStatus, not on NetworkPlayer.
    foreach (UserClass user in playerList) {
      if (user.netID == userID) {
        user.isReady = status;
        break;
      }
    }
  }

  [RPC]
  public void UserComplaint(NetworkViewID violatorID, NetworkViewID reporter) {
    // The first complaint creates the reporter list. Later ones are appended without checking for
    // repeats, and ShowManager counts every entry as a vote.
    if (!this.userComplaintTable.ContainsKey(violatorID)) {
      List<NetworkViewID> votingSystem = new List<NetworkViewID>();
      votingSystem.Add(reporter);
      this.userComplaintTable.Add(violatorID, votingSystem);
    } else
      (this.userComplaintTable[violatorID] as List<NetworkViewID>).Add(reporter);
  }

  [RPC]
  public void TeamSwapRequest(NetworkPlayer netPlr) {
    for (int i = 0; i < playerList.Count; i++) {
      if (netPlr == this.playerList[i].netPlr) {
        if (this.playerList[i].team == 0) {
          // A blue-to-red move is allowed only if the teams would then differ by less than 2. Blue
          // 3 and red 2 become 2 and 3, which is allowed. Blue 2 and red 3 would become 1 and 4,
          // so the request is ignored without a reply.
          if (Mathf.Abs(this.playersInTeamBlue - 1 - (this.playersInTeamRed + 1)) < 2) {
            this.playerList[i].team = 1;
            this.networkView.RPC("TeamSwapResponse", RPCMode.OthersBuffered, netPlr, 1);
          }
        } else {
          // Any team other than 0 is treated as red here and moved to blue under the same balance
          // rule.
          if (Mathf.Abs(this.playersInTeamBlue + 1 - (this.playersInTeamRed - 1)) < 2) {
            this.playerList[i].team = 0;
            this.networkView.RPC("TeamSwapResponse", RPCMode.OthersBuffered, netPlr, 0);
          }
        }
        break;
      }
    }
  }

  [RPC]
  public void TeamSwapResponse(NetworkPlayer netPlr, int teamInt) {
    for (int i = 0; i < playerList.Count; i++) {
      if (netPlr == this.playerList[i].netPlr) {
        if (netPlr == Network.player)
          Debug.Log("Team Swap Approved");
        // Applies the server's decision on every peer that receives it, including buffered replays
        // for later joiners.
        this.playerList[i].team = teamInt;
        break;
      }
    }
  }

  [RPC]
  public void DeRegisterUser(NetworkPlayer netPl) {
    for (int i = 0; i < playerList.Count; i++) {
      if (netPl == this.playerList[i].netPlr) {
        // Removes only the list entry; CleanUpPlayer also lets gameManager release the player's
        // game state first.
        this.playerList.RemoveAt(i);
        break;
      }
    }
  }

  public void CleanUpPlayer(NetworkPlayer netPl) {
    for (int i = 0; i < playerList.Count; i++) {
      if (netPl == this.playerList[i].netPlr) {
        // The game state is cleaned up only while a game is running, before the entry is removed.
        if (this.gameManager.gameFields.gameStarted)
          this.gameManager.CleanUpPlayer(playerList[i]);
        this.playerList.RemoveAt(i);
        break;
      }
    }
  }
}

[System.Serializable]
public class GameFields {
  [HideInInspector] public float currentGameTime;
  [HideInInspector] public float startTime;
  [HideInInspector] public float timeIndexPT;
  public int teamRedScore;
  public int teamBlueScore;
  /// <summary>
  /// Defaults to 300.
  /// </summary>
  public float totalGameTime = 300;
  public bool followersBreakWithParent;
  public bool breakOwnTeamBonds = true;
  public bool breakOwnBonds = true;
  public bool breakEnemyBonds = true;
  /// <summary>
  /// Gates the start and end buttons, option editing, Tab toggling and mid-game setup of new users.
  /// </summary>
  public bool gameStarted;
  [HideInInspector] public bool gameStarting;
  /// <summary>
  /// Switches between the split and flat list, shows the Swap Team button and turns on team
  /// balancing when users join.
  /// </summary>
  public bool isTeamGame = true;
}
