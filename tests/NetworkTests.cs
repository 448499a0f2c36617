/*
 * xUnit tests that build small scenes and prefabs in code through Engine and Game and then run
 * game scripts against a second NetworkingPeer acting as the remote player. Other joins that peer
 * to a room, Player builds a bare player prefab, and Deathmatch registers a menu scene and a dm
 * scene and connects. The remote peer injects instantiations, serialized state, RPCs and property
 * changes. Its Received and ReceivedRpcs lists show what the local scripts sent. Until waits for
 * results and Frames advances game time, so waits and time steps carry the timing rules under
 * test.
 */
using System;
using System.Threading;
using UnityEngine;
using Xunit;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Object = UnityEngine.Object;

/// <summary>Jobs 10, 13, 14, 32, 33, 34: in-game round, player and transform sync, other flows.</summary>
public class NetworkTests : World
{
    /// <summary>
    /// Set by the dm scene builder in Deathmatch, so it only refers to the live component after
    /// "dm" has been loaded.
    /// </summary>
    block3d_InGamePhoton m_Game;

    /// <summary>
    /// In InGame_Joiner_ReadsTargetFromRoom the room does not exist yet when this runs and the
    /// local client joins it afterwards, so this join must also create a missing room.
    /// </summary>
    NetworkingPeer Other(string version, string room)
    {
        NetworkingPeer other = Connect(version);
        other.JoinRoom(room, true);
        Until(() => other.InRoom);
        return other;
    }

    // A player prefab without scripts: the parts the flows set up by name.
    static GameObject Player(string name)
    {
        GameObject p = Inactive(name);
        p.AddComponent<PhotonView>();
        // Both controllers start disabled so the spawn test can check that the flow enables them
        // for the owned player.
        p.AddComponent<CharacterController>().enabled = false;
        p.AddComponent<FPSInputController>().enabled = false;
        p.AddComponent<CharacterMotor>();
        p.AddComponent<MouseLook>();
        p.AddComponent<AudioSource>();
        p.AddComponent<block3d_remoteHeadRot>();
        // Child order matters: index 0 is remote_character and index 1 is cam. The next line uses
        // index 1, and the MainPhoton test checks GetChild(0) and GetChild(1).
        foreach (string c in new[] { "remote_character", "cam", "collector", "txtMyName", "touchpads" })
            Game.Make(c, p.transform, c != "cam" && c != "collector");
        Game.Camera(p.transform.GetChild(1).gameObject, true).gameObject.AddComponent<MouseLook>();
        // Registering the prefab under its name lets both the game and the remote peer instantiate
        // it by that name.
        Engine.AddPrefab(p);
        return p;
    }

    void Deathmatch()
    {
        GameObject pfb = Player("pfb_P");
        // The empty menu scene exists only as the scene OnMainMenuClicked loads at the end of the
        // round test.
        Engine.AddScene("block3d_mp_mainmenu", () => { });
        Engine.AddScene("dm", () =>
        {
            GameObject cam = Game.Make("RoomCam", null);
            Game.Camera(cam, true);
            block3d_InGamePhoton g = m_Game = Game.Make("InGame", null).AddComponent<block3d_InGamePhoton>();
            g.m_pfb_Player = pfb;
            g.m_RoomCamera = cam;
            g.m_SpawnPoints = new[] { cam.transform };
            // The scene value of 2 is what the master puts into the room's MaxKills. A joiner
            // overwrites it from the room instead, as the 7 in the joiner test shows.
            g.m_MaxKillsToWin = 2;
            g.m_Music = cam.AddComponent<AudioSource>();
            g.m_BTNGO = Game.Texture("go", null, 0.5f, 0.5f).gameObject;
            // One text object serves all three fields, so m_PauseText.text holds whatever the
            // round flow wrote last to any of them.
            g.m_PauseText = g.m_txtTime = g.m_txtLoading = Game.Text("pause", null, 0.5f, 0.5f);
            g.m_BoxPos = new Rect(0, 0, 300, 200);
        });
        // The same version "1.20" used by Other puts both clients in the same lobby, since Photon
        // keeps clients of different versions apart.
        PhotonNetwork.ConnectUsingSettings("1.20");
        Until(() => PhotonNetwork.connectionStateDetailed == PeerState.JoinedLobby);
    }

