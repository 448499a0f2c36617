// Stand-in for Photon PUN classic's client: the networking peer behind PhotonNetwork. It talks to
// the game-server stand-in over TCP (PHOTON_SERVER), reads on a background thread and handles the
// queued messages on the main thread in the engine's per-frame pump. PhotonNetwork's own peer acts
// on the engine world (callbacks, RPCs, instantiation, serialization); a peer made with
// `new NetworkingPeer()` (a second client for tests) only keeps its state and records what it gets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Stubs;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// Connect starts a reader thread that turns server frames into queue entries, each tagged with the
/// link it came on; pongs are handled on that thread under the queue lock instead of being queued.
/// The static constructor hooks PumpAll into Engine.Tick, so Service drains the queue of every live
/// peer on each tick, and it drops entries from a link that Close or a later Connect has replaced.
/// Handle keeps the room, the player list and the room list in step with the server and raises
/// callbacks. Only the world peer runs RPCs, instantiations, destructions and view serialization,
/// the last at most once per 0.1 seconds of game time.
/// </summary>
public class NetworkingPeer {
    static readonly List<NetworkingPeer> s_Live = new List<NetworkingPeer>();
    static readonly Dictionary<string, MethodInfo[]> s_RpcMethods = new Dictionary<string, MethodInfo[]>();
    const float SerializeInterval = 0.1f;

    static NetworkingPeer() { Engine.Tick += PumpAll; }

    class Link { public TcpClient Tcp; public NetworkStream Stream; public readonly object SendLock = new object(); }
    class Instance { public GameObject Go; public int Creator; public int InstId; public int[] Ids; }

    readonly bool m_World;
    readonly Queue<KeyValuePair<Link, object[]>> m_Incoming = new Queue<KeyValuePair<Link, object[]>>();
    readonly List<Instance> m_Instances = new List<Instance>();
    readonly Stopwatch m_Clock = Stopwatch.StartNew();
    Link m_Link;
    bool m_Welcomed, m_Pumping;
    double m_OffsetMs, m_LastPingMs = -1e9;
    int m_Rtt, m_LastViewN;
    float m_LastSerialize = -1f;

    public PeerState State = PeerState.PeerCreated;
    public string GameVersion;
    public bool OfflineMode;
    public bool MessageQueueRunning = true;
    public readonly PhotonPlayer LocalPlayer;
    public Room CurrentRoom;
    /// <summary>The players of the room, local one included, by ID (outside a room only the local player).</summary>
    public readonly List<PhotonPlayer> Players = new List<PhotonPlayer>();
    public RoomInfo[] RoomList = new RoomInfo[0];
    public int PlayersOnline;
    /// <summary>Second clients only: every message from the server as decoded, e.g. {"rpc", senderId, viewId, method, args, time}.</summary>
    public readonly List<object[]> Received = new List<object[]>();
    /// <summary>Second clients only: the names of the callbacks PhotonNetwork's peer would broadcast.</summary>
    public readonly List<string> Callbacks = new List<string>();

    /// <summary>A second client, driven by a test; it does not touch the engine world.</summary>
    public NetworkingPeer() : this(false) { }

    internal NetworkingPeer(bool world) {
        m_World = world;
        LocalPlayer = new PhotonPlayer(this, true, -1, string.Empty);
        Players.Add(LocalPlayer);
        lock (s_Live) s_Live.Add(this);
    }

    // ------------------------------------------------------------------ state

    public bool IsConnected { get { return OfflineMode || (m_Link != null && m_Welcomed); } }
    public bool InRoom { get { return CurrentRoom != null; } }
    /// <summary>
    /// Measured from this stub's own ping messages, which Service sends about once a second, so the
    /// value stays 0 until the first pong arrives; PUN instead reads the round-trip time kept by
    /// its protocol layer.
    /// </summary>
    public int Ping { get { lock (m_Incoming) return m_Rtt; } }
    public double ServerTime {
        get {
            if (OfflineMode) return Time.time;
            lock (m_Incoming) return (m_Clock.Elapsed.TotalMilliseconds + m_OffsetMs) / 1000.0;
        }
    }

    public PhotonPlayer MasterClient {
        get {
            if (CurrentRoom == null) return null;
            return OfflineMode ? LocalPlayer : Players[0];
        }
    }

    public bool IsMasterClient { get { return OfflineMode || (CurrentRoom != null && MasterClient == LocalPlayer); } }

    public PhotonPlayer GetPlayer(int id) {
        foreach (PhotonPlayer p in Players) if (p.ID == id) return p;
        return null;
    }

