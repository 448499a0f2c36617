/*
 * Registers three scenes with Engine, each under its name with a builder callback, after first
 * creating five inactive prefab templates that the builders read from static fields. The small
 * helpers make a GameObject or add one component with fixed settings: viewport-placed GUIText and
 * 160 x 48 GUITexture, buttons, cameras tagged MainCamera, PhotonViews with a given ID, and box
 * colliders. The menu builder wires photon_mainmenu to HUD texts and buttons placed under its own
 * object. The level builder places ground, spawn points facing the vehicle, a room camera, scene
 * objects with PhotonView IDs 1 to 5, the vehicle and its on-screen controls, and adds the
 * photon_level object last.
 */
using System;
using UnityEngine;

/// <summary>
/// The game's scenes and prefabs, built in code as the editor would hold them: the menu scene with the
/// menu manager and its HUD, the staging scene, the town level and the network player. Art is blank.
/// </summary>
public static class Game
{
    /// <summary>
    /// Scene names used by Engine.AddScene and Application.LoadLevel; LevelScene also goes into the
    /// menu's scene list and the room list filter, and LevelName is the label paired with it by
    /// index.
    /// </summary>
    public const string MenuScene = "block3d_mp_mainmenu";
    public const string StagingScene = "StagingScene";
    public const string LevelScene = "level_town";
    public const string LevelName = "Town";

    /// <summary>
    /// BuildPrefabs must run first, because BuildMenu and BuildLevel read NetworkPlayer, Pickup,
    /// Debris and VehicleBullet from static fields it fills. The staging scene holds only a camera
    /// tagged MainCamera.
    /// </summary>
    public static void Build()
    {
        BuildPrefabs();
        Engine.AddScene(MenuScene, BuildMenu);
        Engine.AddScene(StagingScene, () => Camera(Make("StagingCam", null), true));
        Engine.AddScene(LevelScene, BuildLevel);
    }

    // ------------------------------------------------------------------ helpers

    public static GameObject Make(string name, Transform parent, bool active = true)
    {
        // A null parent leaves the object at the root. Active false is used for prefab templates
        // and for children that start hidden.
        GameObject go = new GameObject(name);
        if (parent != null) go.transform.parent = parent;
        go.SetActive(active);
        return go;
    }

    /// <summary>
    /// x and y are viewport fractions from 0 to 1 with z 0, so (0.5, 0.9) is centred near the top
    /// of the screen.
    /// </summary>
    public static GUIText Text(string name, Transform parent, float x, float y, string text = "")
    {
        GameObject go = Make(name, parent);
        go.transform.position = new Vector3(x, y, 0);
        GUIText t = go.AddComponent<GUIText>();
        t.text = text;
        return t;
    }

    /// <summary>A GUITexture of 160 x 48 pixels centred at a viewport point.</summary>
    public static GUITexture Texture(string name, Transform parent, float x, float y)
    {
        GameObject go = Make(name, parent);
        go.transform.position = new Vector3(x, y, 0);
        GUITexture t = go.AddComponent<GUITexture>();
        // A blank 1 x 1 texture gives the GUITexture something to draw; its size on screen comes
        // from pixelInset alone.
        t.texture = new Texture2D(1, 1);
        // The inset starts at minus half the size (-80 = -160 / 2, -24 = -48 / 2), so the 160 x 48
        // pixel rectangle is centred on the viewport point.
        t.pixelInset = new Rect(-80, -24, 160, 48);
        return t;
    }

    public static block3d_gui_btn Button(string name, Transform parent, float x, float y, GameObject target, string function)
    {
        GUITexture tex = Texture(name, parent, x, y);
        block3d_gui_btn btn = tex.gameObject.AddComponent<block3d_gui_btn>();
        // A null function makes a navigation button; otherwise m_FuncName names a function on the
        // target. The enable and disable lists are empty arrays, not null.
        btn.m_BtnType = function == null ? BTN_TYPE.navigation : BTN_TYPE.callfunction;
        btn.m_FunctionGameObject = target;
        btn.m_FuncName = function;
        btn.m_GUI_ToEnable = new GameObject[0];
        btn.m_GUI_ToDisable = new GameObject[0];
        return btn;
    }