    [Fact]
    public void InGame_SpawnDeathWinAndLeave_RunTheRound()
    {
        PhotonNetwork.player.name = "Me";
        Deathmatch();
        PhotonNetwork.CreateRoom("D" + Guid.NewGuid(), true, true, 4, new Hashtable { { "GameMode", "DM" } }, null);
        Until(() => PhotonNetwork.inRoom);
        NetworkingPeer other = Other("1.20", PhotonNetwork.room.name);
        Application.LoadLevel("dm");
        Until(() => GUI.Drawn.Contains("Other"));
        Assert.Equal(2, PhotonNetwork.room.customProperties["MaxKills"]);
        // The whole drawn list is compared in order: the local name and its stats, then the remote
        // player, then two "Loading..." entries.
        Assert.Equal(new[] { "Me", "Kills: 0", "Deaths: 0", "Other", "Loading...", "Loading..." }, GUI.Drawn.ToArray());

        m_Game.spawnPlayer();
        GameObject me = Object.FindObjectOfType<CharacterController>().gameObject;
        Frames(0.02f);
        Assert.Equal("Me", me.name);
        Assert.True(me.GetComponent<FPSInputController>().enabled);
        // The first Transform returned is the root's own, so [1..] leaves only the children found;
        // only cam and collector are expected there.
        Assert.Equal(new[] { "cam", "collector" }, Array.ConvertAll(me.GetComponentsInChildren<Transform>(), t => t.name)[1..]);
        Assert.False(m_Game.m_RoomCamera.activeSelf);

        m_Game.OnDeath();
        Frames(0.02f);
        // Unity's overloaded == makes a destroyed player compare equal to null, so this checks
        // that death removed it and brought back the room camera.
        Assert.True(me == null && m_Game.m_RoomCamera.activeSelf);
        Assert.Equal(1, PhotonNetwork.player.customProperties["Deaths"]);

        // Two kills for the remote player reach the room target of 2, which ends the round with
        // the other player as winner.
        other.SetPlayerCustomProperties(new Hashtable { { "Kills", 2 } });
        Until(() => m_Game.m_PauseText.text == "Other Won!");
        Assert.False(m_Game.m_BTNGO.guiTexture.enabled);
        // Waiting a little over 5 seconds after the win is expected to reset the local Deaths
        // property to 0.
        Frames(5.1f);
        Assert.Equal(0, PhotonNetwork.player.customProperties["Deaths"]);

        m_Game.OnMainMenuClicked();
        Until(() => Application.loadedLevelName == "block3d_mp_mainmenu");
        Assert.Null(PhotonNetwork.room);
    }

    [Fact]
    public void InGame_Joiner_ReadsTargetFromRoom()
    {
        Deathmatch();
        string room = "J" + Guid.NewGuid();
        Other("1.20", room).SetRoomCustomProperties(new Hashtable { { "GameMode", "DM" }, { "MaxKills", 7 } });
        PhotonNetwork.JoinRoom(room);
        // The wait also covers MaxKills because the remote player's room property may arrive after
        // the join itself.
        Until(() => PhotonNetwork.inRoom && PhotonNetwork.room.customProperties["MaxKills"] != null);
        Application.LoadLevel("dm");
        Frames(0.1f);
        Assert.Equal(7, m_Game.m_MaxKillsToWin);
        Assert.Equal(7, PhotonNetwork.room.customProperties["MaxKills"]);
    }