    /// <summary>
    /// The counter only grows and is reset on each join, so actor 2 gets 2001, 2002 and so on, with
    /// no check against IDs in use; PUN classic instead searches for a free ID and throws once an
    /// actor's range is spent.
    /// </summary>
    public int AllocateViewID() {
        int actor = LocalPlayer.ID > 0 ? LocalPlayer.ID : (OfflineMode ? 1 : 0);
        if (actor <= 0) { Debug.LogError("AllocateViewID() can only be called inside a room."); return 0; }
        return actor * 1000 + (++m_LastViewN);
    }

    // ------------------------------------------------------------------ connection

    /// <summary>Connects to host:port (null: PHOTON_SERVER, else 127.0.0.1:5055) and joins the lobby of that version.</summary>
    public bool Connect(string version, string playerName = null, string address = null) {
        if (OfflineMode) { Debug.Log("Connect is ignored in offline mode."); return false; }
        if (State != PeerState.PeerCreated && State != PeerState.Disconnected) {
            Debug.Log("Connect: already connected or connecting (" + State + ").");
            return false;
        }
        if (playerName != null) LocalPlayer.m_Name = playerName;
        GameVersion = version;
        string server = address ?? Environment.GetEnvironmentVariable("PHOTON_SERVER");
        if (string.IsNullOrEmpty(server)) server = "127.0.0.1:5055";
        string host = server;
        int port = 5055;
        int colon = server.LastIndexOf(':');
        if (colon > 0) { host = server.Substring(0, colon); int.TryParse(server.Substring(colon + 1), out port); }

        Link link = new Link();
        m_Link = link;
        m_Welcomed = false;
        State = PeerState.ConnectingToMasterserver;
        lock (s_Live) if (!s_Live.Contains(this)) s_Live.Add(this);
        string name = LocalPlayer.name;
        new Thread(() => Run(link, host, port, version, name)) { IsBackground = true, Name = "Photon client" }.Start();
        return true;
    }

    void Run(Link link, string host, int port, string version, string name) {
        try {
            TcpClient tcp = new TcpClient { NoDelay = true };
            tcp.Connect(host, port);
            link.Tcp = tcp;
            link.Stream = tcp.GetStream();
        } catch (Exception e) {
            Enqueue(link, new object[] { "_fail", e.Message });
            return;
        }
        try {
            Write(link, PhotonWire.Frame(new object[] { "hello", version, name }));
            while (true) {
                object[] msg = PhotonWire.ReadFrame(link.Stream);
                if (msg == null) { Enqueue(link, new object[] { "_lost", "closed by server" }); return; }
                if ((string)msg[0] == "pong") { Pong(msg); continue; }
                Enqueue(link, msg);
            }
        } catch (Exception e) {
            Enqueue(link, new object[] { "_lost", e.Message });
        }
    }

    void Enqueue(Link link, object[] msg) {
        lock (m_Incoming) m_Incoming.Enqueue(new KeyValuePair<Link, object[]>(link, msg));
    }

    void Pong(object[] msg) {
        double now = m_Clock.Elapsed.TotalMilliseconds;
        lock (m_Incoming) {
            m_Rtt = (int)Math.Round(now - (double)msg[1]);
            m_OffsetMs = (double)msg[2] + m_Rtt / 2.0 - now;
            PlayersOnline = (int)msg[3];
        }
    }

    static void Write(Link link, byte[] frame) {
        lock (link.SendLock) link.Stream.Write(frame, 0, frame.Length);
    }

    void Send(params object[] msg) {
        byte[] frame = PhotonWire.Frame(msg);
        Link link = m_Link;
        if (link == null || link.Stream == null || !m_Welcomed) { Debug.Log("Photon: not connected, '" + msg[0] + "' not sent."); return; }
        try { Write(link, frame); }
        catch (Exception e) { Enqueue(link, new object[] { "_lost", e.Message }); }
    }

    /// <summary>Messages go out at once; kept for the scripts that flush.</summary>
    public void SendOutgoingCommands() { }

    public void Disconnect() {
        if (OfflineMode) { SetOfflineMode(false); return; }
        bool was = m_Link != null;
        Close();
        State = PeerState.Disconnected;
        if (was) Callback("OnDisconnectedFromPhoton");
    }

    void Close() {
        Link link = m_Link;
        m_Link = null;
        m_Welcomed = false;
        if (link != null && link.Tcp != null) { try { link.Tcp.Close(); } catch (Exception) { } }
        LeftRoomCleanup();
        lock (m_Incoming) m_Incoming.Clear();
        if (!m_World) lock (s_Live) s_Live.Remove(this);
    }