    public static Camera Camera(GameObject go, bool main)
    {
        // Several cameras get this tag: the menu, staging and room cameras, the player's cam and
        // the vehicle cam. In the level, only RoomCam starts active, because the other two sit
        // under inactive objects.
        if (main) go.tag = "MainCamera";
        go.AddComponent<AudioListener>();
        return go.AddComponent<Camera>();
    }

    public static PhotonView View(GameObject go, int sceneViewId)
    {
        PhotonView pv = go.AddComponent<PhotonView>();
        // Prefabs pass 0. Scene objects in the level pass the fixed IDs 1 to 5, which are all
        // different.
        pv.viewID = sceneViewId;
        return pv;
    }

    public static T Box<T>(GameObject go, Vector3 size, bool trigger) where T : Collider
    {
        // T can be any Collider with a size; BuildPlayer also uses this helper for its
        // CharacterController.
        T c = go.AddComponent<T>();
        c.size = size;
        c.isTrigger = trigger;
        return c;
    }

    /// <summary>
    /// Registers the template with Engine and returns the same object, so a field can be assigned
    /// and registered in one step.
    /// </summary>
    static GameObject Prefab(GameObject template)
    {
        Engine.AddPrefab(template);
        return template;
    }

    // ------------------------------------------------------------------ prefabs

    public static GameObject NetworkPlayer, Pickup, Debris, VehicleBullet, Rocket;

    /// <summary>
    /// The order matters: Debris exists before the rocket stores it in m_PfbDebris, and Rocket
    /// exists before BuildPlayer puts it into every weapon projectile slot.
    /// </summary>
    static void BuildPrefabs()
    {
        // Small 0.2 m trigger pieces with a rigidbody, used by the rocket and by the vehicle's
        // wg_ExplodeIntoDebris.
        Debris = Make("pfb_debris", null, false);
        Box<BoxCollider>(Debris, Vector3.one * 0.2f, true);
        Debris.AddComponent<Rigidbody>();
        Debris.AddComponent<block3d_mp_deris>();
        Prefab(Debris);

        VehicleBullet = Make("pfb_BlueLaserBullet", null, false);
        Box<BoxCollider>(VehicleBullet, Vector3.one * 0.2f, true);
        // Gravity is off for both the laser bullet and the rocket.
        VehicleBullet.AddComponent<Rigidbody>().useGravity = false;
        VehicleBullet.AddComponent<wg_Projectile>();
        Prefab(VehicleBullet);

        Rocket = Make("rpg_rocket", null, false);
        Box<BoxCollider>(Rocket, Vector3.one * 0.3f, true);
        Rocket.AddComponent<Rigidbody>().useGravity = false;
        block3d_normal_projectile rocket = Rocket.AddComponent<block3d_normal_projectile>();
        rocket.m_ExplodePlayerOnImpact = true;
        rocket.m_CreateDebris = true;
        // Each rocket impact is set to make 3 pieces from the Debris template, with an explosion
        // force of 5.
        rocket.m_DebrisCnt = 3;
        rocket.m_ExplosionForce = 5;
        rocket.m_PfbDebris = Debris;
        Prefab(Rocket);

        Pickup = Make("PickUp_RPG", null, false);
        View(Pickup, 0);
        Box<BoxCollider>(Pickup, Vector3.one, true);
        // The pickup gets a 1 m trigger box, view ID 0, an empty m_PrefName and a child "mesh"
        // renderer; the scene pickup PickUp_Shotgun repeats the same setup.
        Pickup.AddComponent<block3d_pickup_obj>().m_PrefName = string.Empty;
        Make("mesh", Pickup.transform).AddComponent<MeshRenderer>();
        Prefab(Pickup);

        NetworkPlayer = BuildPlayer();
        Prefab(NetworkPlayer);
    }

