/*
 * xUnit tests that drive the main menu through helpers of the World base class. StartGame or
 * EnterLevel brings the game to a point, Until waits for a condition, Frames advances time, and
 * GUI types text, clicks and records what was drawn. Second clients from Connect fill or watch the
 * lobby. Each test checks both what the UI shows and the Photon state that results.
 */
using System;
using UnityEngine;
using Xunit;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>Jobs 1 to 5: connect, player name, rooms, the room list and entering the level.</summary>
public class LobbyTests : World
{
    [Fact]
    public void Connect_AfterTheProbe_ShowsPlayersOnlineAndPing()
    {
        photon_mainmenu menu = StartGame();
        // The label is first awaited by its prefix only, so the stricter format with the player
        // count and ping is checked once it has been written.
        Until(() => menu.m_OnlinePlayers.text.StartsWith("PLAYERS ONLINE"));
        Assert.Matches(@"^PLAYERS ONLINE \d+ - SERVER PING \d+$", menu.m_OnlinePlayers.text);
        Assert.Equal(Color.green, menu.m_OnlinePlayers.color);
    }

    [Fact]
    public void Connect_ProbeFails_StaysOfflineAndRetries()
    {
        string proxy = Environment.GetEnvironmentVariable("http_proxy");
        // The old value is kept in proxy so that finally can restore it even when an assertion
        // throws. Pointing http_proxy at port 1 on loopback is meant to make the menu's
        // connectivity probe fail.
        Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:1");
        try
        {
            Game.Build();
            Application.LoadLevel(Game.MenuScene);
            photon_mainmenu menu = photon_mainmenu.Instance;
            // A short retry interval lets the retry after the proxy is restored happen within the
            // waits below.
            menu.m_RetryTime = 0.5f;
            Until(() => Application.loadedLevelName == Game.StagingScene);
            Frames(1f);
            Assert.False(menu.m_HasInternet);
            Assert.Equal(PeerState.PeerCreated, PhotonNetwork.connectionStateDetailed);
            // Restoring the proxy before the last wait is what lets the next retry reach the
            // lobby, which is the second half of the test.
            Environment.SetEnvironmentVariable("http_proxy", proxy);
            Until(() => PhotonNetwork.connectionStateDetailed == PeerState.JoinedLobby);
        }
        finally { Environment.SetEnvironmentVariable("http_proxy", proxy); }
    }

    [Fact]
    public void PlayerName_FieldDropsSpacesCutsAndSaves()
    {
        StartGame();
        block3d_PlayerName field = UnityEngine.Object.FindObjectOfType<block3d_PlayerName>();
        // With a limit of 10, "Bob the Builder" loses its spaces to become "BobtheBuilder" (13
        // characters) and is cut to "BobtheBuil".
        field.m_NameLimit = 10;
        GUI.Type("Bob the Builder");
        Frames(0.04f);
        Assert.Equal("BobtheBuil", PhotonNetwork.player.name);
        Assert.Equal("BobtheBuil", PlayerPrefs.GetString("PlayerName"));

        // Only spaces leaves an empty name once spaces are dropped, so the test expects a
        // generated Player name with digits instead.
        GUI.Type("   ");
        Frames(0.04f);
        Assert.Matches(@"^Player\d+$", PhotonNetwork.player.name);
    }

    [Fact]
    public void PlayerName_KeptAcrossRuns()
    {
        StartGame();
        string first = PhotonNetwork.player.name;
        Assert.Equal(first, PlayerPrefs.GetString("PlayerName"));
        // The test relies on the saved PlayerName outliving Engine.Reset, so the second start
        // reads the name chosen by the first.
        Engine.Reset();
        StartGame();
        Assert.Equal(first, PhotonNetwork.player.name);
    }

    [Fact]
    public void CreateRoom_ListsSceneAndModeInTheLobby()
    {
        photon_mainmenu menu = StartGame();
        // The second client stays in the lobby and is used only to read the room list the server
        // publishes.
        NetworkingPeer other = Connect();
        menu.AttemptCreateRoom0();
        Until(() => other.RoomList.Length == 1);
        RoomInfo room = other.RoomList[0];
        Assert.Matches(@"^Town \d+$", room.name);
        Assert.Equal(8, room.maxPlayers);
        Assert.Equal("level_town", room.customProperties["SceneName"]);
        Assert.Equal("DM", room.customProperties["GameMode"]);
    }

