using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from a fresh engine world and data folder, with the game-server and web
/// stand-ins on free loopback ports shared by the whole run.
/// </summary>
public abstract class World : IDisposable
{
    static Stubs.GameServer s_Server;
    static Stubs.WebServer s_Web;
    protected static string LogFile;
    readonly string m_Data;
    readonly List<NetworkingPeer> m_Peers = new List<NetworkingPeer>();

    protected World()
    {
        if (s_Server == null)
        {
            s_Server = new Stubs.GameServer(0);
            s_Server.Start();
            s_Web = new Stubs.WebServer(0);
            s_Web.Start();
            LogFile = s_Web.LogFile = Path.Combine(Path.GetTempPath(), "buglog-" + Guid.NewGuid().ToString("N") + ".txt");
            Environment.SetEnvironmentVariable("PHOTON_SERVER", "127.0.0.1:" + s_Server.Port);
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + s_Web.Port);
        }
        m_Data = Path.Combine(Path.GetTempPath(), "unitydata-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("UNITY_DATA", m_Data);
        Engine.Reset();
        Everyplay.Metadata.Clear();
    }

    public void Dispose()
    {
        foreach (NetworkingPeer p in m_Peers) p.Disconnect();
        Engine.Reset();
        if (Directory.Exists(m_Data)) Directory.Delete(m_Data, true);
    }

    /// <summary>A second client in the lobby of that game version; it disconnects when the test ends.</summary>
    protected NetworkingPeer Connect(string version = "1.20", string name = "Other")
    {
        NetworkingPeer p = new NetworkingPeer();
        m_Peers.Add(p);
        p.Connect(version, name);
        Until(() => p.State == PeerState.JoinedLobby);
        return p;
    }

    /// <summary>Runs frames of 20 ms, in real time, until the condition holds; fails after the timeout.</summary>
    protected static void Until(Func<bool> condition, float timeout = 10f)
    {
        DateTime end = DateTime.Now.AddSeconds(timeout);
        while (!condition())
        {
            Assert.True(DateTime.Now < end, "timed out");
            Thread.Sleep(5);
            Engine.Frame(0.02f);
        }
    }

    /// <summary>Runs game time forward in frames of 20 ms.</summary>
    protected static void Frames(float seconds)
    {
        for (float t = 0; t < seconds; t += 0.02f) Engine.Frame(0.02f);
    }

    /// <summary>A left mouse press and release at a screen point, a frame each.</summary>
    protected static void Press(Vector3 at)
    {
        Input.SetMouse(at, true); Frames(0.02f);
        Input.SetMouse(at, false); Frames(0.02f);
    }

    /// <summary>Starts the game as the host does: the menu scene, then the staging scene, in the lobby.</summary>
    protected static photon_mainmenu StartGame()
    {
        Game.Build();
        Application.LoadLevel(Game.MenuScene);
        Until(() => Application.loadedLevelName == Game.StagingScene && PhotonNetwork.connectionStateDetailed == PeerState.JoinedLobby);
        return photon_mainmenu.Instance;
    }

    /// <summary>Creates a room for the town level and waits until the level is loaded and the kill target set.</summary>
    protected static photon_mainmenu EnterLevel()
    {
        photon_mainmenu menu = StartGame();
        menu.AttemptCreateRoom0();
        Until(() => Application.loadedLevelName == Game.LevelScene && PhotonNetwork.room.customProperties["MaxKills"] != null);
        return menu;
    }

    /// <summary>A GameObject built inactive, so fields can be set before Awake; Activate wakes it.</summary>
    protected static GameObject Inactive(string name)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        return go;
    }
}