    static GameObject BuildPlayer()
    {
        // The root is inactive and tagged Player; Program.Screen lists objects by that tag.
        GameObject p = Make("pfb_NetworkPlayer", null, false);
        p.tag = "Player";
        PhotonView pv = View(p, 0);
        CharacterController cc = Box<CharacterController>(p, new Vector3(1, 2, 1), false);
        FPSInputController input = p.AddComponent<FPSInputController>();
        // Input, motor, both MouseLooks and the audio source all start disabled, and most children
        // start inactive.
        input.enabled = false;
        CharacterMotor motor = p.AddComponent<CharacterMotor>();
        motor.enabled = false;
        MouseLook look = p.AddComponent<MouseLook>();
        look.enabled = false;
        p.AddComponent<AudioSource>().enabled = false;
        block3d_remoteHeadRot head = p.AddComponent<block3d_remoteHeadRot>();

        GameObject remote = Make("remote_character", p.transform, false);
        remote.AddComponent<MeshRenderer>();
        GameObject cam = Make("cam", p.transform, false);
        cam.transform.localPosition = new Vector3(0, 0.8f, 0);
        Camera(cam, true);
        cam.AddComponent<MouseLook>().enabled = false;
        GameObject collector = Make("collector", p.transform, false);
        // The collector trigger is 1.2 x 2.2 x 1.2, which is 0.1 m larger on every side than the 1
        // x 2 x 1 body, so it encloses the character controller.
        Box<BoxCollider>(collector, new Vector3(1.2f, 2.2f, 1.2f), true);
        block3d_PlayerPickUp pickup = collector.AddComponent<block3d_PlayerPickUp>();
        pickup.m_ParentPhotonView = pv;
        pickup.m_ParentCollider = cc;
        GameObject name = Make("txtMyName", p.transform);
        name.AddComponent<GUIText>();
        GameObject touchpads = Make("touchpads", p.transform, false);
        GameObject ragdoll = Make("ragdoll", p.transform, false);
        ragdoll.AddComponent<block3d_ragdoll>();
        Box<BoxCollider>(ragdoll, Vector3.one, false);
        ragdoll.AddComponent<Rigidbody>();

        brasania_weaponManager weapons = p.AddComponent<brasania_weaponManager>();
        // Two weapon children: blaster starts active and rpg starts inactive.
        weapons.m_Weapons = new[] { Make("blaster", p.transform), Make("rpg", p.transform, false) };
        // All six projectile slots share the single Rocket template.
        weapons.m_pfb_Rocket = weapons.m_pfb_Grenade = weapons.m_pfb_Laser = weapons.m_pfb_Flamer = weapons.m_pfb_Slimer = weapons.m_pfb_MegaLaser = Rocket;

        block3d_photonPlayerSync sync = p.AddComponent<block3d_photonPlayerSync>();
        sync.m_RemoteCharacter = remote;
        sync.m_TouchPads = touchpads;
        sync.m_LocalCam = cam;
        sync.m_Collector = collector;
        sync.m_txtMyName = name;
        sync.m_CC = cc;
        sync.m_FPSInputController = input;
        sync.m_CharacterMotor = motor;
        sync.m_MouseLook = look;
        sync.m_RemoteHeadScript = head;
        sync.m_RemoteWeaponManager = weapons;
        // m_LocalPlayerStuff is given the same remote_character object as m_RemoteCharacter.
        sync.m_LocalPlayerStuff = remote;

        brasania_PhotonHit hit = p.AddComponent<brasania_PhotonHit>();
        hit.m_Mesh = remote;
        hit.m_pfbRagDoll = ragdoll;
        // Returns the trigger BoxCollider added to the collector above.
        hit.m_CollectorCollider = collector.GetComponent<Collider>();
        sync.m_HitScript = hit;

        bg_EnterVehicle enter = p.AddComponent<bg_EnterVehicle>();
        // KeyCode.E is the key that Program's "key e" command presses and releases.
        enter.m_EnterVehicleKeyCode = KeyCode.E;
        enter.m_CC = cc;
        enter.m_PlayerMotor = input;
        // The Camera component added to cam by Camera(cam, true).
        enter.m_Cam = cam.GetComponent<Camera>();
        enter.m_LocalCharacter = remote;
        return p;
    }

    // ------------------------------------------------------------------ menu scene

