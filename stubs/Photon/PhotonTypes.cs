// Stand-in for Photon PUN classic's data types: the states, targets and causes, the ExitGames
// Hashtable, the [RPC] attribute, players, rooms, the serialize stream, message info, PhotonView and
// Photon.MonoBehaviour. They all work through the NetworkingPeer behind PhotonNetwork.
using System;
using System.Collections.Generic;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace UnityEngine {
    /// <summary>Marks a method that PhotonView.RPC may call.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class RPC : Attribute { }
}

namespace ExitGames.Client.Photon {
    /// <summary>Photon's Hashtable: the indexer gives null for a missing key.</summary>
    public class Hashtable : System.Collections.Hashtable {
        public Hashtable() { }
        public Hashtable(int capacity) : base(capacity) { }
        public Hashtable(System.Collections.IDictionary d) : base(d) { }

        public override string ToString() {
            List<string> parts = new List<string>();
            foreach (System.Collections.DictionaryEntry e in this) parts.Add(e.Key + "=" + e.Value);
            return "{" + string.Join(", ", parts.ToArray()) + "}";
        }
    }
}

namespace ExitGames.Client.Photon.Lite {
    /// <summary>The lite layer's event codes (nothing in the scripts reads them).</summary>
    internal static class LiteEventCode {
        public const byte Join = 255, Leave = 254, PropertiesChanged = 253;
    }
}

public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered }

public enum PeerState {
    Uninitialized, PeerCreated, Queued, Authenticated, JoinedLobby, DisconnectingFromMasterserver,
    ConnectingToGameserver, ConnectedToGameserver, Joining, Joined, Leaving, DisconnectingFromGameserver,
    ConnectingToMasterserver, QueuedComingFromGameserver, Disconnecting, Disconnected, ConnectedToMaster,
    ConnectingToNameServer, ConnectedToNameServer, DisconnectingFromNameServer, Authenticating,
    Connecting, Connected
}

public enum DisconnectCause {
    ExceptionOnConnect, SecurityExceptionOnConnect, TimeoutDisconnect, InternalReceiveException,
    DisconnectByServer, DisconnectByServerLogic, DisconnectByServerUserLimit, Exception, MaxCcuReached
}

/// <summary>A player in the current room (or the local player outside any room, ID -1).</summary>
public class PhotonPlayer {
    readonly NetworkingPeer m_Peer;
    internal int m_Id;
    internal string m_Name;
    public readonly bool isLocal;
    public readonly Hashtable customProperties = new Hashtable();

    internal PhotonPlayer(NetworkingPeer peer, bool local, int id, string name) {
        m_Peer = peer;
        isLocal = local;
        m_Id = id;
        m_Name = name ?? string.Empty;
    }

    public int ID { get { return m_Id; } }
    public string name {
        get { return m_Name; }
        set { m_Peer.SetPlayerName(this, value); }
    }
    public bool isMasterClient { get { return m_Peer.MasterClient == this; } }

    /// <summary>Merges into the local copy, calls back at once, and sends to the room.</summary>
    public void SetCustomProperties(Hashtable propertiesToSet) { m_Peer.SetPlayerProperties(this, propertiesToSet); }

    public override string ToString() { return "#" + m_Id.ToString("00") + " '" + m_Name + "'"; }
}

/// <summary>A room as listed in the lobby (only the lobby-listed custom properties).</summary>
public class RoomInfo {
    internal string m_Name;
    internal int m_PlayerCount;
    internal int m_MaxPlayers;
    internal bool m_Open = true;
    internal bool m_Visible = true;
    internal Hashtable m_Properties = new Hashtable();

    public string name { get { return m_Name; } }
    public virtual int playerCount { get { return m_PlayerCount; } }
    public int maxPlayers { get { return m_MaxPlayers; } }
    public bool open { get { return m_Open; } }
    public bool visible { get { return m_Visible; } }
    public Hashtable customProperties { get { return m_Properties; } }

}

/// <summary>The room we are in.</summary>
public class Room : RoomInfo {
    readonly NetworkingPeer m_Peer;
    internal string[] m_LobbyKeys = new string[0];

