// Stand-in for Photon PUN classic's static PhotonNetwork: everything goes to one NetworkingPeer,
// made afresh when the engine resets.
using System;
using System.Collections.Generic;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public static class PhotonNetwork {
    static NetworkingPeer s_Peer = new NetworkingPeer(true);

    static PhotonNetwork() { Engine.Resetting += OnEngineResetting; }

    static void OnEngineResetting() {
        s_Peer.Shutdown();
        s_Peer = new NetworkingPeer(true);
    }

    public static NetworkingPeer networkingPeer { get { return s_Peer; } }

    public static Room room { get { return s_Peer.CurrentRoom; } }
    public static PhotonPlayer player { get { return s_Peer.LocalPlayer; } }
    public static PhotonPlayer masterClient { get { return s_Peer.MasterClient; } }
    public static bool isMasterClient { get { return s_Peer.IsMasterClient; } }
    public static bool inRoom { get { return s_Peer.CurrentRoom != null; } }
    public static PeerState connectionStateDetailed { get { return s_Peer.State; } }
    public static bool connected { get { return s_Peer.IsConnected; } }

    public static bool offlineMode {
        get { return s_Peer.OfflineMode; }
        set { s_Peer.SetOfflineMode(value); }
    }

    public static bool isMessageQueueRunning {
        get { return s_Peer.MessageQueueRunning; }
        set { s_Peer.MessageQueueRunning = value; }
    }

    public static PhotonPlayer[] playerList { get { return s_Peer.Players.ToArray(); } }


    /// <summary>Server time in seconds.</summary>
    public static double time { get { return s_Peer.ServerTime; } }
    public static int countOfPlayers { get { return s_Peer.PlayersOnline; } }
    public static int GetPing() { return s_Peer.Ping; }
    public static RoomInfo[] GetRoomList() { return (RoomInfo[])s_Peer.RoomList.Clone(); }

    public static bool ConnectUsingSettings(string gameVersion) { return s_Peer.Connect(gameVersion); }
    public static void Disconnect() { s_Peer.Disconnect(); }

    public static bool CreateRoom(string roomName) { return s_Peer.CreateRoom(roomName); }
    public static bool CreateRoom(string roomName, bool isVisible, bool isOpen, int maxPlayers, Hashtable customRoomProperties, string[] propsToListInLobby) {
        return s_Peer.CreateRoom(roomName, isVisible, isOpen, maxPlayers, customRoomProperties, propsToListInLobby);
    }
    public static bool JoinRoom(string roomName) { return s_Peer.JoinRoom(roomName, false); }
    public static bool JoinRoom(string roomName, bool createIfNotExists) { return s_Peer.JoinRoom(roomName, createIfNotExists); }
    public static bool JoinRandomRoom() { return s_Peer.JoinRandomRoom(); }
    public static bool LeaveRoom() { return s_Peer.LeaveRoom(); }

    public static int AllocateViewID() { return s_Peer.AllocateViewID(); }

    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, int group) {
        return s_Peer.InstantiateInWorld(prefabName, position, rotation, group, null);
    }

    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, int group, object[] data) {
        return s_Peer.InstantiateInWorld(prefabName, position, rotation, group, data);
    }

    public static void Destroy(GameObject targetGo) { s_Peer.DestroyInWorld(targetGo); }

    /// <summary>Loads a level with the message queue paused.</summary>
    public static void LoadLevel(string levelName) {
        // The queue is running again as soon as Application.LoadLevel returns, which in Unity is
        // before the new level has loaded at the end of the frame; real PUN keeps the queue paused
        // until the level is loaded.
        s_Peer.MessageQueueRunning = false;
        Application.LoadLevel(levelName);
        s_Peer.MessageQueueRunning = true;
    }
}
