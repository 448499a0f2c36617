// Stand-in for the Photon game server (master and game server in one): a loopback TCP server with a
// lobby per game version, rooms with their players and properties, the buffered events (RPCs and
// instantiations) replayed to later joiners, relaying, ping, players online and server time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Stubs {
    /// <summary>
    /// Runs one accept thread and one reader thread per client, and handles every decoded frame
    /// under the single m_Gate lock, so only one thread at a time changes room, player and cache
    /// state. A client must send hello first, because that sets its version; until it does, the
    /// server ignores its other operations. Enter and Leave keep each room's player list, actor
    /// numbers and buffered-event cache in step. Both then push a fresh room list to every client
    /// of that version still in the lobby.
    /// </summary>
    public class GameServer : IDisposable {
        class Client {
            public TcpClient Tcp;
            public Stream Stream;
            public string Version;
            public string Name = string.Empty;
            public Hashtable Props = new Hashtable();
            public ServerRoom Room;
            public int ActorId = -1;
            public bool Dead;
        }

        class ServerRoom {
            public string Name, Version;
            public bool Visible = true, Open = true;
            public int MaxPlayers;
            public Hashtable Props = new Hashtable();
            public string[] LobbyKeys = new string[0];
            public readonly List<Client> Players = new List<Client>();
            public int NextActor = 1;
            public readonly List<Cached> Cache = new List<Cached>();
        }

        class Cached { public int Actor, ViewId, InstId; public int[] ViewIds; public object[] Msg; }

        readonly object m_Gate = new object();
        readonly List<Client> m_Clients = new List<Client>();
        readonly List<ServerRoom> m_Rooms = new List<ServerRoom>();
        readonly Stopwatch m_Clock = Stopwatch.StartNew();
        readonly int m_RequestedPort;
        TcpListener m_Listener;
        bool m_Stopped;

        public GameServer(int port = 0) { m_RequestedPort = port; }

        public int Port { get; private set; }

        public int ClientCount { get { lock (m_Gate) return m_Clients.Count; } }


        public void Start() {
            // Listens on TCP only, and only on loopback, while Photon's own servers also take UDP,
            // which PUN clients use on port 5055 by default.
            m_Listener = new TcpListener(IPAddress.Loopback, m_RequestedPort);
            m_Listener.Start();
            Port = ((IPEndPoint)m_Listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true, Name = "GameServer accept" }.Start();
        }

        public void Stop() {
            lock (m_Gate) {
                if (m_Stopped) return;
                m_Stopped = true;
                foreach (Client c in m_Clients) { c.Dead = true; try { c.Tcp.Close(); } catch (Exception) { } }
                m_Clients.Clear();
                m_Rooms.Clear();
            }
            try { m_Listener.Stop(); } catch (Exception) { }
        }

        public void Dispose() { Stop(); }

        double Now { get { return m_Clock.Elapsed.TotalMilliseconds; } }

        void AcceptLoop() {
            while (true) {
                TcpClient tcp;
                try { tcp = m_Listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                tcp.NoDelay = true;
                tcp.SendTimeout = 5000;
                Client c = new Client { Tcp = tcp, Stream = tcp.GetStream() };
                lock (m_Gate) {
                    if (m_Stopped) { tcp.Close(); return; }
                    m_Clients.Add(c);
                }
                new Thread(() => ReadLoop(c)) { IsBackground = true, Name = "GameServer client" }.Start();
            }
        }

        void ReadLoop(Client c) {
            try {
                while (true) {
                    object[] msg = PhotonWire.ReadFrame(c.Stream);
                    if (msg == null) break;
                    lock (m_Gate) {
                        if (c.Dead) break;
                        Handle(c, msg);
                    }
                }
            } catch (Exception) { }
            lock (m_Gate) {
                c.Dead = true;
                try { c.Tcp.Close(); } catch (Exception) { }
                if (m_Clients.Remove(c)) Leave(c, false);
            }
        }

        void Send(Client c, params object[] msg) {
            if (c.Dead) return;
            try {
                byte[] frame = PhotonWire.Frame(msg);
                c.Stream.Write(frame, 0, frame.Length);
            } catch (Exception) {
                c.Dead = true;
                try { c.Tcp.Close(); } catch (Exception) { }
            }
        }

        void SendOthers(Client c, object[] msg) {
            foreach (Client o in c.Room.Players.ToArray()) if (o != c) Send(o, msg);
        }

        int Online(string version) {
            int n = 0;
            foreach (Client c in m_Clients) if (c.Version != null && c.Version == version) n++;
            return n;
        }

        ServerRoom FindRoom(string version, string name) {
            foreach (ServerRoom r in m_Rooms) if (r.Version == version && r.Name == name) return r;
            return null;
        }

        object[] RoomList(string version) {
            List<object> list = new List<object>();
            foreach (ServerRoom r in m_Rooms) {
                if (r.Version != version || !r.Visible) continue;
                Hashtable listed = new Hashtable();
                foreach (string k in r.LobbyKeys) if (k != null && r.Props.ContainsKey(k)) listed[k] = r.Props[k];
                list.Add(new object[] { r.Name, r.Players.Count, r.MaxPlayers, r.Open, r.Visible, listed });
            }
            return list.ToArray();
        }

        void LobbyUpdate(string version) {
            object[] list = RoomList(version);
            int online = Online(version);
            foreach (Client c in m_Clients.ToArray())
                if (c.Version == version && c.Room == null) Send(c, "rooms", list, online);
        }

        static void Merge(Hashtable target, object changes) {
            Hashtable h = changes as Hashtable;
            if (h == null) return;
            foreach (DictionaryEntry e in h) {
                if (e.Value == null) target.Remove(e.Key);
                else target[e.Key] = e.Value;
            }
        }

        static Client Master(ServerRoom r) {
            Client m = null;
            foreach (Client c in r.Players) if (m == null || c.ActorId < m.ActorId) m = c;
            return m;
        }

        void Handle(Client c, object[] m) {
            string op = (string)m[0];
            if (op == "hello") {
                c.Version = m[1] as string ?? string.Empty;
                c.Name = m[2] as string ?? string.Empty;
                Send(c, "welcome", Now, Online(c.Version));
                Send(c, "lobby", RoomList(c.Version), Online(c.Version));
                return;
            }
            if (c.Version == null) return;
            ServerRoom room = c.Room;
            switch (op) {
                case "ping":
                    Send(c, "pong", m[1], Now, Online(c.Version));
                    break;
                case "create": {
                    if (room != null) { Send(c, "createFailed", "Already in a room."); break; }
                    string name = m[1] as string;
                    if (string.IsNullOrEmpty(name)) name = Guid.NewGuid().ToString();
                    if (FindRoom(c.Version, name) != null) { Send(c, "createFailed", "A game with the specified id already exist."); break; }
                    ServerRoom r = new ServerRoom { Name = name, Version = c.Version, Visible = (bool)m[2], Open = (bool)m[3], MaxPlayers = (int)m[4] };
                    Merge(r.Props, m[5]);
                    r.LobbyKeys = m[6] as string[] ?? new string[0];
                    m_Rooms.Add(r);
                    Enter(c, r, m[7], m[8], true);
                    break;
                }
                case "join": {
                    if (room != null) { Send(c, "joinFailed", "Already in a room."); break; }
                    string name = m[1] as string;
                    ServerRoom r = name == null ? null : FindRoom(c.Version, name);
                    if (r == null) {
                        if ((bool)m[2] && !string.IsNullOrEmpty(name)) {
                            r = new ServerRoom { Name = name, Version = c.Version };
                            m_Rooms.Add(r);
                            Enter(c, r, m[3], m[4], true);
                        } else Send(c, "joinFailed", "Game does not exist.");
                    } else if (!r.Open) Send(c, "joinFailed", "Game closed.");
                    else if (r.MaxPlayers > 0 && r.Players.Count >= r.MaxPlayers) Send(c, "joinFailed", "Game full.");
                    else Enter(c, r, m[3], m[4], false);
                    break;
                }
                case "random": {
                    if (room != null) { Send(c, "randomFailed", "Already in a room."); break; }
                    ServerRoom found = null;
                    foreach (ServerRoom r in m_Rooms)
                        if (r.Version == c.Version && r.Visible && r.Open && (r.MaxPlayers <= 0 || r.Players.Count < r.MaxPlayers)) { found = r; break; }
                    if (found == null) Send(c, "randomFailed", "No match found.");
                    else Enter(c, found, m[1], m[2], false);
                    break;
                }
                case "leave":
                    Leave(c, true);
                    break;
                case "name":
                    c.Name = m[1] as string ?? string.Empty;
                    if (room != null) SendOthers(c, new object[] { "name", c.ActorId, c.Name });
                    break;
                case "playerProps": {
                    Client target = c;
                    int actor = (int)m[1];
                    if (room != null && actor > 0 && actor != c.ActorId) {
                        target = null;
                        foreach (Client p in room.Players) if (p.ActorId == actor) target = p;
                    }
                    if (target == null) break;
                    Merge(target.Props, m[2]);
                    if (room != null) SendOthers(c, new object[] { "playerProps", target.ActorId, m[2] });
                    break;
                }
                case "roomProps":
                    if (room == null) break;
                    Merge(room.Props, m[1]);
                    SendOthers(c, new object[] { "roomProps", m[1], c.ActorId });
                    LobbyUpdate(room.Version);
                    break;
                case "rpc": {
                    if (room == null) break;
                    object[] ev = { "rpc", c.ActorId, m[1], m[2], m[4], m[5] };
                    PhotonTargets target = (PhotonTargets)(int)m[3];
                    if (target == PhotonTargets.MasterClient) {
                        Client master = Master(room);
                        if (master != null) Send(master, ev);
                        break;
                    }
                    SendOthers(c, ev);
                    if (target == PhotonTargets.AllBuffered || target == PhotonTargets.OthersBuffered)
                        room.Cache.Add(new Cached { Actor = c.ActorId, ViewId = (int)m[1], Msg = ev });
                    break;
                }
                case "inst": {
                    if (room == null) break;
                    int[] ids = (int[])m[5];
                    object[] ev = { "inst", c.ActorId, m[1], m[2], m[3], ids, m[6], m[7] };
                    SendOthers(c, ev);
                    room.Cache.Add(new Cached { Actor = c.ActorId, InstId = ids.Length > 0 ? ids[0] : 0, ViewIds = ids, Msg = ev });
                    break;
                }
                case "destroy": {
                    if (room == null) break;
                    int instId = (int)m[1];
                    List<int> ids = new List<int>((int[])m[2]);
                    object[] ev = { "destroy", c.ActorId, instId, ids.ToArray() };
                    SendOthers(c, ev);
                    foreach (Cached e in room.Cache)
                        if (e.ViewIds != null && ((instId != 0 && e.InstId == instId) || Array.Exists(e.ViewIds, ids.Contains)))
                            foreach (int id in e.ViewIds) if (!ids.Contains(id)) ids.Add(id);
                    room.Cache.RemoveAll(e => (e.ViewIds != null && ((instId != 0 && e.InstId == instId) || Array.Exists(e.ViewIds, ids.Contains)))
                        || (e.ViewIds == null && e.ViewId != 0 && ids.Contains(e.ViewId)));
                    // A destroyed scene object stays destroyed for later joiners.
                    if (instId == 0) room.Cache.Add(new Cached { Actor = 0, Msg = ev });
                    break;
                }
                case "ser":
                    if (room != null) SendOthers(c, new object[] { "ser", c.ActorId, m[1], m[2], m[3] });
                    break;
                case "owner":
                    if (room != null) SendOthers(c, new object[] { "owner", c.ActorId, m[1], m[2] });
                    break;
            }
        }

        void Enter(Client c, ServerRoom r, object playerName, object props, bool created) {
            if (playerName is string) c.Name = (string)playerName;
            if (props is Hashtable) { c.Props = new Hashtable(); Merge(c.Props, props); }
            c.Room = r;
            c.ActorId = r.NextActor++;
            r.Players.Add(c);
            List<object> players = new List<object>();
            foreach (Client p in r.Players) players.Add(new object[] { p.ActorId, p.Name, p.Props });
            Send(c, "joined", r.Name, c.ActorId, r.Visible, r.Open, r.MaxPlayers, r.Props, r.LobbyKeys, players.ToArray(), created);
            SendOthers(c, new object[] { "playerJoined", c.ActorId, c.Name, c.Props });
            foreach (Cached e in r.Cache.ToArray()) Send(c, e.Msg);
            LobbyUpdate(r.Version);
        }

        void Leave(Client c, bool notify) {
            ServerRoom r = c.Room;
            if (r == null) return;
            int actor = c.ActorId;
            r.Players.Remove(c);
            c.Room = null;
            c.ActorId = -1;
            List<int> views = new List<int>();
            foreach (Cached e in r.Cache) if (e.Actor == actor && e.ViewIds != null) views.AddRange(e.ViewIds);
            r.Cache.RemoveAll(e => e.Actor == actor || (e.ViewIds == null && views.Contains(e.ViewId)));
            foreach (Client o in r.Players.ToArray()) Send(o, "playerLeft", actor);
            if (r.Players.Count == 0) m_Rooms.Remove(r);
            if (notify) {
                Send(c, "left");
                Send(c, "lobby", RoomList(c.Version), Online(c.Version));
            }
            LobbyUpdate(r.Version);
        }
    }
}