    [Fact]
    public void PlayerSync_OwnerSetsUp_RemoteCopyBecomesEnemyAndFollows()
    {
        photon_mainmenu menu = EnterLevel();
        NetworkingPeer other = Other("1.20", PhotonNetwork.room.name);
        menu.OnBtnGo_Clicked();
        string me = PhotonNetwork.player.name;
        block3d_photonPlayerSync mine = Object.FindObjectOfType<block3d_photonPlayerSync>();
        Assert.True(mine.m_LocalCam.activeSelf && mine.name == me);
        // The chat message and the weapon RPC arrive independently, so both are awaited before the
        // RPC arguments are read.
        Until(() => other.ReceivedRpcs("AddChatMessage").Exists(a => (string)a[0] == me + " Spawned") && other.ReceivedRpcs("PRC_SetWeapon").Count == 1);
        Assert.Equal(me, other.ReceivedRpcs("RPC_SetName")[0][0]);
        Assert.Equal((int)RuntimePlatform.WindowsPlayer, other.ReceivedRpcs("SetPlatformOnRemotes")[0][0]);
        Assert.Equal(0, other.ReceivedRpcs("PRC_SetWeapon")[0][0]);

        // Element 0 of the returned array is the new view id, later used with PhotonView.Find and
        // SendSerialize.
        int id = other.Instantiate("pfb_NetworkPlayer", Vector3.one, Quaternion.identity)[0];
        Until(() => PhotonView.Find(id) != null);
        block3d_photonPlayerSync r = PhotonView.Find(id).GetComponent<block3d_photonPlayerSync>();
        Frames(0.02f);
        Assert.Equal("Enemy", r.tag);
        Assert.True(r.GetComponent<FPSInputController>() == null && r.GetComponent<CharacterMotor>() == null && r.m_LocalCam == null);
        Quaternion q = Quaternion.Euler(0, 90, 0);
        // The assertions below read the third value as head rotation X (12) and the fifth as
        // current hp (40). The position and rotation are applied directly to the copy's transform.
        other.SendSerialize(id, new Vector3(5, 1, 5), q, 12f, "", 40f);
        Until(() => r.m_HitScript.m_Currenthp == 40f);
        Assert.True(r.transform.position == new Vector3(5, 1, 5) && q == r.transform.rotation);
        Assert.Equal(12f, r.m_RemoteHeadScript.m_HeadRotX);
        // The second update moves x from 5 to 9. The copy is first seen strictly between the two,
        // showing it eases, and later within 0.05 of the target.
        other.SendSerialize(id, new Vector3(9, 1, 5), q, 0f, "", 40f);
        Until(() => r.transform.position.x > 5);
        Assert.True(r.transform.position.x < 9);
        Until(() => Vector3.Distance(r.transform.position, new Vector3(9, 1, 5)) < 0.05f);
    }

    [Fact]
    public void PlayerSync_ZeroPositionCopyAskedThenKilled_PausedOwnerLosesVehicle()
    {
        EnterLevel();
        NetworkingPeer other = Other("1.20", PhotonNetwork.room.name);
        int a = other.Instantiate("pfb_NetworkPlayer", Vector3.one, Quaternion.identity)[0];
        int b = other.Instantiate("pfb_NetworkPlayer", Vector3.up, Quaternion.identity)[0];
        Until(() => PhotonView.Find(b) != null);
        GameObject silent = PhotonView.Find(a).gameObject;
        // Copy a is sent to the origin while b stays where it was created. After about 5 seconds
        // one AreWeDeadYet RPC goes out while a still exists, and after another 5 a is destroyed.
        other.SendSerialize(a, Vector3.zero, Quaternion.identity, 0f, "", 100f);
        Until(() => silent.transform.position == Vector3.zero);
        Frames(5f);
        Until(() => other.ReceivedRpcs("AreWeDeadYet").Count == 1);
        Assert.True(silent != null);
        Frames(5f);
        Until(() => silent == null);

        PhotonView vehicle = Object.FindObjectOfType<bg_Vehicle>().photonView;
        // The room properties name a new view id and the remote player as Hover1's driver, which
        // takes the vehicle's ownership from the local client.
        other.SetRoomCustomProperties(new Hashtable { { "Hover1_ViewID", other.AllocateViewID() }, { "Hover1_DriverID", other.LocalPlayer.ID } });
        Until(() => !vehicle.isMine);
        // A pause RPC from the remote player's copy b hands the vehicle back to the local client,
        // removes b and resets Hover1_DriverID to 0.
        other.RPC(b, "WeArePaused", PhotonTargets.Others, "Other");
        Until(() => vehicle.isMine && PhotonView.Find(b) == null);
        Assert.Equal(0, PhotonNetwork.room.customProperties["Hover1_DriverID"]);
    }