    internal void Shutdown() {
        Close();
        lock (s_Live) s_Live.Remove(this);
    }

    public void SetOfflineMode(bool value) {
        if (value == OfflineMode) return;
        if (value) {
            if (m_Link != null) Close();
            OfflineMode = true;
            State = PeerState.ConnectedToMaster;
            Callback("OnConnectedToMaster");
        } else {
            LeftRoomCleanup();
            OfflineMode = false;
            State = PeerState.Disconnected;
        }
    }

    // ------------------------------------------------------------------ pump

    static void PumpAll() {
        NetworkingPeer[] peers;
        lock (s_Live) peers = s_Live.ToArray();
        foreach (NetworkingPeer p in peers) {
            p.Service();
            if (p.m_World) p.SerializeViews();
        }
    }

    /// <summary>Handles the queued messages (while the message queue runs) and pings about once a second.</summary>
    public void Service() {
        if (m_Pumping) return;
        m_Pumping = true;
        try {
            while (MessageQueueRunning) {
                KeyValuePair<Link, object[]> item;
                lock (m_Incoming) {
                    if (m_Incoming.Count == 0) break;
                    item = m_Incoming.Dequeue();
                }
                if (item.Key != m_Link) continue;
                try { Handle(item.Key, item.Value); }
                catch (Exception e) { Debug.LogException(e); }
            }
            double now = m_Clock.Elapsed.TotalMilliseconds;
            if (m_Welcomed && m_Link != null && now - m_LastPingMs >= 1000) {
                m_LastPingMs = now;
                Send("ping", now);
            }
        } finally { m_Pumping = false; }
    }

    void Callback(string name, params object[] args) {
        if (m_World) Engine.Broadcast(name, args);
        else Callbacks.Add(name);
    }

    void Handle(Link link, object[] m) {
        string op = (string)m[0];
        if (!m_World && op[0] != '_') Received.Add(m);
        switch (op) {
            case "_fail":
                Debug.Log("Photon: could not connect: " + m[1]);
                m_Link = null;
                State = PeerState.Disconnected;
                if (!m_World) lock (s_Live) s_Live.Remove(this);
                Callback("OnFailedToConnectToPhoton", DisconnectCause.ExceptionOnConnect);
                break;
            case "_lost":
                Debug.Log("Photon: connection lost: " + m[1]);
                Close();
                State = PeerState.Disconnected;
                Callback("OnConnectionFail", DisconnectCause.DisconnectByServer);
                Callback("OnDisconnectedFromPhoton");
                break;
            case "welcome":
                lock (m_Incoming) m_OffsetMs = (double)m[1] - m_Clock.Elapsed.TotalMilliseconds;
                PlayersOnline = (int)m[2];
                m_Welcomed = true;
                State = PeerState.ConnectedToMaster;
                Callback("OnConnectedToPhoton");
                break;
            // Every connect ends in the lobby, as PUN does with autoJoinLobby on. Online, this
            // stub never broadcasts OnConnectedToMaster, which PUN raises after connecting when
            // autoJoinLobby is off; here it comes only on entering offline mode.
            case "lobby":
                RoomList = ReadRooms((object[])m[1]);
                PlayersOnline = (int)m[2];
                State = PeerState.JoinedLobby;
                Callback("OnJoinedLobby");
                Callback("OnReceivedRoomListUpdate");
                break;
            case "rooms":
                RoomList = ReadRooms((object[])m[1]);
                PlayersOnline = (int)m[2];
                Callback("OnReceivedRoomListUpdate");
                break;
            case "joined": Joined(m); break;
            case "createFailed": Failed("OnPhotonCreateRoomFailed", m); break;
            case "joinFailed": Failed("OnPhotonJoinRoomFailed", m); break;
            case "randomFailed": Failed("OnPhotonRandomJoinFailed", m); break;
            case "left":
                LeftRoomCleanup();
                State = PeerState.ConnectedToMaster;
                Callback("OnLeftRoom");
                break;
            case "playerJoined": {
                PhotonPlayer p = new PhotonPlayer(this, false, (int)m[1], (string)m[2]);
                Merge(p.customProperties, m[3] as System.Collections.Hashtable);
                Players.Add(p);
                SortPlayers();
                Callback("OnPhotonPlayerConnected", p);
                break;
            }
            case "playerLeft": {
                PhotonPlayer p = GetPlayer((int)m[1]);
                if (p == null || p == LocalPlayer) break;
                PhotonPlayer oldMaster = MasterClient;
                Players.Remove(p);
                if (m_World)
                    foreach (Instance inst in m_Instances.ToArray())
                        if (inst.Creator == p.ID) { m_Instances.Remove(inst); DestroyLocal(inst.Go); }
                Callback("OnPhotonPlayerDisconnected", p);
                if (oldMaster == p && MasterClient != null) Callback("OnMasterClientSwitched", MasterClient);
                break;
            }
            case "roomProps":
                if (CurrentRoom == null) break;
                Merge(CurrentRoom.m_Properties, (Hashtable)m[1]);
                Callback("OnPhotonCustomRoomPropertiesChanged", (Hashtable)m[1]);
                break;
            case "playerProps": {
                PhotonPlayer p = GetPlayer((int)m[1]);
                if (p == null) break;
                Merge(p.customProperties, (Hashtable)m[2]);
                Callback("OnPhotonPlayerPropertiesChanged", p, (Hashtable)m[2]);
                break;
            }
            case "name": {
                PhotonPlayer p = GetPlayer((int)m[1]);
                if (p != null) p.m_Name = (string)m[2];
                break;
            }
            case "rpc":
                if (m_World) ExecuteRpc(FindView((int)m[2]), (int)m[2], (string)m[3], (object[])m[4], GetPlayer((int)m[1]), (double)m[5]);
                break;
            case "inst":
                if (m_World) {
                    GameObject template = Engine.Prefab((string)m[2]);
                    if (template == null) Debug.LogError("Photon: received an instantiation of prefab '" + m[2] + "', which is not known.");
                    else CreateInstance(template, (int)m[1], (Vector3)m[3], (Quaternion)m[4], (int[])m[5], (object[])m[6], (double)m[7]);
                }
                break;
            case "destroy":
                if (m_World) RemoteDestroy((int)m[2], (int[])m[3]);
                break;
            case "ser":
                if (m_World) RemoteSerialize((int)m[1], (int)m[2], (double)m[3], (object[])m[4]);
                break;
            case "owner":
                if (m_World) {
                    PhotonView v = FindView((int)m[2]);
                    if (v != null) v.ownerId = (int)m[3];
                }
                break;
        }
    }