    static void BuildMenu()
    {
        // The MenuManager object holds photon_mainmenu and is also the parent of every HUD
        // element. Buttons that call functions target it by name.
        GameObject root = Make("MenuManager", null);
        Transform hud = root.transform;
        photon_mainmenu menu = root.AddComponent<photon_mainmenu>();
        menu.m_pfb_NetworkPlayer = NetworkPlayer;
        // Parallel arrays: index 0 pairs the label Town with scene level_town and a room maximum
        // of 8 players.
        menu.m_LevelNames = new[] { LevelName };
        menu.m_SceneNames = new[] { LevelScene };
        menu.m_RoomPlayerMax = new[] { 8 };
        menu.m_SinglePlayerObjects = new GameObject[0];
        menu.m_txtKilledBy = Text("txtKilledBy", hud, 0.5f, 0.9f);
        menu.m_txtRoundEnd = Text("txtRoundEnd", hud, 0.5f, 0.8f);
        menu.m_OnlinePlayers = Text("txtOnlinePlayers", hud, 0.02f, 0.98f);
        menu.m_ScoreLblGUI = Text("txtScoreLbl", hud, 0.8f, 0.98f, "Score");
        menu.m_ScoreGUI = Text("txtScore", hud, 0.9f, 0.98f);
        menu.m_txtPhotonError = Text("txtPhotonError", hud, 0.5f, 0.5f);
        menu.m_txtPunLevelName = Text("txtPunLevelName", hud, 0.5f, 0.95f);
        BRASANIA_ONGUI_TESTER timer = Make("SinglePlayerScore", hud).AddComponent<BRASANIA_ONGUI_TESTER>();
        // The score object starts with m_StartedMatch already true.
        timer.m_StartedMatch = true;
        menu.m_TrackScore = timer;
        // The health bar and the multiplayer button are navigation buttons, with no target and no
        // function.
        menu.m_Healthbar = Button("healthbar", hud, 0.1f, 0.05f, null, null).gameObject;
        menu.m_btnMultiplayer = Button("btnMultiplayer", hud, 0.5f, 0.6f, null, null).gameObject;

        // These names are functions looked up on root, where photon_mainmenu sits.
        Button("btnCreateRoom", hud, 0.25f, 0.15f, root, "AttemptCreateRoom0");
        Button("btnJoinRandom", hud, 0.5f, 0.15f, root, "AttemptJoinRandom");
        block3d_gui_btn go = Button("btnGo", hud, 0.75f, 0.15f, root, "OnBtnGo_Clicked");
        // btnGo is set to be visible only in PeerState.Joined. It carries a GUIText that reads
        // "GO" when active and an empty string otherwise.
        block3d_hideIfPhotonState goState = go.gameObject.AddComponent<block3d_hideIfPhotonState>();
        goState.m_OnlyVisOnState = PeerState.Joined;
        goState.m_btnScript = go;
        goState.m_btnText = go.gameObject.AddComponent<GUIText>();
        goState.m_ActivePUNStr = "GO";
        goState.m_InactivePUNStr = string.Empty;

        Make("PlayerName", hud).AddComponent<block3d_PlayerName>();
        Make("RoomList", hud).AddComponent<block3d_photon_availablerooms>().m_LevelToFilter = LevelScene;
        // The scoreboard box is at pixel (300, 40) and is 200 wide by 150 high.
        Make("Scoreboard", hud).AddComponent<block3d_displayGameStats>().m_BoxPos = new Rect(300, 40, 200, 150);

        GameObject intro = Make("Intro", null);
        // One clip named "Default Take" with a length argument of 1. wg_LoadSceneOnAnimComplete is
        // pointed at the staging scene registered in Build.
        intro.AddComponent<Animation>().AddClip(new AnimationClip("Default Take", 1f), "Default Take");
        intro.AddComponent<wg_LoadSceneOnAnimComplete>().m_SceneName = StagingScene;
        Camera(Make("MenuCam", null), true);
    }

    // ------------------------------------------------------------------ level scene

    public static int LevelViews = 5;

    /// <summary>
    /// Hover1's position and the point every spawn point turns to. Worked number: (0, 1, 29) lies
    /// 19 m from it along z; minus the trigger's half length of 3, that leaves 16 m.
    /// </summary>
    static readonly Vector3 HoverPosition = new Vector3(0, 1, 10);
    // Each spawn point faces Hover1 (trigger 4 x 6) from 16 m off the trigger's side.
    public static readonly Vector3[] SpawnPoints = { new Vector3(0, 1, 29), new Vector3(-18, 1, 10) };

