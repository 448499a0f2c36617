/*
 * Tests vehicle behaviour by driving the built game scene through World's input and frame helpers.
 * A player enters, drives, shoots from and leaves the Hover1 vehicle. Vehicle HP breaks and
 * respawns it, and room properties hand control of it between clients. The hover control and hover
 * motor are tested on bare rigidbodies. Online tests reach the town level with EnterLevel and add
 * a second client with Other, while offline tests build only the objects they need. Each step
 * either waits on game state with Until or advances fixed game time with Frames, so the order of
 * input, frames and asserts is the order of events the game sees.
 */
using System;
using UnityEngine;
using Xunit;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>Jobs 20 to 23: entering, driving and shooting vehicles, their network control, damage and hover driving.</summary>
public class VehicleTests : World
{
    /// <summary>
    /// Joins a second client to the room this client is in, and returns only after that client is
    /// in the room and this side counts two players, so its property changes and RPCs have a
    /// listener.
    /// </summary>
    NetworkingPeer Other()
    {
        NetworkingPeer other = Connect();
        other.JoinRoom(PhotonNetwork.room.name);
        Until(() => other.InRoom && PhotonNetwork.room.playerCount == 2);
        return other;
    }

    /// <summary>
    /// Returns the first loaded component of type T on a GameObject named name, or null when none
    /// matches.
    /// </summary>
    static T Find<T>(string name) where T : Component
    {
        return Array.Find(UnityEngine.Object.FindObjectsOfType<T>(), c => c.name == name);
    }

    /// <summary>
    /// Holds the key down for one 20 ms frame and up for one more, so code that polls the key sees
    /// a single press; this overloads World's mouse Press with a KeyCode.
    /// </summary>
    static void Press(KeyCode key)
    {
        Input.SetKey(key, true);
        Frames(0.02f);
        Input.SetKey(key, false);
        Frames(0.02f);
    }

    /// <summary>
    /// Points the mouse at the horizontal centre of the named GUITexture's screen rect, at r.y plus
    /// y times its height, sets the button state and runs three frames; a true then false call
    /// makes a tap, and y 0.99 puts the point at the rect's top edge.
    /// </summary>
    static void Hold(string button, bool down, float y = 0.5f)
    {
        Rect r = Find<GUITexture>(button).GetScreenRect();
        Input.SetMouse(new Vector3(r.x + r.width / 2, r.y + r.height * y, 0), down);
        Frames(0.06f);
    }

    // Spawned at a spawn point, the player walks forward until the enter button shows.
    static bg_EnterVehicle SpawnAndWalkToVehicle(photon_mainmenu menu)
    {
        menu.OnBtnGo_Clicked();
        bg_EnterVehicle me = UnityEngine.Object.FindObjectOfType<bg_EnterVehicle>();
        Frames(0.1f);
        // A tenth of a second after spawning, the player must still be too far away for the enter
        // button.
        Assert.False(wg_VehicleController.Instance.IsButtonEnterEnabled);
        Input.SetAxis("Vertical", 1);
        Until(() => wg_VehicleController.Instance.IsButtonEnterEnabled);
        // The axis is reset so later frames don't keep walking the player past the vehicle.
        Input.SetAxis("Vertical", 0);
        return me;
    }

    [Fact]
    public void EnterVehicle_KeyNearIt_SeatsShootsAndExits()
    {
        bg_EnterVehicle me = SpawnAndWalkToVehicle(EnterLevel());
        bg_Vehicle hover = Find<bg_Vehicle>("Hover1");
        wg_VehicleController vc = wg_VehicleController.Instance;
        Assert.True(vc.IsButtonEnterEnabled);

        // E, while the enter button is enabled, seats the player: parented to the vehicle half a
        // unit up, recorded as driver in the room property Hover1_DriverID, with hover control on
        // and the body no longer kinematic.
        Press(KeyCode.E);
        Assert.Same(hover, me.m_CurrentVehicle);
        Assert.Same(hover.transform, me.transform.parent);
        Assert.Equal(new Vector3(0, 0.5f, 0), me.transform.localPosition);
        Assert.Equal(PhotonNetwork.player.ID, PhotonNetwork.room.customProperties["Hover1_DriverID"]);
        Assert.True(hover.GetComponent<wg_HoverControl>().m_CanControl);
        Assert.False(hover.rigidbody.isKinematic);

        // The shoot button is tapped only once the exit button is enabled; the bullet it makes
        // carries the vehicle's name as its parent.
        Until(() => vc.IsButtonExitEnabled);
        Hold("btnShoot", true);
        Hold("btnShoot", false);
        wg_Projectile bullet = UnityEngine.Object.FindObjectOfType<wg_Projectile>();
        Assert.Equal("Hover1", bullet.m_ParentName);

        // Turning the vehicle to yaw 90 first checks that the player leaves facing its heading
        // within a degree; leaving also sets the driver property to 0 and makes the body kinematic
        // again.
        hover.transform.rotation = Quaternion.Euler(0, 90, 0);
        Hold("btnExitVehicle", true);
        Hold("btnExitVehicle", false);
        Assert.Null(me.m_CurrentVehicle);
        Assert.Null(me.transform.parent);
        Assert.InRange(me.transform.eulerAngles.y, 89f, 91f);
        Assert.Equal(0, PhotonNetwork.room.customProperties["Hover1_DriverID"]);
        Assert.True(hover.rigidbody.isKinematic);
    }