    RoomInfo[] ReadRooms(object[] list) {
        RoomInfo[] rooms = new RoomInfo[list.Length];
        for (int i = 0; i < list.Length; i++) {
            object[] r = (object[])list[i];
            RoomInfo info = new RoomInfo();
            info.m_Name = (string)r[0];
            info.m_PlayerCount = (int)r[1];
            info.m_MaxPlayers = (int)r[2];
            info.m_Open = (bool)r[3];
            info.m_Visible = (bool)r[4];
            Merge(info.m_Properties, (Hashtable)r[5]);
            rooms[i] = info;
        }
        return rooms;
    }

    void Joined(object[] m) {
        Room room = new Room(this, (string)m[1]);
        room.m_Visible = (bool)m[3];
        room.m_Open = (bool)m[4];
        room.m_MaxPlayers = (int)m[5];
        Merge(room.m_Properties, (Hashtable)m[6]);
        room.m_LobbyKeys = (string[])m[7] ?? new string[0];
        LocalPlayer.m_Id = (int)m[2];
        Players.Clear();
        Players.Add(LocalPlayer);
        foreach (object o in (object[])m[8]) {
            object[] p = (object[])o;
            if ((int)p[0] == LocalPlayer.ID) continue;
            PhotonPlayer other = new PhotonPlayer(this, false, (int)p[0], (string)p[1]);
            Merge(other.customProperties, p[2] as System.Collections.Hashtable);
            Players.Add(other);
        }
        SortPlayers();
        CurrentRoom = room;
        RoomList = new RoomInfo[0];
        m_LastViewN = 0;
        State = PeerState.Joined;
        if ((bool)m[9]) Callback("OnCreatedRoom");
        // The room's properties arrive with the join, as a change.
        if (room.m_Properties.Count > 0) Callback("OnPhotonCustomRoomPropertiesChanged", new Hashtable(room.m_Properties));
        Callback("OnJoinedRoom");
    }

    void Failed(string callback, object[] m) {
        Debug.Log("Photon: " + callback + ": " + m[1]);
        State = PeerState.JoinedLobby;
        Callback(callback);
    }

    void SortPlayers() { Players.Sort((a, b) => a.ID.CompareTo(b.ID)); }

