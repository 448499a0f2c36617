/*
 * Runs a multiplayer level through xUnit tests, with the local client in a room and a second
 * NetworkingPeer from Join acting as the other player. Each test sets up state in one of three
 * ways: menu handlers, RPCs sent from the second peer, or custom properties such as Kills, Deaths
 * and their _Buffer twins. It then waits with Until or Frames and checks scene objects, HUD text,
 * chat and property values. Mine and Active find the local player's hit component and named scene
 * objects. Join waits until the second player's properties are visible locally, so later reads see
 * them.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Object = UnityEngine.Object;

/// <summary>Jobs 6 to 9, 11 and 12: spawn, damage and kills, round win, leave, scoreboard and chat.</summary>
public class RoundTests : World
{
    /// <summary>
    /// Adds a second player to the current room with zeroed Kills and Deaths, the requested
    /// Kills_Buffer and a Deaths_Buffer of 1. Because of Join(3), the scoreboard test expects
    /// 'Kills: 3' and 'Deaths: 1' for Other, so the scoreboard shows these buffer values.
    /// </summary>
    NetworkingPeer Join(int kills = 0)
    {
        NetworkingPeer other = Connect();
        other.JoinRoom(PhotonNetwork.room.name);
        // Both checks are needed: the peer's own InRoom flag, and the local player list reaching
        // two, so that index 1 below exists.
        Until(() => other.InRoom && PhotonNetwork.playerList.Length == 2);
        other.SetPlayerCustomProperties(new Hashtable { { "Kills", 0 }, { "Deaths", 0 }, { "Kills_Buffer", kills }, { "Deaths_Buffer", 1 } });
        // Waits for the local copy of the second player's properties, since property updates
        // arrive asynchronously and an earlier read of playerList[1] could see null.
        Until(() => PhotonNetwork.playerList[1].customProperties["Deaths_Buffer"] != null);
        return other;
    }

    static brasania_PhotonHit Mine()
    {
        // Gives null when no locally owned player exists; the round-win test relies on this to
        // check that the player was removed.
        return Object.FindObjectsOfType<brasania_PhotonHit>().FirstOrDefault(h => h.photonView.isMine);
    }

    static GameObject Active(string name)
    {
        // Unity's FindObjectsOfType returns only active objects, so tests fetch RoomCam while it
        // is on and keep the reference to check it after it is switched off.
        return Object.FindObjectsOfType<GameObject>().FirstOrDefault(g => g.name == name);
    }

    [Fact]
    public void Spawn_TapGo_PlacesPlayerAtSpawnPointAndRoomCamOff()
    {
        photon_mainmenu menu = EnterLevel();
        Frames(0.1f);
        GameObject roomCam = Active("RoomCam");
        Assert.True(roomCam.activeSelf);
        // Presses the mouse at the centre of the Go button's screen rect for 0.04 s, then releases
        // it, so spawning goes through real input rather than OnBtnGo_Clicked.
        Rect r = Active("btnGo").GetComponent<GUITexture>().GetScreenRect();
        Input.SetMouse(new Vector3(r.x + r.width / 2, r.y + r.height / 2, 0), true);
        Frames(0.04f);
        Input.SetMouse(Vector3.zero, false);
        brasania_PhotonHit me = Mine();
        Assert.NotNull(me);
        // The spawned object is expected to take the local player's name.
        Assert.Equal(PhotonNetwork.player.name, me.name);
        Assert.Contains(me.transform.position, Game.SpawnPoints);
        Assert.False(roomCam.activeSelf);
    }

    [Fact]
    public void Spawn_PointTaken_UsesAFreeOne()
    {
        photon_mainmenu menu = EnterLevel();
        Frames(0.1f);
        // Seed 3 fixes this Range(0, 2) draw. Seeding 3 again before the click replays the same
        // draw in the spawn code, if its first draw is also Range(0, 2), so the point blocked here
        // is the one it tries first.
        UnityEngine.Random.seed = 3;
        int first = UnityEngine.Random.Range(0, 2);
        GameObject enemy = new GameObject("enemy");
        enemy.tag = "Enemy";
        enemy.AddComponent<BoxCollider>();
        // A collider tagged Enemy 2 units off the chosen point; the test expects this to count the
        // point as taken.
        enemy.transform.position = Game.SpawnPoints[first] + new Vector3(2, 0, 0);
        UnityEngine.Random.seed = 3;
        menu.OnBtnGo_Clicked();
        Assert.Equal(Game.SpawnPoints[1 - first], Mine().transform.position);

        // Both points taken: Go still places a player on one of them.
        menu.OnBtnGo_Clicked();
        // Two locally owned players are expected on spawn points: the one from the first click and
        // the new one.
        Assert.Equal(2, Object.FindObjectsOfType<brasania_PhotonHit>().Count(h => h.photonView.isMine && Game.SpawnPoints.Contains(h.transform.position)));
    }

    [Fact]
    public void Damage_OtherKillsMe_CountsDeathAndKill()
    {
        photon_mainmenu menu = EnterLevel();
        NetworkingPeer other = Join();
        GameObject roomCam = Active("RoomCam");
        menu.OnBtnGo_Clicked();
        brasania_PhotonHit me = Mine();
        // The ragdoll is grabbed before death, because afterwards the player and Mine() are gone;
        // it is then expected to be detached and shown.
        GameObject ragdoll = me.m_pfbRagDoll;
        // The attacker id is the second peer's player id, which later yields the 'Killed by Other'
        // text and the kill credited to that peer.
        other.RPC(me.photonView.viewID, "RPC_DoDamage", PhotonTargets.All, 4f, other.LocalPlayer.ID);
        // 4 damage is expected to leave 6 hp, so the next 6 damage reaches zero and destroys the
        // component, which Until(me == null) detects.
        Until(() => me.m_Currenthp == 6f);
        other.RPC(me.photonView.viewID, "RPC_DoDamage", PhotonTargets.All, 6f, other.LocalPlayer.ID);
        Until(() => me == null);
        Assert.True(ragdoll.activeSelf);
        Assert.Null(ragdoll.transform.parent);
        Assert.Equal("Killed by Other", menu.m_txtKilledBy.text);
        // Deaths and Deaths_Buffer are already 1 locally, while the killer's Kills_Buffer arrives
        // over the network, hence the Until before that check.
        Assert.Equal(1, PhotonNetwork.player.customProperties["Deaths"]);
        Assert.Equal(1, PhotonNetwork.player.customProperties["Deaths_Buffer"]);
        Until(() => Equals(other.LocalPlayer.customProperties["Kills_Buffer"], 1));
        Assert.Equal(1, other.LocalPlayer.customProperties["Kills"]);
        // The kill announcement reaches the other peer as an AddChatMessage RPC naming killer,
        // then victim.
        Until(() => other.ReceivedRpcs("AddChatMessage").Any(a => (string)a[0] == "Other killed " + PhotonNetwork.player.name));
        Assert.False(block3d_mp_ChatSystem.Instance.m_chatUIEnabled);
        // The death is expected to leave two pickup objects.
        Until(() => Object.FindObjectsOfType<block3d_pickup_obj>().Length == 2);
        Assert.False(roomCam.activeSelf);
        // The room camera is still off right after death and back on by 2.1 s, bracketing the
        // delay before it returns.
        Frames(2.1f);
        Assert.True(roomCam.activeSelf);
    }

    [Fact]
    public void Damage_HitKinds_ReachAllCopiesOncePerBullet()
    {
        EnterLevel();
        NetworkingPeer other = Join();
        // The second peer instantiates its own player, so the only brasania_PhotonHit found
        // locally is a remote copy, not owned here.
        int view = other.Instantiate("pfb_NetworkPlayer", new Vector3(50, 1, 0), Quaternion.identity)[0];
        Until(() => Object.FindObjectsOfType<brasania_PhotonHit>().Length == 1);
        brasania_PhotonHit copy = Object.FindObjectsOfType<brasania_PhotonHit>()[0];
        int me = PhotonNetwork.player.ID;
        // Each hit is a SendMessage argument array that carries the local player id as attacker.
        copy.SendMessage("HitByProjectile", new object[] { 2f, me });
        copy.SendMessage("HitByDebris", new object[] { 3, me });
        // Two hits share bullet id 7; both are expected to produce a damage RPC.
        copy.SendMessage("BeenHitByData", new object[] { null, null, 1f, null, me, 7 });
        copy.SendMessage("BeenHitByData", new object[] { null, null, 1f, null, me, 7 });
        // ShootByBulletData is expected to send no damage, only RPC_SetLastBulletID with bullet 8.
        copy.SendMessage("ShootByBulletData", new object[] { me, 8, 1 });
        // A rocket or grenade hit with no arguments adds no damage RPC.
        copy.SendMessage("HitByRocketOrGrenade", new object[0]);
        // The second peer's own 5-damage call from id 99 is absent from the amounts it receives
        // and from the expected hp.
        other.RPC(view, "RPC_DoDamage", PhotonTargets.All, 5f, 99);
        Until(() => other.ReceivedRpcs("RPC_DoDamage").Count == 4);
        // The extra 0.2 s after the fourth RPC lets any duplicate calls arrive, so the exact list
        // below proves one RPC per hit.
        Frames(0.2f);
        // 2 + 3 + 1 + 1 = 7, taken from the 10 hp implied earlier (4 damage left 6), gives the
        // expected 3.
        Assert.Equal(3f, copy.m_Currenthp);
        Assert.Equal(new[] { 2f, 3f, 1f, 1f }, other.ReceivedRpcs("RPC_DoDamage").Select(a => (float)a[0]));
        Assert.Equal(new object[] { 8 }, other.ReceivedRpcs("RPC_SetLastBulletID").Last());
    }

    [Fact]
    public void Damage_OwnShot_GotKilledWithoutKill()
    {
        photon_mainmenu menu = EnterLevel();
        menu.OnBtnGo_Clicked();
        Frames(0.1f);
        // BeenHit with only an amount has no attacker, and 15 exceeds full health. The death is
        // counted, no one gets a kill, and the player is shown as its own killer.
        Mine().BeenHit(15f);
        Frames(0.1f);
        Assert.Contains(PhotonNetwork.player.name + " got killed", block3d_mp_ChatSystem.Instance.m_ChatMsgs.Select(m => m.Message));
        Assert.Equal(1, PhotonNetwork.player.customProperties["Deaths"]);
        Assert.Equal(0, PhotonNetwork.player.customProperties["Kills"]);
        Assert.Equal("Killed by " + PhotonNetwork.player.name, menu.m_txtKilledBy.text);
    }

    [Fact]
    public void RoundWin_LocalReachesTarget_YouWonAndReset()
    {
        // Kill target 2, which the score text below shows as its denominator.
        PlayerPrefs.SetInt("level_0_MpMaxKills", 2);
        photon_mainmenu menu = EnterLevel();
        NetworkingPeer other = Join();
        GameObject roomCam = Active("RoomCam");
        menu.OnBtnGo_Clicked();
        // With Kills_Buffer 1 and target 2 the HUD reads '1/2'; Deaths 3 does not appear in it.
        PhotonNetwork.player.SetCustomProperties(new Hashtable { { "Deaths", 3 }, { "Kills_Buffer", 1 } });
        Assert.Equal("1/2", menu.m_ScoreGUI.text);
        // The other peer writes the local player's Kills up to the target, so a remote property
        // change ends the round.
        other.SetPlayerCustomProperties(PhotonNetwork.player.ID, new Hashtable { { "Kills", 2 } });
        Until(() => menu.m_txtRoundEnd.text != "");
        // A further 0.04 s passes before checking the player removal and resets that follow the
        // text.
        Frames(0.04f);
        Assert.Equal("You Won!", menu.m_txtRoundEnd.text);
        Assert.Null(Mine());
        Assert.True(roomCam.activeSelf);
        // Kills and Deaths both go back to 0 at round end, Deaths from the 3 set above.
        Assert.Equal(0, PhotonNetwork.player.customProperties["Kills"]);
        Assert.Equal(0, PhotonNetwork.player.customProperties["Deaths"]);
    }

    [Fact]
    public void RoundWin_OtherReachesTarget_OtherWon_BuffersResetOnNextSpawn()
    {
        PlayerPrefs.SetInt("level_0_MpMaxKills", 1);
        photon_mainmenu menu = EnterLevel();
        NetworkingPeer other = Join();
        menu.OnBtnGo_Clicked();
        // Kills_Buffer 4 survives the round end and is cleared to 0 only by the next Go click.
        PhotonNetwork.player.SetCustomProperties(new Hashtable { { "Kills_Buffer", 4 } });
        other.SetPlayerCustomProperties(new Hashtable { { "Kills", 1 } });
        Until(() => menu.m_txtRoundEnd.text != "");
        Assert.Equal("Other Won!", menu.m_txtRoundEnd.text);
        Assert.Equal(4, PhotonNetwork.player.customProperties["Kills_Buffer"]);
        Frames(0.1f);
        menu.OnBtnGo_Clicked();
        Assert.Equal(0, PhotonNetwork.player.customProperties["Kills_Buffer"]);
        Assert.NotNull(Mine());
    }

    [Fact]
    public void RoundWin_TargetZero_NeverEnds()
    {
        PlayerPrefs.SetInt("level_0_MpMaxKills", 0);
        photon_mainmenu menu = EnterLevel();
        // A target of 0 means no limit: 5 kills, confirmed received locally, still leave the
        // round-end text empty.
        Join().SetPlayerCustomProperties(new Hashtable { { "Kills", 5 } });
        Until(() => Equals(PhotonNetwork.playerList[1].customProperties["Kills"], 5));
        Assert.Equal("", menu.m_txtRoundEnd.text);
    }

    [Fact]
    public void Leave_QuitToMain_RemovesPlayerLeavesRoomRestoresHud()
    {
        photon_mainmenu menu = EnterLevel();
        NetworkingPeer other = Join();
        menu.OnBtnGo_Clicked();
        Frames(0.1f);
        // Runs the quit cleanup on a fresh object. The second peer must see a 'destroy' message
        // before quiteToMain leaves, so the player is removed for others first.
        new GameObject("quit").AddComponent<wg_DestroyPlayerOnQuit>().LoadScene();
        Until(() => other.Received.Any(m => (string)m[0] == "destroy"));
        menu.quiteToMain();
        // Done once the staging scene is loaded and the client is back in the lobby.
        Until(() => Application.loadedLevelName == Game.StagingScene && PhotonNetwork.connectionStateDetailed == PeerState.JoinedLobby);
        Assert.Null(PhotonNetwork.room);
        // After leaving, the HUD label reads 'Score' again and the score tracker is re-enabled.
        Assert.Equal("Score", menu.m_ScoreLblGUI.text);
        Assert.True(menu.m_TrackScore.enabled);
        // The other peer's list shrinks to itself once the local client has gone.
        Until(() => other.Players.Count == 1);
    }

    [Fact]
    public void Leave_SinglePlayerQuit_LeavesTheVehicle()
    {
        // Offline setup: the level is loaded directly and a player placed at (0, 1, 8), expected
        // within reach of the vehicle so that E seats it as driver 1.
        Game.Build();
        Application.LoadLevel(Game.LevelScene);
        GameObject p = (GameObject)Object.Instantiate(Game.NetworkPlayer, new Vector3(0, 1, 8), Quaternion.identity);
        p.SetActive(true);
        bg_Vehicle v = Object.FindObjectOfType<bg_Vehicle>();
        Input.SetKey(KeyCode.E, true);
        Frames(0.04f);
        Input.SetKey(KeyCode.E, false);
        Until(() => v.DriverID == 1);
        // LoadScene is expected to act at once, without a frame: DriverID goes back to 0 and the
        // player is detached from the vehicle.
        new GameObject("quit").AddComponent<wg_DestroyPlayerOnQuit>().LoadScene();
        Assert.Equal(0, v.DriverID);
        Assert.Null(p.transform.parent);
        Assert.Null(p.GetComponent<bg_EnterVehicle>().m_CurrentVehicle);
    }

    [Fact]
    public void Scoreboard_ListsPlayersByKills_MasterMarked()
    {
        photon_mainmenu menu = StartGame();
        Frames(0.1f);
        // No Kills lines are drawn before a room exists.
        Assert.DoesNotContain(GUI.Drawn, t => t.StartsWith("Kills:"));
        menu.AttemptCreateRoom0();
        Until(() => Application.loadedLevelName == Game.LevelScene);
        Join(3);
        Frames(0.1f);
        // Other, with 3 buffered kills, must be drawn before the local player with 0. The local
        // player created the room, is master, and is wrapped in '*- ' and ' -*'.
        int other = GUI.Drawn.IndexOf("Other"), me = GUI.Drawn.IndexOf("*- " + PhotonNetwork.player.name + " -*");
        Assert.InRange(other, 0, me - 1);
        // Each name is followed by exactly its Kills and Deaths lines.
        Assert.Equal(new[] { "Kills: 3", "Deaths: 1" }, GUI.Drawn.GetRange(other + 1, 2));
        Assert.Equal(new[] { "Kills: 0", "Deaths: 0" }, GUI.Drawn.GetRange(me + 1, 2));
    }

    [Fact]
    public void Chat_LineReachesAllForTenSeconds_HiddenAfterDeathShownOnSpawn()
    {
        photon_mainmenu menu = EnterLevel();
        NetworkingPeer other = Join();
        // OnRxChatMsg sends the typed line to everyone; the other peer's copy is checked below.
        block3d_mp_ChatSystem.Instance.OnRxChatMsg("hello");
        other.RPC(3, "AddChatMessage", PhotonTargets.All, "hi there");
        Until(() => GUI.Drawn.Contains("hi there") && other.ReceivedRpcs("AddChatMessage").Count == 1);
        Assert.Equal("hello", other.ReceivedRpcs("AddChatMessage")[0][0]);
        Assert.Contains("hello", GUI.Drawn);
        // Both lines are still drawn 9.5 s later and gone 0.6 s after that, bracketing a
        // ten-second lifetime.
        Frames(9.5f);
        Assert.Contains("hi there", GUI.Drawn);
        Frames(0.6f);
        Assert.DoesNotContain("hello", GUI.Drawn);
        Assert.DoesNotContain("hi there", GUI.Drawn);

        menu.OnBtnGo_Clicked();
        Frames(0.1f);
        // The death message is not drawn while the player is dead; it appears after the next
        // spawn, 2 s later.
        Mine().BeenHit(10f);
        Frames(0.1f);
        Assert.DoesNotContain(PhotonNetwork.player.name + " got killed", GUI.Drawn);
        Frames(2f);
        menu.OnBtnGo_Clicked();
        Frames(0.1f);
        Assert.Contains(PhotonNetwork.player.name + " got killed", GUI.Drawn);
    }
}