    [Fact]
    public void VehicleHP_Offline_FourHitsThrowTheDriverOutAndRespawn()
    {
        Game.Build();
        Application.LoadLevel(Game.LevelScene);
        PhotonNetwork.offlineMode = true;
        GameObject p = new GameObject("Player");
        // Offline, a bare player with a 1x2x1 character controller at (0,1,10) is close enough to
        // Hover1 to enter it with E.
        Game.Box<CharacterController>(p, new Vector3(1, 2, 1), false);
        bg_EnterVehicle me = p.AddComponent<bg_EnterVehicle>();
        me.m_EnterVehicleKeyCode = KeyCode.E;
        p.transform.position = new Vector3(0, 1, 10);
        Frames(0.1f);
        Press(KeyCode.E);
        bg_Vehicle hover = Find<bg_Vehicle>("Hover1");
        wg_VehicleHP hp = hover.GetComponent<wg_VehicleHP>();
        // Respawn cut to 1 second so the waits below fit within Until's timeout.
        hp.m_RespawnTime = 1;
        Assert.Same(hover, me.m_CurrentVehicle);

        // From full HP one hit leaves 3 and tints the body red; three more hits reach 0, which
        // drops the driver at (4,1.5,10), clears DriverID and parks the vehicle at y -1000.
        hp.BeenHit(1);
        Assert.Equal(3f, hp.m_CurrentHP);
        Assert.Equal(Color.red, hover.renderer.material.color);
        for (int i = 0; i < 3; i++) hp.BeenHit(1);
        Assert.Null(me.m_CurrentVehicle);
        Assert.Null(p.transform.parent);
        Assert.Equal(new Vector3(4, 1.5f, 10), p.transform.position);
        Assert.Equal(0, hover.DriverID);
        Assert.Equal(-1000f, hover.transform.position.y);
        Frames(0.3f);
        // 0.3 s after the break, 9 or 10 debris pieces exist.
        Assert.InRange(UnityEngine.Object.FindObjectsOfType<block3d_mp_deris>().Length, 9, 10);
        Frames(0.6f);
        // At 0.9 s the vehicle is still parked; it later returns to (0,2,10) at 4 HP.
        Assert.Equal(-1000f, hover.transform.position.y);
        Until(() => hover.transform.position.y > 0);
        Assert.Equal(new Vector3(0, 2, 10), hover.transform.position);
        Assert.Equal(4f, hp.m_CurrentHP);
        // Its body (1.5 high) comes down on the ground's top at y 0 and stays above it.
        float lowest = float.MaxValue;
        // Samples the height every 20 ms frame for a second and keeps the lowest value.
        for (int i = 0; i < 50; i++) { Frames(0.02f); lowest = Math.Min(lowest, hover.transform.position.y); }
        Assert.InRange(lowest, 0.74f, 2f);
        Assert.InRange(hover.transform.position.y, 0.74f, 2f);
    }

    [Fact]
    public void RemoteDisabler_DriverElsewhere_NoControlHere_MasterTakesBackWhenTheyLeave()
    {
        bg_EnterVehicle me = SpawnAndWalkToVehicle(EnterLevel());
        bg_Vehicle hover = Find<bg_Vehicle>("Hover1");
        PhotonView pv = hover.photonView;
        NetworkingPeer other = Other();
        // A driver ID of 99 from the other client leaves this client owning the vehicle's view,
        // once its view ID is past 1000, with no driver read.
        other.SetRoomCustomProperties(new Hashtable { { "Hover1_DriverID", 99 } });
        Until(() => pv.viewID > 1000);
        Assert.True(pv.isMine);
        Assert.Equal(0, hover.DriverID);

        int view = other.AllocateViewID();
        // The other client takes the vehicle by publishing a view ID it allocated, its own player
        // ID as driver and a skin index. This client then adopts that view ID, shows the driver
        // model, disables its hover control and makes the body kinematic, so E no longer seats the
        // local player.
        other.SetRoomCustomProperties(new Hashtable { { "Hover1_ViewID", view }, { "Hover1_DriverID", other.LocalPlayer.ID }, { "Hover1_DriverSkinIdx", 0 } });
        Until(() => pv.viewID == view);
        Assert.Equal(other.LocalPlayer.ID, hover.DriverID);
        Assert.True(hover.m_Driver.activeSelf);
        Assert.False(hover.GetComponent<wg_HoverControl>().enabled);
        Assert.True(hover.rigidbody.isKinematic);
        Press(KeyCode.E);
        Assert.Null(me.m_CurrentVehicle);

        // When the driving client leaves, this client owns the view again, the driver is cleared,
        // and the room's Hover1_ViewID matches the local view ID.
        other.Disconnect();
        Until(() => pv.isMine && hover.DriverID == 0);
        Assert.Equal(pv.viewID, PhotonNetwork.room.customProperties["Hover1_ViewID"]);
    }