    static void Merge(System.Collections.Hashtable target, System.Collections.Hashtable changes) {
        if (changes == null) return;
        foreach (DictionaryEntry e in changes) {
            if (e.Value == null) target.Remove(e.Key);
            else target[e.Key] = e.Value;
        }
    }

    void LeftRoomCleanup() {
        if (m_World) {
            foreach (Instance inst in m_Instances.ToArray()) DestroyLocal(inst.Go);
        }
        m_Instances.Clear();
        CurrentRoom = null;
        LocalPlayer.m_Id = -1;
        Players.Clear();
        Players.Add(LocalPlayer);
    }

    // ------------------------------------------------------------------ rooms

    bool ReadyForRoomOp(string what) {
        if (CurrentRoom != null) { Debug.LogError(what + " failed: already in a room."); return false; }
        if (OfflineMode) return true;
        if (State != PeerState.JoinedLobby && State != PeerState.ConnectedToMaster) {
            Debug.LogError(what + " failed. Client is not on the master server or not yet ready (" + State + "). Wait for OnJoinedLobby or OnConnectedToMaster.");
            return false;
        }
        return true;
    }

    void OfflineRoom(string name, bool created) {
        CurrentRoom = new Room(this, name ?? "offline room");
        LocalPlayer.m_Id = 1;
        Players.Clear();
        Players.Add(LocalPlayer);
        m_LastViewN = 0;
        State = PeerState.Joined;
        if (created) Callback("OnCreatedRoom");
        Callback("OnJoinedRoom");
    }

    public bool CreateRoom(string name, bool visible = true, bool open = true, int maxPlayers = 0, Hashtable customRoomProperties = null, string[] propsToListInLobby = null) {
        if (!ReadyForRoomOp("CreateRoom")) return false;
        if (OfflineMode) {
            OfflineRoom(name, true);
            Merge(CurrentRoom.m_Properties, customRoomProperties);
            CurrentRoom.m_MaxPlayers = maxPlayers;
            return true;
        }
        Send("create", name, visible, open, maxPlayers, customRoomProperties ?? new Hashtable(), propsToListInLobby ?? new string[0], LocalPlayer.name, LocalPlayer.customProperties);
        State = PeerState.Joining;
        return true;
    }

    public bool JoinRoom(string name, bool createIfNotExists = false) {
        if (!ReadyForRoomOp("JoinRoom")) return false;
        if (OfflineMode) { OfflineRoom(name, false); return true; }
        Send("join", name, createIfNotExists, LocalPlayer.name, LocalPlayer.customProperties);
        State = PeerState.Joining;
        return true;
    }

    public bool JoinRandomRoom() {
        if (!ReadyForRoomOp("JoinRandomRoom")) return false;
        if (OfflineMode) { OfflineRoom(null, false); return true; }
        Send("random", LocalPlayer.name, LocalPlayer.customProperties);
        State = PeerState.Joining;
        return true;
    }

    public bool LeaveRoom() {
        if (OfflineMode) {
            if (CurrentRoom == null) return false;
            LeftRoomCleanup();
            State = PeerState.ConnectedToMaster;
            Callback("OnLeftRoom");
            return true;
        }
        if (CurrentRoom == null) { Debug.LogError("LeaveRoom: not in a room."); return false; }
        Send("leave");
        State = PeerState.Leaving;
        return true;
    }

    // ------------------------------------------------------------------ properties

    internal void SetPlayerName(PhotonPlayer p, string value) {
        if (!p.isLocal) { Debug.LogError("Error: Cannot change the name of a remote player!"); return; }
        if (value == null || value == p.m_Name) return;
        p.m_Name = value;
        if (!OfflineMode && m_Welcomed) Send("name", value);
    }

    public void SetPlayerName(string value) { SetPlayerName(LocalPlayer, value); }

    internal void SetPlayerProperties(PhotonPlayer p, Hashtable props) {
        if (props == null) return;
        Merge(p.customProperties, props);
        Callback("OnPhotonPlayerPropertiesChanged", p, props);
        if (OfflineMode || !m_Welcomed) return;
        if (p.isLocal || CurrentRoom != null) Send("playerProps", p.ID, props);
    }

    public void SetPlayerCustomProperties(Hashtable props) { SetPlayerProperties(LocalPlayer, props); }

    /// <summary>Sets properties of another player of the room (the server applies them to that actor).</summary>
    public void SetPlayerCustomProperties(int actorId, Hashtable props) {
        PhotonPlayer p = GetPlayer(actorId);
        if (p == null) { Debug.LogError("SetPlayerCustomProperties: no player " + actorId + " in the room."); return; }
        SetPlayerProperties(p, props);
    }