    [Fact]
    public void CreateRoom_NameTaken_TriesAgain()
    {
        photon_mainmenu menu = StartGame();
        NetworkingPeer other = Connect();
        // The taken name uses System.Random with seed 7 and the Unity seed is also set to 7, so
        // the menu's picks repeat on every run. The assertions only require some other Town name.
        string taken = "Town " + new System.Random(7).Next(0, 999);
        other.CreateRoom(taken);
        Until(() => other.InRoom);
        UnityEngine.Random.seed = 7;
        menu.AttemptCreateRoom0();
        Until(() => PhotonNetwork.room != null);
        Assert.NotEqual(taken, PhotonNetwork.room.name);
        Assert.StartsWith("Town ", PhotonNetwork.room.name);
    }

    [Fact]
    public void JoinRandom_NoRoomOpen_CreatesOne()
    {
        photon_mainmenu menu = StartGame();
        // With no room open, the random join fails and the menu creates a room instead, which
        // makes this client master.
        menu.AttemptJoinRandom();
        Until(() => Application.loadedLevelName == Game.LevelScene);
        Assert.Equal("level_town", PhotonNetwork.room.customProperties["SceneName"]);
        Assert.True(PhotonNetwork.isMasterClient);
    }

    [Fact]
    public void RoomList_ShowsOpenRoomsOfTheScene_AndJoins()
    {
        StartGame();
        Frames(0.1f);
        Assert.Contains("No rooms available...", GUI.Drawn);

        NetworkingPeer other = Connect();
        Hashtable props = new Hashtable { { "SceneName", "level_town" }, { "GameMode", "DM" }, { "MaxKills", 7 } };
        other.CreateRoom("Town 1", true, true, 8, props, new[] { "SceneName", "GameMode" });
        // Town 2 allows one player and its creator is already inside, so it is full and must not
        // appear in the drawn list.
        NetworkingPeer full = Connect("1.20", "Full");
        full.CreateRoom("Town 2", true, true, 1, new Hashtable { { "SceneName", "level_town" }, { "GameMode", "DM" } }, new[] { "SceneName", "GameMode" });
        Until(() => GUI.Drawn.Contains("[DM] Town 1"));
        Assert.Contains("1/8", GUI.Drawn);
        Assert.DoesNotContain("[DM] Town 2", GUI.Drawn);

        GUI.Click("Join Room");
        Until(() => Application.loadedLevelName == Game.LevelScene);
        // The extra client is disconnected once the join is done, so it takes no further part.
        full.Disconnect();
        Assert.Equal("Town 1", PhotonNetwork.room.name);
        Assert.False(PhotonNetwork.isMasterClient);
        // MaxKills 7 is not among Town 1's lobby-visible keys, so the "First to 7" title shows the
        // joiner read it from the room after joining.
        Assert.Equal("Town 1 - First to 7 Wins", photon_mainmenu.Instance.m_txtKilledBy.text);
    }

    [Fact]
    public void EnterLevel_MasterSetsKillTargetFromPrefs()
    {
        // The saved target for level 0 is set before entering, so the master copies it into the
        // room's MaxKills.
        PlayerPrefs.SetInt("level_0_MpMaxKills", 5);
        photon_mainmenu menu = EnterLevel();
        Assert.Equal(5, PhotonNetwork.room.customProperties["MaxKills"]);
        Assert.Equal(PhotonNetwork.room.name + " - First to 5 Wins", menu.m_txtKilledBy.text);
        // Objects named SinglePlayerEnemies must be gone once the multiplayer level is entered.
        Assert.Null(Array.Find(UnityEngine.Object.FindObjectsOfType<GameObject>(), g => g.name == "SinglePlayerEnemies"));
        Assert.Equal(0, PhotonNetwork.player.customProperties["Kills"]);
    }

    [Fact]
    public void EnterLevel_NoSavedTarget_Uses16()
    {
        EnterLevel();
        // When no level_0_MpMaxKills value is saved, the room gets a MaxKills of 16.
        Assert.Equal(16, PhotonNetwork.room.customProperties["MaxKills"]);
    }
}
