// Stand-in for the Unity engine, not the engine itself: the legacy networking API between the
// copies of one process, over a loopback that delivers each message in the order sent, and a
// master server list that every copy shares.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace UnityEngine {
	public enum RPCMode { Server, Others, All, OthersBuffered, AllBuffered }
	public enum NetworkPeerType { Disconnected, Server, Client }
	public enum NetworkConnectionError { NoError, ConnectionFailed, TooManyConnectedPlayers }
	public enum NetworkDisconnection { Disconnected }
	public enum ConnectionTesterStatus {
		Error, Undetermined, PublicIPIsConnectable, PublicIPPortBlocked, PublicIPNoServerStarted,
		LimitedNATPunchthroughPortRestricted, LimitedNATPunchthroughSymmetric, NATpunchthroughFullCone, NATpunchthroughAddressRestrictedCone
	}

	public readonly record struct NetworkPlayer(int index) {
		public string externalIP { get { return "127.0.0.1"; } }
		public override string ToString() { return index.ToString(); }
	}

	public readonly record struct NetworkViewID(int owner, int id, bool scene) {
		public static NetworkViewID unassigned { get { return default; } }
		public override string ToString() { return scene ? "SceneID: " + id : id == 0 ? "Unassigned" : "AllocatedID: " + id + " of player " + owner; }
	}

	public struct NetworkMessageInfo {
		public double timestamp;
		public NetworkPlayer sender;
	}

	// The values of one state update, written by the view's owner and read in the same order.
	public class BitStream {
		readonly List<object> values;
		int read;
		public bool isWriting { get; }

		internal BitStream(List<object> values, bool writing) {
			this.values = values;
			isWriting = writing;
		}

		public void Serialize<T>(ref T value) {
			if (isWriting)
				values.Add(value);
			else
				value = (T)values[read++];
		}
	}

	public class HostData {
		public string gameName, comment, guid;
		public int connectedPlayers, playerLimit;
		public bool useNat;
	}

	// One server's game: its server copy, its clients, the RPCs it keeps for later clients and
	// what it registered with the master server.
	internal class Session {
		internal Copy server;
		internal readonly List<(NetworkPlayer player, Copy copy)> clients = new List<(NetworkPlayer, Copy)>();
		internal readonly List<(NetworkPlayer sender, Action<Copy> run)> buffer = new List<(NetworkPlayer, Action<Copy>)>();
		internal int limit, lastPlayer;
		internal string guid, gameType, gameName, comment;

		internal IEnumerable<(NetworkPlayer player, Copy copy)> Members { get { return clients.Prepend((new NetworkPlayer(0), server)); } }

		// Delivers in the receiver's next step, while it is still in this game.
		internal void Post(Copy to, Action action) {
			to.inbox.Enqueue(() => { if (to.session == this) action(); });
		}
	}

	public class NetworkView : Component {
		public NetworkViewID viewID;
		internal int index;
		Component observedComponent;

		public Component observed { get { return observedComponent ?? transform; } set { observedComponent = value; } }
		public bool isMine { get { return viewID.id != 0 && viewID.owner == Network.player.index; } }

		// Views built with the scene belong to the server and are known by their place.
		internal void Added() {
			List<NetworkView> views = Copy.Current.views;
			index = views.Count;
			views.Add(this);
			viewID = new NetworkViewID(0, index + 1, true);
		}

		public void RPC(string name, RPCMode mode, params object[] args) { Network.Send(this, name, args, mode, null); }
		public void RPC(string name, NetworkPlayer target, params object[] args) { Network.Send(this, name, args, RPCMode.Others, target); }
	}

	public static class Network {
		static int games;

		public static NetworkPlayer player { get { return Copy.Current.player; } }
		public static double time { get { return Time.time; } }
		public static bool isServer { get { return peerType == NetworkPeerType.Server; } }
		public static bool isClient { get { return peerType == NetworkPeerType.Client; } }
		public static bool isMessageQueueRunning { get { return Copy.Current.queueRunning; } set { Copy.Current.queueRunning = value; } }

		public static NetworkPeerType peerType {
			get {
				Session s = Copy.Current.session;
				return s == null ? NetworkPeerType.Disconnected : s.server == Copy.Current ? NetworkPeerType.Server : NetworkPeerType.Client;
			}
		}

		public static NetworkPlayer[] connections {
			get {
				Session s = Copy.Current.session;
				return s == null ? new NetworkPlayer[0] : isServer ? s.clients.Select(c => c.player).ToArray() : new[] { new NetworkPlayer(0) };
			}
		}

		public static void InitializeServer(int connections, int listenPort, bool useNat) {
			Copy here = Copy.Current;
			here.session = new Session { server = here, limit = connections, guid = "game-" + ++games };
			here.player = new NetworkPlayer(0);
			here.inbox.Enqueue(() => here.Send("OnServerInitialized"));
		}

		// Joins the registered game of that guid while it has room; the client then gets its
		// player, OnConnectedToServer and every RPC the server keeps, in order.
		public static void Connect(string guid) {
			Copy here = Copy.Current;
			Session s = MasterServer.hosts.FirstOrDefault(h => h.guid == guid && h.server.session == h);
			NetworkConnectionError error = s == null ? NetworkConnectionError.ConnectionFailed
				: s.clients.Count >= s.limit ? NetworkConnectionError.TooManyConnectedPlayers : NetworkConnectionError.NoError;
			if (error != NetworkConnectionError.NoError) {
				here.inbox.Enqueue(() => here.Send("OnFailedToConnect", error));
				return;
			}
			var p = new NetworkPlayer(++s.lastPlayer);
			s.clients.Add((p, here));
			here.inbox.Enqueue(() => {
				here.session = s;
				here.player = p;
				here.Send("OnConnectedToServer");
			});
			foreach (var kept in s.buffer)
				s.Post(here, () => kept.run(here));
		}

		internal static void Send(NetworkView view, string name, object[] args, RPCMode mode, NetworkPlayer? target) {
			Copy here = Copy.Current;
			Session s = here.session;
			if (s == null) {
				Debug.LogError("Can't send RPC function since no connection was started");
				return;
			}
			int index = view.index;
			// The receiver's method may take the message's info, with its sender, as its last parameter.
			object[] sent = args.Append(new NetworkMessageInfo { timestamp = time, sender = here.player }).ToArray();
			Action<Copy> run = to => to.Call(index, name, sent);
			if (mode == RPCMode.All || mode == RPCMode.AllBuffered)
				run(here);
			if (mode == RPCMode.OthersBuffered || mode == RPCMode.AllBuffered)
				s.buffer.Add((here.player, run));
			foreach ((NetworkPlayer p, Copy to) in s.Members)
				if (target != null ? p == target : mode == RPCMode.Server ? to == s.server : to != here)
					s.Post(to, () => run(to));
		}

		// The owner of each view sends its state to the others: an observed Transform its place,
		// an observed script what its OnSerializeNetworkView writes.
		internal static void Synchronize(Copy here) {
			Session s = here.session;
			if (s == null)
				return;
			foreach (NetworkView view in here.views.Where(v => v.isMine && v.gameObject.activeInHierarchy)) {
				var values = new List<object>();
				var info = new NetworkMessageInfo { timestamp = time };
				if (view.observed is Transform t) {
					values.Add(t.position);
					values.Add(t.rotation);
				} else
					Copy.Invoke(view.observed, "OnSerializeNetworkView", new BitStream(values, true), info);
				int index = view.index;
				foreach ((NetworkPlayer p, Copy to) in s.Members.Where(m => m.copy != here))
					s.Post(to, () => Receive(to.views[index], values, info));
			}
		}

		static void Receive(NetworkView view, List<object> values, NetworkMessageInfo info) {
			if (view.isMine)
				return;
			if (view.observed is Transform t) {
				t.position = (Vector3)values[0];
				t.rotation = (Quaternion)values[1];
			} else
				Copy.Invoke(view.observed, "OnSerializeNetworkView", new BitStream(values, false), info);
		}

		// The server's clients are told and the server ends; a client leaves and its server is told.
		public static void Disconnect() {
			Copy here = Copy.Current;
			Session s = here.session;
			if (s == null)
				return;
			if (s.server == here) {
				foreach ((NetworkPlayer p, Copy client) in s.clients)
					s.Post(client, () => Leave(client));
				s.clients.Clear();
			} else {
				NetworkPlayer p = here.player;
				s.clients.RemoveAll(c => c.copy == here);
				s.Post(s.server, () => s.server.Send("OnPlayerDisconnected", p));
			}
			Leave(here);
		}

		public static void CloseConnection(NetworkPlayer target, bool sendDisconnectionNotification) {
			Copy here = Copy.Current;
			Session s = here.session;
			foreach ((NetworkPlayer p, Copy client) in s.clients.Where(c => c.player == target).ToArray()) {
				s.clients.Remove((p, client));
				s.Post(client, () => Leave(client));
				s.Post(here, () => here.Send("OnPlayerDisconnected", p));
			}
		}

		static void Leave(Copy copy) {
			copy.Send("OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
			copy.session = null;
			copy.player = new NetworkPlayer(-1);
		}

		public static void RemoveRPCs(NetworkPlayer sender) {
			Copy.Current.session?.buffer.RemoveAll(b => b.sender == sender);
		}

		// Every RPC is sent in group 0.
		public static void RemoveRPCsInGroup(int group) {
			if (group == 0)
				Copy.Current.session?.buffer.Clear();
		}

		public static NetworkViewID AllocateViewID() {
			Copy here = Copy.Current;
			return new NetworkViewID(here.player.index, ++here.lastViewID, false);
		}

		static IEnumerable<IPAddress> Addresses() {
			return NetworkInterface.GetAllNetworkInterfaces().SelectMany(i => i.GetIPProperties().UnicastAddresses)
				.Select(u => u.Address).Where(a => !IPAddress.IsLoopback(a));
		}

		static bool IsPrivate(IPAddress a) {
			if (a.AddressFamily == AddressFamily.InterNetworkV6)
				return a.IsIPv6LinkLocal || a.IsIPv6SiteLocal || a.IsIPv6UniqueLocal;
			byte[] b = a.GetAddressBytes();
			return b[0] == 10 || b[0] == 172 && b[1] >= 16 && b[1] < 32 || b[0] == 192 && b[1] == 168
				|| b[0] == 169 && b[1] == 254 || b[0] == 100 && b[1] >= 64 && b[1] < 128;
		}

		public static bool HavePublicAddress() {
			return Addresses().Any(a => !IsPrivate(a));
		}

		// Undetermined for the test's first second, then what this machine's addresses give.
		public static ConnectionTesterStatus TestConnection() {
			Copy here = Copy.Current;
			if (here.testStart < 0)
				here.testStart = Time.time;
			if (Time.time - here.testStart < 1)
				return ConnectionTesterStatus.Undetermined;
			return HavePublicAddress() ? ConnectionTesterStatus.PublicIPIsConnectable
				: Addresses().Any() ? ConnectionTesterStatus.NATpunchthroughFullCone : ConnectionTesterStatus.Error;
		}

		public static ConnectionTesterStatus TestConnectionNAT() { return TestConnection(); }
	}

	public static class MasterServer {
		internal static readonly List<Session> hosts = new List<Session>();

		public static void RegisterHost(string gameTypeName, string gameName, string comment) {
			Session s = Copy.Current.session;
			s.gameType = gameTypeName;
			s.gameName = gameName;
			s.comment = comment;
			if (!hosts.Contains(s))
				hosts.Add(s);
		}

		public static void UnregisterHost() {
			hosts.Remove(Copy.Current.session);
		}

		// Answered at once; PollHostList gives this answer until the next.
		public static void RequestHostList(string gameTypeName) {
			Copy.Current.hostList = hosts.Where(s => s.gameType == gameTypeName).Select(s => new HostData {
				gameName = s.gameName, comment = s.comment, guid = s.guid, connectedPlayers = s.clients.Count + 1, playerLimit = s.limit + 1
			}).ToArray();
		}

		public static HostData[] PollHostList() {
			return Copy.Current.hostList;
		}
	}
}