    /// <summary>
    /// Uses view IDs 1 to 5, one for each object: Level 1, Spawner 2, Chat 3, Hover1 4 and
    /// PickUp_Shotgun 5. This matches LevelViews = 5.
    /// </summary>
    static void BuildLevel()
    {
        GameObject ground = Make("Ground", null);
        ground.tag = "LevelGeometry";
        ground.transform.position = new Vector3(0, -0.5f, 0);
        // The ground is 400 x 1 x 400, centred at y -0.5, so its top surface lies at y 0.
        Box<BoxCollider>(ground, new Vector3(400, 1, 400), false);

        for (int i = 0; i < SpawnPoints.Length; i++)
        {
            GameObject sp = Make("SpawnPoint" + i, null);
            sp.transform.position = SpawnPoints[i];
            // The spawn points and HoverPosition all share y 1, so LookAt gives them only a yaw
            // and no tilt.
            sp.transform.LookAt(HoverPosition);
            sp.AddComponent<bg_Spawnpoint>();
        }

        GameObject roomCam = Make("RoomCam", null);
        // The room camera sits 20 m up and 40 m behind the origin. bg_RoomCam gets a rotation of
        // (0, 20, 0), speed 4 and idle time 1.
        roomCam.transform.position = new Vector3(0, 20, -40);
        Camera(roomCam, true);
        bg_RoomCam rc = roomCam.AddComponent<bg_RoomCam>();
        rc.m_CamAnimationRot = new Vector3(0, 20, 0);
        rc.m_CamAnimationSpeed = 4;
        rc.m_CamAnimationIdleTime = 1;

        GameObject spawner = Make("Spawner", null);
        View(spawner, 2);
        block3d_ObjectSpawner os = spawner.AddComponent<block3d_ObjectSpawner>();
        // One spawnable entry: the PickUp_RPG template, with a minimum count of 1, a chance of 1
        // and a distance of 1 from the spawner.
        os.m_Spawnables = new[] { new SpawnableGO { m_Name = "rpg", m_Prefabs = new[] { Pickup }, m_MinCount = 1, m_Chance = 1, m_DisFromSpawner = 1 } };

        GameObject chat = Make("Chat", null);
        View(chat, 3);
        chat.AddComponent<block3d_mp_ChatSystem>().m_LblScale = 0.03f;

        GameObject shotgun = Make("PickUp_Shotgun", null);
        // Unlike PickUp_RPG, which is a registered template, this pickup is placed directly in the
        // scene at (10, 1, 0).
        shotgun.transform.position = new Vector3(10, 1, 0);
        View(shotgun, 5);
        Box<BoxCollider>(shotgun, Vector3.one, true);
        shotgun.AddComponent<block3d_pickup_obj>().m_PrefName = string.Empty;
        Make("mesh", shotgun.transform).AddComponent<MeshRenderer>();

        BuildVehicle();
        BuildVehicleControls();

        // Last, so the other objects are awake when it hands the level to the menu manager.
        GameObject single = Make("SinglePlayerEnemies", null);
        GameObject level = Make("Level", null);
        View(level, 1);
        photon_level pl = level.AddComponent<photon_level>();
        pl.m_LevelObjects = new GameObject[0];
        // The empty SinglePlayerEnemies object is the whole single-player list. The level-object
        // and turret lists are empty arrays.
        pl.m_SinglePlayer = new[] { single };
        pl.m_Turrets = new MonoBehaviour[0];
    }