    [Fact]
    public void SyncManager_StreamsInArrayOrder_RemoteEasesToNewerValues()
    {
        GameObject s = Inactive("pfb_Sync");
        wg_SyncPos pos = s.AddComponent<wg_SyncPos>();
        wg_SyncRot rot = s.AddComponent<wg_SyncRot>();
        pos.m_PV = rot.m_PV = s.AddComponent<PhotonView>();
        s.AddComponent<wg_PhotonSyncManager>().m_SyncScripts = new wg_PhotonSync[] { pos, rot };
        Engine.AddPrefab(s);
        EnterLevel();
        NetworkingPeer other = Other("1.20", PhotonNetwork.room.name);
        int mine = PhotonNetwork.Instantiate("pfb_Sync", new Vector3(1, 2, 3), Quaternion.Euler(0, 30, 0), 0).GetComponent<PhotonView>().viewID;
        // A "ser" message holds its view id at index 2 and its data array at index 4. The data
        // keeps the m_SyncScripts order, position then rotation.
        Predicate<object[]> ser = m => (string)m[0] == "ser" && (int)m[2] == mine;
        Until(() => other.Received.Exists(ser));
        object[] sent = (object[])other.Received.Find(ser)[4];
        Assert.True(new Vector3(1, 2, 3) == (Vector3)sent[0] && Quaternion.Euler(0, 30, 0) == (Quaternion)sent[1]);

        int id = other.Instantiate("pfb_Sync", Vector3.zero, Quaternion.identity)[0];
        Until(() => PhotonView.Find(id) != null);
        Transform t = PhotonView.Find(id).transform;
        Quaternion turned = Quaternion.Euler(0, 90, 0);
        Vector3 to = new Vector3(4, 0, 0);
        other.SendSerialize(id, to, turned);
        Until(() => t.position.x > 0);
        // The first observed x lies strictly between 0 and 4, so the copy eases toward the update
        // rather than jumping; it reaches the exact values later.
        Assert.True(t.position.x < 4);
        Until(() => t.position == to && t.rotation == turned);

        wg_PhotonSyncManager copy = t.GetComponent<wg_PhotonSyncManager>();
        // This update carries a timestamp of 0.001, which the test expects to count as older than
        // those already applied. So x of -9 must be ignored and the transform stay put after a
        // second.
        copy.OnPhotonSerializeView(new PhotonStream(false, new object[] { new Vector3(-9, 0, 0), Quaternion.identity }), new PhotonMessageInfo(null, 0.001, copy.photonView));
        Frames(1f);
        Assert.True(t.position == to && t.rotation == turned);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void MainPhoton_JoinLoadAndGo_CreatesPlayerWithCamera(bool single)
    {
        GameObject pfb = Player("pfb_Fighter");
        bg3d_MainPhoton main = null;
        GameObject levelCam = null, spOnly = null;
        Engine.AddScene("bg3d_menu", () =>
        {
            main = Game.Make("Main", null).AddComponent<bg3d_MainPhoton>();
            main.m_IsSinglePlayer = single;
            main.m_LevelToLoad = "bg3d_level";
            main.m_PlayerPFB = pfb;
            main.m_FirstPersonControlsWiz = Game.Make("Controls", main.transform);
        });
        Engine.AddScene("bg3d_level", () =>
        {
            bg3d_LevelManager l = Game.Make("Level", null).AddComponent<bg3d_LevelManager>();
            l.m_LevelCam = levelCam = Game.Make("LevelCam", null);
            l.m_SinglePlayerGO = new[] { spOnly = Game.Make("SinglePlayerOnly", null) };
        });
        Application.LoadLevel("bg3d_menu");
        // Single-player mode only needs offline mode, while multiplayer must reach the lobby
        // before a level can be created.
        Until(() => single ? PhotonNetwork.offlineMode : PhotonNetwork.connectionStateDetailed == PeerState.JoinedLobby);
        main.OnCreateLevel0_Clicked();
        Until(() => Application.loadedLevelName == "bg3d_level" && main != null);
        Frames(0.04f);
        // GameVersion is expected to be null offline and "tests1" online.
        Assert.Equal(single ? null : "tests1", PhotonNetwork.networkingPeer.GameVersion);
        // In both modes the creator is master and the single-player-only object is gone after the
        // level loads.
        Assert.True(PhotonNetwork.isMasterClient && spOnly == null);

        main.OnBtnGo_Clicked();
        CharacterController cc = Object.FindObjectOfType<CharacterController>();
        // On the spawned player, child 1 (cam) must be active and child 0 (remote_character)
        // inactive, while the level camera and the controls object are switched off.
        Assert.True(cc.enabled && cc.GetComponent<PhotonView>().isMine && cc.transform.GetChild(1).gameObject.activeSelf);
        Assert.False(cc.transform.GetChild(0).gameObject.activeSelf || levelCam.activeSelf || main.m_FirstPersonControlsWiz.activeSelf);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void Tester_JoinsRandomElseCreates_AndInstantiates(bool roomOpen)
    {
        GameObject pfb = Player("pfb_Tester");
        // With roomOpen, a peer of version tests_0.1 opens a room first, so the tester's random
        // join lands there and it is not master. Without it, the tester creates the room itself.
        NetworkingPeer other = roomOpen ? Other("tests_0.1", "T" + Guid.NewGuid()) : null;
        Engine.AddScene("tester", () =>
        {
            GameObject go = Game.Make("Tester", null);
            go.transform.position = new Vector3(1, 2, 3);
            go.AddComponent<photontester>().m_pfb_NetworkPlayer = pfb;
        });
        Application.LoadLevel("tester");
        Until(() => Object.FindObjectOfType<PhotonView>() != null);
        Frames(0.02f);
        Assert.Equal(new[] { "Joined" }, GUI.Drawn.ToArray());
        Assert.Equal(!roomOpen, PhotonNetwork.isMasterClient);
        Assert.Equal(new Vector3(1, 2, 3), Object.FindObjectOfType<PhotonView>().transform.position);
        // The remote peer must also receive the tester's instantiation of pfb_Tester.
        if (roomOpen) Until(() => other.Received.Exists(m => (string)m[0] == "inst" && (string)m[2] == "pfb_Tester"));
    }

    [Fact]
    public void PhotonManager_Joined_ServicesEvery1_2sAndKeepsRoom()
    {
        EnterLevel();
        NetworkingPeer other = Other("1.20", PhotonNetwork.room.name);
        Until(() => PhotonNetwork.playerList.Length == 2);
        PhotonPlayer seen = PhotonNetwork.playerList[1];
        PhotonManager pm = new GameObject("PM").AddComponent<PhotonManager>();
        Frames(1.1f);
        int n = 0, sameFrame = 0;
        // Sent after the frame's own pump, so only an extra Service in that frame takes it.
        Action send = () => { other.SetPlayerCustomProperties(new Hashtable { { "n", ++n } }); Thread.Sleep(100); };
        Engine.Tick += send;
        // The manager was added 1.1 s earlier, so ten frames of 0.02 s span 1.1 s to 1.3 s. They
        // cross the 1.2 s service point once, and exactly one frame is expected to see n arrive
        // the same frame.
        try { for (int i = 0; i < 10; i++) { Engine.Frame(0.02f); if (n.Equals(seen.customProperties["n"])) sameFrame++; } }
        finally { Engine.Tick -= send; }
        Assert.Equal(1, sameFrame);
        // Once it has serviced, the manager holds the same room and local player objects as
        // PhotonNetwork.
        Assert.Same(PhotonNetwork.room, pm.m_CurrentRoom);
        Assert.Same(PhotonNetwork.player, pm.m_LocalPlayer);
    }
}