    internal void SetRoomProperties(Hashtable props) {
        if (props == null || CurrentRoom == null) return;
        Merge(CurrentRoom.m_Properties, props);
        Callback("OnPhotonCustomRoomPropertiesChanged", props);
        if (!OfflineMode) Send("roomProps", props);
    }

    public void SetRoomCustomProperties(Hashtable props) { SetRoomProperties(props); }

    // ------------------------------------------------------------------ RPCs

    internal void ViewRpc(PhotonView view, string method, PhotonTargets target, object[] args) {
        if (view.viewID == 0) { Debug.LogError("Illegal view ID 0 for RPC " + method + " on " + view.gameObject.name); return; }
        Rpc(view.viewID, view, method, target, args);
    }

    /// <summary>An RPC on a view id. PhotonNetwork's peer also runs All, AllBuffered and (when master) MasterClient locally.</summary>
    public void RPC(int viewId, string method, PhotonTargets target, params object[] args) {
        Rpc(viewId, null, method, target, args);
    }

    void Rpc(int viewId, PhotonView view, string method, PhotonTargets target, object[] args) {
        if (args == null) args = new object[0];
        bool local = target == PhotonTargets.All || target == PhotonTargets.AllBuffered || (target == PhotonTargets.MasterClient && IsMasterClient && m_World);
        if (OfflineMode) {
            if (local && m_World) ExecuteRpc(view ?? FindView(viewId), viewId, method, args, LocalPlayer, ServerTime);
            return;
        }
        if (CurrentRoom == null) { Debug.Log("RPC " + method + " not sent: not in a room (" + State + ")."); return; }
        double time = ServerTime;
        if (!(target == PhotonTargets.MasterClient && local)) Send("rpc", viewId, method, (int)target, args, time);
        if (local && m_World) ExecuteRpc(view ?? FindView(viewId), viewId, method, args, LocalPlayer, time);
    }

    /// <summary>The args of every RPC of that name received so far (second clients).</summary>
    public List<object[]> ReceivedRpcs(string method) {
        List<object[]> found = new List<object[]>();
        foreach (object[] m in Received) if ((string)m[0] == "rpc" && (string)m[3] == method) found.Add((object[])m[4]);
        return found;
    }

    internal static PhotonView FindView(int viewId) {
        PhotonView best = null;
        foreach (PhotonView v in UnityEngine.Object.FindObjectsOfType<PhotonView>()) {
            if (v.viewID != viewId) continue;
            if (!v.destroyedByPhotonNetworkOrQuit) return v;
            if (best == null) best = v;
        }
        return best;
    }