    static void BuildVehicle()
    {
        // Tagged driveable and placed at HoverPosition.
        GameObject v = Make("Hover1", null);
        v.tag = "driveable";
        v.transform.position = HoverPosition;
        Box<BoxCollider>(v, new Vector3(4, 2, 6), true);
        // The solid box (3 x 1.5 x 5) sits inside the trigger box (4 x 2 x 6), which reaches 0.5 m
        // further on each side in x and z and 0.25 m further in y.
        Box<BoxCollider>(v, new Vector3(3, 1.5f, 5), false);
        Rigidbody rb = v.AddComponent<Rigidbody>();
        // The rigidbody starts kinematic.
        rb.isKinematic = true;
        PhotonView pv = View(v, 4);
        MeshRenderer body = v.AddComponent<MeshRenderer>();

        bg_Vehicle veh = v.AddComponent<bg_Vehicle>();
        // m_PlayerResetOffset is 4 m along x.
        veh.m_PlayerResetOffset = new Vector3(4, 0, 0);
        GameObject vcam = Make("VehicleCam", v.transform, false);
        // The vehicle cam is inactive, 3 m up and 8 m behind the hull, and tagged MainCamera.
        vcam.transform.localPosition = new Vector3(0, 3, -8);
        Camera(vcam, true);
        veh.m_VehicleCam = vcam;
        GameObject driver = Make("Driver", v.transform, false);
        veh.m_Driver = driver;
        veh.m_DriverSkin = driver.AddComponent<SkinnedMeshRenderer>();
        // The driver child starts inactive, with a SkinnedMeshRenderer and one blank player
        // material.
        veh.m_PlayerSkins = new[] { new Material() };
        GameObject barrel = Make("Barrel", v.transform);
        // The hull's trigger is 6 m long, so its front lies at 3 m; the barrel at 3.5 m sits 0.5 m
        // beyond it.
        barrel.transform.localPosition = new Vector3(0, 0, 3.5f);
        wg_barrel wb = barrel.AddComponent<wg_barrel>();
        wb.m_Projectile = VehicleBullet;
        wb.m_ProjectileSpeed = 2000;
        veh.m_Barrels = new[] { wb };
        GameObject seat = Make("Seat", v.transform);
        seat.transform.localPosition = new Vector3(0, 0.5f, 0);
        seat.AddComponent<bg_VehicleSeat>().m_ParentVehicle = veh;

        wg_HoverControl hc = v.AddComponent<wg_HoverControl>();
        // The orientation and movement components sit on the vehicle object itself and act on its
        // rigidbody in FixedUpdate.
        hc.Orientation = v.AddComponent<HoverOrientation>();
        hc.Movement = v.AddComponent<MovementEngine>();
        wg_HoverMotor motor = v.AddComponent<wg_HoverMotor>();
        motor.enabled = false;
        // Tuned for the town: it hovers about where it stands and gains 10 m/s each second.
        motor.m_hoverHeight = 1.5f;
        motor.m_HoverForce = 30f;
        // This one chained assignment sets both the wg_HoverMotor speed and the MovementEngine
        // speed to 5, replacing MovementEngine's default of 90.
        motor.m_MovementSpeed = hc.Movement.m_MovementSpeed = 5f;

        wg_PhotonRemoteDisabler rd = v.AddComponent<wg_PhotonRemoteDisabler>();
        rd.m_PV = pv;
        rd.m_RB = rb;
        // Only hc and motor are listed for wg_PhotonRemoteDisabler to disable.
        rd.m_MBsToDisable = new MonoBehaviour[] { hc, motor };

        wg_VehicleHP hp = v.AddComponent<wg_VehicleHP>();
        hp.m_PV = pv;
        // Only the vehicle body is listed for the colour change, and Debris is its explosion
        // template.
        hp.m_MeshRenderersToChangeColor = new[] { body };
        v.AddComponent<wg_ExplodeIntoDebris>().m_PfbDebris = Debris;
    }

    /// <summary>
    /// Five wg_Joystick controls, each on a 160 x 48 GUITexture. The buttons are stacked at x 0.85:
    /// shoot at 0.4, enter at 0.5, exit at 0.6. On a 480-pixel-high screen, 0.1 of the height is 48
    /// px, so neighbouring buttons just touch.
    /// </summary>
    static void BuildVehicleControls()
    {
        GameObject root = Make("VehicleControls", null);
        wg_VehicleController vc = root.AddComponent<wg_VehicleController>();
        vc.m_JoystickLeft = Texture("JoystickLeft", root.transform, 0.15f, 0.2f).gameObject.AddComponent<wg_Joystick>();
        vc.m_JoystickRight = Texture("JoystickRight", root.transform, 0.85f, 0.2f).gameObject.AddComponent<wg_Joystick>();
        vc.m_BtnEnterVehicle = Texture("btnEnterVehicle", root.transform, 0.85f, 0.5f).gameObject.AddComponent<wg_Joystick>();
        vc.m_BtnExitVehicle = Texture("btnExitVehicle", root.transform, 0.85f, 0.6f).gameObject.AddComponent<wg_Joystick>();
        vc.m_btnShoot = Texture("btnShoot", root.transform, 0.85f, 0.4f).gameObject.AddComponent<wg_Joystick>();
        // wg_DriverUI gets an empty m_NormalControls list.
        root.AddComponent<wg_DriverUI>().m_NormalControls = new GameObject[0];
    }
}