    internal Room(NetworkingPeer peer, string name) { m_Peer = peer; m_Name = name; }

    public override int playerCount { get { return m_Peer.Players.Count; } }
    public string[] propertiesListedInLobby { get { return m_LobbyKeys; } }

    /// <summary>Merges into the local copy, calls back at once, and sends to the room.</summary>
    public void SetCustomProperties(Hashtable propertiesToSet) { m_Peer.SetRoomProperties(propertiesToSet); }
}

/// <summary>The values one OnPhotonSerializeView pass writes or reads, in order.</summary>
public class PhotonStream {
    readonly bool m_Write;
    readonly List<object> m_Data;
    int m_Read;

    public PhotonStream(bool write, object[] incoming) {
        m_Write = write;
        m_Data = incoming == null ? new List<object>() : new List<object>(incoming);
    }

    public bool isWriting { get { return m_Write; } }
    public bool isReading { get { return !m_Write; } }
    public int Count { get { return m_Data.Count; } }

    public void SendNext(object obj) {
        if (!m_Write) { Debug.LogError("Error: you cannot write/send to this stream as it's reading."); return; }
        m_Data.Add(obj);
    }

    public object ReceiveNext() {
        if (m_Write) { Debug.LogError("Error: you cannot read this stream that you are writing!"); return null; }
        if (m_Read >= m_Data.Count) { Debug.LogError("Error: PhotonStream has no more values to read."); return null; }
        return m_Data[m_Read++];
    }

    public object[] ToArray() { return m_Data.ToArray(); }
}

/// <summary>Who sent an RPC or serialize message, when (PhotonNetwork.time of the sender), and for which view.</summary>
public class PhotonMessageInfo {
    public readonly PhotonPlayer sender;
    public readonly double timestamp;
    public readonly PhotonView photonView;

    public PhotonMessageInfo(PhotonPlayer sender, double timestamp, PhotonView view) {
        this.sender = sender;
        this.timestamp = timestamp;
        photonView = view;
    }

}

/// <summary>
/// Network identity of a GameObject. View ids are actor * 1000 + n; below 1000 a scene view that
/// belongs to the master client.
/// </summary>
public class PhotonView : UnityEngine.MonoBehaviour {
    int m_ViewId;
    public int ownerId;
    public int instantiationId;
    public object[] instantiationData;
    public bool destroyedByPhotonNetworkOrQuit;

    public int viewID {
        get { return m_ViewId; }
        set { m_ViewId = value; ownerId = value / 1000; }
    }

    public bool isSceneView { get { return m_ViewId / 1000 == 0; } }

    public PhotonPlayer owner {
        get {
            NetworkingPeer peer = PhotonNetwork.networkingPeer;
            if (peer.OfflineMode) return peer.LocalPlayer;
            return ownerId == 0 ? peer.MasterClient : peer.GetPlayer(ownerId);
        }
    }

    public bool isMine {
        get {
            NetworkingPeer peer = PhotonNetwork.networkingPeer;
            if (peer.OfflineMode) return true;
            if (ownerId == 0) return peer.IsMasterClient;
            return peer.CurrentRoom != null && ownerId == peer.LocalPlayer.ID;
        }
    }

    public void RPC(string methodName, PhotonTargets target, params object[] parameters) {
        PhotonNetwork.networkingPeer.ViewRpc(this, methodName, target, parameters);
    }

    /// <summary>Sets the owner explicitly and tells the others.</summary>
    public void TransferOwnership(int newOwnerId) {
        ownerId = newOwnerId;
        PhotonNetwork.networkingPeer.SendOwnership(m_ViewId, newOwnerId);
    }

    public static PhotonView Find(int viewID) { return NetworkingPeer.FindView(viewID); }

}

namespace Photon {
    /// <summary>A MonoBehaviour with the photonView of its GameObject.</summary>
    public class MonoBehaviour : UnityEngine.MonoBehaviour {
        [NonSerialized] PhotonView m_CachedView;

        public PhotonView photonView {
            get {
                if (m_CachedView == null || m_CachedView.gameObject != gameObject) m_CachedView = GetComponent<PhotonView>();
                return m_CachedView;
            }
        }
    }
}