    static MethodInfo[] RpcMethods(Type type, string name) {
        string key = type.FullName + "::" + name;
        MethodInfo[] found;
        if (s_RpcMethods.TryGetValue(key, out found)) return found;
        List<MethodInfo> list = new List<MethodInfo>();
        for (Type t = type; t != null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
            foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (m.Name == name && m.IsDefined(typeof(UnityEngine.RPC), true)) list.Add(m);
        found = list.ToArray();
        s_RpcMethods[key] = found;
        return found;
    }

    static object[] MatchArgs(MethodInfo m, object[] args, PhotonMessageInfo info) {
        ParameterInfo[] ps = m.GetParameters();
        int n = ps.Length;
        bool wantsInfo = n > 0 && ps[n - 1].ParameterType == typeof(PhotonMessageInfo);
        if (wantsInfo) n--;
        object[] call = new object[ps.Length];
        if (wantsInfo) call[ps.Length - 1] = info;
        if (n == 1 && ps[0].ParameterType == typeof(object[]) && !(args.Length == 1 && (args[0] == null || args[0] is object[]))) {
            call[0] = args;
            return call;
        }
        if (args.Length != n) return null;
        for (int i = 0; i < n; i++) {
            Type pt = ps[i].ParameterType;
            object a = args[i];
            if (a == null) { if (pt.IsValueType) return null; }
            else if (pt == typeof(Hashtable) && a is System.Collections.Hashtable && !(a is Hashtable)) {
                Hashtable copy = new Hashtable();
                Merge(copy, (System.Collections.Hashtable)a);
                a = copy;
            } else if (!pt.IsInstanceOfType(a)) return null;
            call[i] = a;
        }
        return call;
    }

    void ExecuteRpc(PhotonView view, int viewId, string method, object[] args, PhotonPlayer sender, double time) {
        if (view == null) {
            Debug.Log("Received RPC \"" + method + "\" for view ID " + viewId + " but this PhotonView does not exist! Dropped.");
            return;
        }
        PhotonMessageInfo info = new PhotonMessageInfo(sender, time, view);
        bool found = false;
        foreach (UnityEngine.MonoBehaviour mb in view.gameObject.GetComponents<UnityEngine.MonoBehaviour>()) {
            if (mb == null) continue;
            foreach (MethodInfo m in RpcMethods(mb.GetType(), method)) {
                object[] call = MatchArgs(m, args, info);
                if (call == null) continue;
                found = true;
                Engine.Invoke(mb, m, call);
                break;
            }
        }
        if (!found)
            Debug.LogError("PhotonView with ID " + viewId + " has no method \"" + method + "\" marked with the [RPC] attribute taking " + args.Length + " argument(s).");
    }

    // ------------------------------------------------------------------ instantiation

    /// <summary>PhotonNetwork.Instantiate: makes the object here and on the others (buffered).</summary>
    internal GameObject InstantiateInWorld(string prefabName, Vector3 position, Quaternion rotation, int group, object[] data) {
        if (!OfflineMode && CurrentRoom == null) {
            Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room. Current connectionStateDetailed: " + State);
            return null;
        }
        GameObject template = Engine.Prefab(prefabName);
        if (template == null) {
            Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is known to the engine (Engine.AddPrefab).");
            return null;
        }
        int count = template.GetComponentsInChildren<PhotonView>(true).Length;
        if (count == 0) {
            Debug.LogError("PhotonNetwork.Instantiate() can only instantiate objects with a PhotonView component. This prefab does not have one: " + prefabName);
            return null;
        }
        int[] ids = new int[count];
        for (int i = 0; i < count; i++) ids[i] = AllocateViewID();
        double time = ServerTime;
        if (!OfflineMode) Send("inst", prefabName, position, rotation, group, ids, data, time);
        return CreateInstance(template, LocalPlayer.ID, position, rotation, ids, data, time);
    }

    /// <summary>Sends an instantiation to the others (buffered) without making any object; gives its view ids.</summary>
    public int[] Instantiate(string prefabName, Vector3 position, Quaternion rotation, object[] data = null) {
        if (CurrentRoom == null) { Debug.LogError("Instantiate: not in a room."); return null; }
        GameObject template = Engine.Prefab(prefabName);
        int count = template == null ? 1 : Math.Max(1, template.GetComponentsInChildren<PhotonView>(true).Length);
        int[] ids = new int[count];
        for (int i = 0; i < count; i++) ids[i] = AllocateViewID();
        Send("inst", prefabName, position, rotation, 0, ids, data, ServerTime);
        return ids;
    }

    GameObject CreateInstance(GameObject template, int creator, Vector3 position, Quaternion rotation, int[] ids, object[] data, double time) {
        GameObject go = Engine.Clone(template, position, rotation, clone => {
            PhotonView[] views = clone.GetComponentsInChildren<PhotonView>(true);
            for (int i = 0; i < views.Length; i++) {
                views[i].viewID = i < ids.Length ? ids[i] : 0;
                views[i].instantiationId = ids[0];
                views[i].instantiationData = data;
                views[i].destroyedByPhotonNetworkOrQuit = false;
            }
        });
        if (go == null) return null;
        m_Instances.Add(new Instance { Go = go, Creator = creator, InstId = ids[0], Ids = ids });
        PhotonView first = go.GetComponentInChildren<PhotonView>();
        go.SendMessage("OnPhotonInstantiate", new PhotonMessageInfo(GetPlayer(creator), time, first), SendMessageOptions.DontRequireReceiver);
        return go;
    }

    static void DestroyLocal(GameObject go) {
        if (go == null) return;
        foreach (PhotonView v in go.GetComponentsInChildren<PhotonView>(true)) v.destroyedByPhotonNetworkOrQuit = true;
        UnityEngine.Object.Destroy(go);
    }

    /// <summary>PhotonNetwork.Destroy: allowed for our views or the master client.</summary>
    internal void DestroyInWorld(GameObject go) {
        if (go == null) { Debug.LogError("PhotonNetwork.Destroy: the GameObject is null."); return; }
        PhotonView[] views = go.GetComponentsInChildren<PhotonView>(true);
        if (views.Length == 0) { Debug.LogError("Failed to 'network-remove' GameObject because has no PhotonView components: " + go.name); return; }
        if (!OfflineMode && !views[0].isMine && !IsMasterClient) {
            Debug.LogError("Failed to 'network-remove' GameObject. Client is neither owner nor master client taking over for owner who left: " + views[0]);
            return;
        }
        int instId = views[0].instantiationId;
        Instance inst = m_Instances.Find(i => i.Go == go || (instId != 0 && i.InstId == instId));
        List<int> ids = new List<int>();
        foreach (PhotonView v in views) if (!ids.Contains(v.viewID)) ids.Add(v.viewID);
        if (inst != null) {
            m_Instances.Remove(inst);
            foreach (int id in inst.Ids) if (!ids.Contains(id)) ids.Add(id);
        }
        if (!OfflineMode && CurrentRoom != null) Send("destroy", instId, ids.ToArray());
        DestroyLocal(go);
    }

    /// <summary>Second clients: asks the others to destroy the object of those view ids (the first one is the instantiation id).</summary>
    public void Destroy(params int[] viewIds) {
        if (CurrentRoom == null || viewIds.Length == 0) return;
        Send("destroy", viewIds[0] >= 1000 ? viewIds[0] : 0, viewIds);
    }

    void RemoteDestroy(int instId, int[] ids) {
        Instance inst = instId == 0 ? null : m_Instances.Find(i => i.InstId == instId);
        if (inst != null) { m_Instances.Remove(inst); DestroyLocal(inst.Go); return; }
        foreach (int id in ids) {
            PhotonView v = FindView(id);
            if (v != null) DestroyLocal(v.gameObject);
        }
    }

    internal void SendOwnership(int viewId, int owner) {
        if (!OfflineMode && CurrentRoom != null) Send("owner", viewId, owner);
    }

    public void TransferOwnership(int viewId, int owner) { SendOwnership(viewId, owner); }

    // ------------------------------------------------------------------ serialization

    static MethodInfo SerializeMethod(Type type) {
        string key = "serialize:" + type.FullName;
        MethodInfo[] found;
        if (!s_RpcMethods.TryGetValue(key, out found)) {
            found = new MethodInfo[1];
            for (Type t = type; t != null && t != typeof(UnityEngine.MonoBehaviour) && found[0] == null; t = t.BaseType)
                found[0] = t.GetMethod("OnPhotonSerializeView", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, new[] { typeof(PhotonStream), typeof(PhotonMessageInfo) }, null);
            s_RpcMethods[key] = found;
        }
        return found[0];
    }

    static void CallSerialize(PhotonView view, PhotonStream stream, PhotonMessageInfo info) {
        foreach (UnityEngine.MonoBehaviour mb in view.gameObject.GetComponents<UnityEngine.MonoBehaviour>()) {
            if (mb == null) continue;
            MethodInfo m = SerializeMethod(mb.GetType());
            if (m != null) Engine.Invoke(mb, m, new object[] { stream, info });
        }
    }

    void SerializeViews() {
        if (OfflineMode || CurrentRoom == null || !m_Welcomed) return;
        float now = Time.time;
        if (now < m_LastSerialize) m_LastSerialize = now - SerializeInterval;
        if (now - m_LastSerialize < SerializeInterval) return;
        m_LastSerialize = now;
        // Serializes every owned view with a non-zero ID and calls OnPhotonSerializeView on all
        // components of its GameObject; PUN classic calls only the view's observed component and
        // skips views whose synchronization is Off.
        foreach (PhotonView v in UnityEngine.Object.FindObjectsOfType<PhotonView>()) {
            if (v == null || v.viewID == 0 || v.destroyedByPhotonNetworkOrQuit || !v.isMine) continue;
            PhotonStream stream = new PhotonStream(true, null);
            PhotonMessageInfo info = new PhotonMessageInfo(LocalPlayer, ServerTime, v);
            CallSerialize(v, stream, info);
            if (stream.Count > 0) Send("ser", v.viewID, info.timestamp, stream.ToArray());
        }
    }

    void RemoteSerialize(int sender, int viewId, double time, object[] values) {
        PhotonView v = FindView(viewId);
        if (v == null || v.isMine) return;
        CallSerialize(v, new PhotonStream(false, values), new PhotonMessageInfo(GetPlayer(sender), time, v));
    }

    /// <summary>Second clients: sends one serialize update of a view to the others.</summary>
    public void SendSerialize(int viewId, params object[] values) {
        if (CurrentRoom == null) return;
        Send("ser", viewId, ServerTime, values ?? new object[0]);
    }
}