    [Fact]
    public void HoverControl_Axes_TurnAndPushTheBody()
    {
        GameObject v = new GameObject("Hover");
        Rigidbody rb = v.AddComponent<Rigidbody>();
        rb.useGravity = false;
        wg_HoverControl hc = v.AddComponent<wg_HoverControl>();
        hc.Orientation = v.AddComponent<HoverOrientation>();
        hc.Movement = v.AddComponent<MovementEngine>();
        Input.SetAxis("Vertical", 1);
        Input.SetAxis("Horizontal", 1);
        Frames(0.2f);
        // With the axes pushed but m_CanControl false, the gravity-free body must not move for 0.2
        // s; once it is true, half a second of full forward and right input gives forward speed
        // above 10, some rightward speed and a yaw between 10 and 90 degrees.
        Assert.Equal(Vector3.zero, rb.velocity);
        hc.m_CanControl = true;
        Frames(0.5f);
        Assert.True(rb.velocity.z > 10 && rb.velocity.x > 0);
        Assert.InRange(v.transform.eulerAngles.y, 10, 90);
    }

    [Fact]
    public void HoverControl_Mobile_ReadsTheLeftStickOnlyWhileShown()
    {
        // On Android a press near the top of JoystickLeft gives no thrust until
        // SetMovementJoystick(true) shows the stick; then thrust is near 1 with almost no turn,
        // and releasing drops thrust to 0.
        Application.platform = RuntimePlatform.Android;
        Game.Build();
        Application.LoadLevel(Game.LevelScene);
        wg_HoverControl hc = Find<wg_HoverControl>("Hover1");
        Hold("JoystickLeft", true, 0.99f);
        hc.m_CanControl = true;
        Frames(0.04f);
        Assert.Equal(0f, hc.Movement.Thrust);
        wg_VehicleController.Instance.SetMovementJoystick(true);
        Frames(0.04f);
        Assert.InRange(hc.Movement.Thrust, 0.9f, 1f);
        Assert.InRange(hc.Orientation.Turn, -0.05f, 0.05f);
        Hold("JoystickLeft", false);
        Assert.Equal(0f, hc.Movement.Thrust);
    }

    [Fact]
    public void HoverMotor_LiftsOnlyWithinHoverHeight_AndDrives()
    {
        GameObject ground = new GameObject("Ground");
        ground.transform.position = new Vector3(0, -0.5f, 0);
        // The ground's top is at y 0, a 1-high box centred at -0.5.
        Game.Box<BoxCollider>(ground, new Vector3(400, 1, 400), false);
        GameObject v = new GameObject("Hover");
        v.transform.position = new Vector3(0, 1.5f, 0);
        Rigidbody rb = v.AddComponent<Rigidbody>();
        v.AddComponent<wg_HoverMotor>();
        Frames(0.02f);
        // At height 1.5 the motor pushes up, giving an upward speed of 0.5 to 0.6 after one frame.
        Assert.InRange(rb.velocity.y, 0.5f, 0.6f);
        v.transform.position = new Vector3(0, 5, 0);
        rb.velocity = Vector3.zero;
        Frames(0.02f);
        // At height 5 there is no lift: one 20 ms frame of gravity gives about -9.81 × 0.02 =
        // -0.196.
        Assert.InRange(rb.velocity.y, -0.2f, -0.19f);
        Input.SetAxis("Vertical", 1);
        // Driving forward for 1.5 s must keep the height between 1 and 5.5 and reach a forward
        // speed above 100.
        Frames(1.5f);
        Assert.InRange(v.transform.position.y, 1f, 5.5f);
        Assert.True(rb.velocity.z > 100);
    }

    [Fact]
    public void VehicleHP_Online_RepeatedBulletIdIgnored_BreaksForAll()
    {
        EnterLevel();
        NetworkingPeer other = Other();
        wg_VehicleHP hp = Find<wg_VehicleHP>("Hover1");
        hp.m_CurrentHP = 6;
        // Starting from 6 HP, these four bullet-data calls with damage 2 leave 2 HP, so only two
        // of them take effect; a further bullet with id 5 then breaks the vehicle and parks it at
        // y -1000.
        hp.ShootByBulletData(new object[] { 2, 5, 2 });
        foreach (int id in new[] { 5, 5, 6 }) hp.ShootByBulletData(new object[] { 2, id, 2, Quaternion.identity });
        Assert.Equal(2f, hp.m_CurrentHP);
        hp.ShootByBulletData(new object[] { 2, 5, 2, Quaternion.identity });
        Assert.Equal(-1000f, hp.transform.position.y);
        // The other client gets one ExplodeRPC and three GetDamageRPC calls.
        Until(() => other.ReceivedRpcs("ExplodeRPC").Count == 1);
        Assert.Equal(3, other.ReceivedRpcs("GetDamageRPC").Count);
    }
}
