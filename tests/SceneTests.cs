/*
 * Tests single scene components in isolation with xUnit: GUI buttons and visibility toggles,
 * layout and HUD helpers, name labels, camera and ragdoll effects, scene loaders, small world
 * props and TimeKeeper. Most tests build bare GameObjects with Go or Inactive, attach the
 * component under test and wire its public fields. They then advance time with Frames and assert
 * on transforms, activity, GUI.Drawn text or Gizmos.Drawn output. Btn gives a button a fixed
 * screen box that Press(Mid) hits. JoinOffline puts PhotonNetwork into an offline room, so
 * components that check for a room see one.
 */
using System.Collections.Generic;
using ExitGames.Client.DemoParticle;
using UnityEngine;
using Xunit;

/// <summary>Jobs 35 to 42: UI and scene helpers, world objects, TimeKeeper.</summary>
public class SceneTests : World
{
    /// <summary>
    /// Half of 1024 by 768, where Press lands on a Btn button; Press(Vector3.zero) serves as a
    /// miss.
    /// </summary>
    static Vector3 Mid = new Vector3(512, 384, 0);

    /// <summary>
    /// Creates an active object, at the origin unless a position is given.
    /// </summary>
    static GameObject Go(string name, float x = 0, float y = 0, float z = 0)
    {
        GameObject g = new GameObject(name);
        g.transform.position = new Vector3(x, y, z);
        return g;
    }

    static block3d_gui_btn Btn(BTN_TYPE type)
    {
        GameObject g = Go("btn", 0.5f, 0.5f);
        // The GUITexture sits at viewport (0.5, 0.5) with inset (-80, -24, 160, 48), giving a 160
        // by 48 pixel box centred on that point.
        g.AddComponent<GUITexture>().pixelInset = new Rect(-80, -24, 160, 48);
        var b = g.AddComponent<block3d_gui_btn>();
        // The enable and disable arrays are empty rather than null, and level 'Next' matches the
        // scene GuiBtn_Tap registers.
        b.m_BtnType = type; b.m_LevelToLoad = "Next"; b.m_GUI_ToEnable = b.m_GUI_ToDisable = new GameObject[0];
        return b;
    }

    /// <summary>
    /// Offline mode lets CreateRoom succeed without a server, giving a joined room.
    /// </summary>
    static void JoinOffline() { PhotonNetwork.offlineMode = true; PhotonNetwork.CreateRoom("r"); }

    [Fact]
    public void GuiBtn_Click_TogglesListsAndCalls()
    {
        GameObject shown = Inactive("shown"), hidden = Go("hidden"), target = Go("target");
        target.AddComponent<DontShowFirstTime>();
        block3d_gui_btn b = Btn(BTN_TYPE.callfunction);
        b.m_GUI_ToEnable = new[] { shown }; b.m_GUI_ToDisable = new[] { hidden };
        b.m_FunctionGameObject = target; b.m_FuncName = "Activate";
        // A press at the origin misses and changes nothing. A press at Mid enables 'shown',
        // disables 'hidden' and calls Activate on the target, whose DontShowFirstTime hides it.
        Press(Vector3.zero);
        Assert.True(hidden.activeSelf);
        Press(Mid);
        Assert.True(shown.activeSelf && !hidden.activeSelf && !target.activeSelf);
        // Deactivate turns the button's own object off.
        b.Deactivate();
        Assert.False(b.gameObject.activeSelf);
    }

    [Fact]
    public void GuiBtn_Tap_LoadsLevelOnBeganOnly()
    {
        Engine.AddScene("Next", () => Go("NextRoot"));
        Btn(BTN_TYPE.loadlevel);
        // On Android neither the mouse press nor a Moved touch loads anything; only a Began touch
        // over the button loads 'Next'.
        Application.platform = RuntimePlatform.Android;
        Press(Mid);
        Input.SetTouches(new Touch { position = Mid, phase = TouchPhase.Moved });
        Frames(0.04f);
        Assert.Equal("", Application.loadedLevelName);
        Input.SetTouches(new Touch { position = Mid, phase = TouchPhase.Began });
        Frames(0.02f);
        Assert.Equal("Next", Application.loadedLevelName);
    }

    [Fact]
    public void GuiBtn_DestroyAll_KeepsThreeRoots()
    {
        // Log messages are captured to check the one wg_DestroyPlayerOnQuit writes during the
        // destroy-all.
        var logs = new List<string>();
        Application.RegisterLogCallback((m, s, t) => logs.Add(m));
        GameObject guys = Go("Guys"), cam = Go("Camera"), loading = Go("_txtLoading"), other = Go("Other"), child = Go("child");
        child.transform.parent = other.transform;
        loading.AddComponent<wg_DestroyPlayerOnQuit>();
        Btn(BTN_TYPE.loadlevel).m_DestroyAll = true;
        Press(Mid);
        // The press destroys Other and its child, while Guys, Camera and _txtLoading remain.
        // Destroyed objects compare equal to null through Unity's overloaded operator, and the
        // survivors convert to true.
        Assert.True(other == null && child == null && guys && cam && loading);
        Assert.Contains("Cant find VE on Player", logs);
    }

    [Fact]
    public void HideIf_OnJoin_SwapsVisibility()
    {
        GameObject mp = Go("mp"), sp = Go("sp"), btn = Go("btn");
        mp.AddComponent<block3d_hideIfMultiplayer>();
        sp.AddComponent<block3d_hideIfMultiplayer>().invert = true;
        var st = btn.AddComponent<block3d_hideIfPhotonState>();
        st.m_OnlyVisOnState = PeerState.Joined; st.m_ActivePUNStr = "GO"; st.m_InactivePUNStr = "wait";
        st.m_btnText = btn.AddComponent<GUIText>(); st.m_btnScript = btn.AddComponent<DontShowFirstTime>();
        // Before any room, the plain hider stays visible and the inverted one is hidden. The
        // button script is off and shows m_InactivePUNStr.
        Frames(0.04f);
        Assert.True(mp.activeSelf && !sp.activeSelf && !st.m_btnScript.enabled);
        Assert.Equal("wait", st.m_btnText.text);
        // After the offline join reaches Joined, the plain hider hides, the script is enabled and
        // the text switches to m_ActivePUNStr.
        JoinOffline();
        Frames(0.04f);
        Assert.True(!mp.activeSelf && st.m_btnScript.enabled);
        Assert.Equal("GO", st.m_btnText.text);
    }

    [Fact]
    public void Helpers_ScaleTimerHp_Work()
    {
        // SCALE fits the 512 by 384 design into the screen at one uniform factor and centres it.
        // At 1024 by 600 the factor is min(1024/512, 600/384) = 1.5625, giving 800 by 600 at x
        // offset (1024 - 800) / 2 = 112. At 1024 by 1024 it is min(2, 2.67) = 2, giving 1024 by
        // 768 at y offset (1024 - 768) / 2 = 128.
        Rect design = new Rect(0, 0, 512, 384);
        Screen.SetResolution(1024, 600, false);
        Assert.Equal(new Rect(112, 0, 800, 600), BRASANIA_HELPERS.SCALE(design));
        Screen.SetResolution(1024, 1024, false);
        Assert.Equal(new Rect(0, 128, 1024, 768), BRASANIA_HELPERS.SCALE(design));
        JoinOffline();
        GameObject cam = Go("cam");
        cam.AddComponent<Camera>().tag = "MainCamera";
        // With m_StartedMatch set, one 125 s frame shows as 02:05, two minutes and five seconds.
        Go("timer").AddComponent<BRASANIA_ONGUI_TESTER>().m_StartedMatch = true;
        GameObject p = Go("player");
        p.AddComponent<PhotonView>();
        var s = p.AddComponent<brasania_PlayerStats>();
        Engine.Frame(125f);
        Assert.Contains("02:05", GUI.Drawn);
        // 99 damage leaves 'HP = 1', so the stats start at 100.
        s.ReceiveDmg(99);
        Frames(0.02f);
        Assert.Contains("HP = 1", GUI.Drawn);
        // The last point of damage destroys the player even with the main camera switched off.
        cam.SetActive(false);
        s.ReceiveDmg(1);
        Frames(0.02f);
        Assert.True(p == null);
    }

    [Fact]
    public void NameLabels_SeenPastPlayer_ShowName()
    {
        // The camera at (0, 1, -10), tilted 5 degrees down, looks along +z at Enemy7 on the
        // origin, and the Player-tagged box at (0, 0, -8) lies between them.
        GameObject cam = Go("cam", 0, 1, -10), me = Go("Me", 0, 0, -8), enemy = Go("Enemy7");
        cam.AddComponent<Camera>().tag = "MainCamera";
        cam.transform.rotation = Quaternion.Euler(5, 0, 0);
        me.tag = "Player";
        me.AddComponent<BoxCollider>();
        enemy.AddComponent<MeshRenderer>();
        var vis = enemy.AddComponent<block3d_VisibilityDetection>();
        vis.m_PlayerTransform = enemy.transform; vis.m_Target = enemy; vis.m_Lbl = Go("lbl").AddComponent<GUIText>();
        var hover = enemy.AddComponent<block3d_HoverLabel>();
        hover.m_VisObj = vis; hover.m_MyNetworkPlayer = enemy; hover.m_Lbl = Go("hl").AddComponent<GUIText>();
        var stats = Go("stats").AddComponent<wg_MPPlayerStats>();
        stats.m_PlayerGo = enemy; stats.m_txtName = stats.gameObject.AddComponent<UnityEngine.UI.Text>();
        Frames(0.04f);
        // All three components show the enemy's object name. The visibility label sits near
        // viewport x 0.5 because the enemy is straight ahead. The stats panel copies the camera's
        // rotation.
        Assert.True(vis.m_Lbl.enabled && hover.m_Lbl.enabled);
        Assert.Equal("Enemy7Enemy7Enemy7", vis.m_Lbl.text + hover.m_Lbl.text + stats.m_txtName.text);
        Assert.InRange(vis.m_Lbl.transform.position.x, 0.49f, 0.51f);
        Assert.Equal(cam.transform.rotation, stats.transform.rotation);
        // With the Player object inactive, both labels turn off.
        me.SetActive(false);
        Frames(0.04f);
        Assert.False(vis.m_Lbl.enabled || hover.m_Lbl.enabled);
    }

    [Fact]
    public void FadeAndHead_EaseToTargets()
    {
        Go("fade").AddComponent<block3d_camera_fade>();
        GameObject head = Go("head");
        var rot = Go("p").AddComponent<block3d_remoteHeadRot>();
        rot.m_RemoteHead = head; rot.m_HeadRotX = 30; rot.m_TweenSpeed = 0.5f;
        // After 1.5 s the fade's GUITexture is near half alpha, and the head's local z angle has
        // eased toward m_HeadRotX of 30 without passing 30.01.
        Frames(1.5f);
        Assert.InRange(Object.FindObjectOfType<GUITexture>().color.a, 0.45f, 0.55f);
        Assert.InRange(head.transform.localEulerAngles.z, 25f, 30.01f);
    }

    [Fact]
    public void Ragdoll_PushLoosenGo_CamFades()
    {
        GameObject body = Go("ragdoll"), chest = Go("chest"), cam = Inactive("cam");
        chest.transform.parent = body.transform;
        var rb = chest.AddComponent<Rigidbody>();
        var c = chest.AddComponent<BoxCollider>();
        var r = body.AddComponent<block3d_ragdoll>();
        r.m_Chest = chest; r.m_Force = 100; r.m_Cam = cam;
        // The push on m_Chest with force 100 gives the chest upward velocity within 0.1 s.
        Frames(0.1f);
        Assert.True(rb.velocity.y > 0);
        // After SetCamOn(false): by 1.5 s the camera is active with fade alpha above 0.4. By 2 s
        // the chest collider is a trigger, the body is not kinematic and the fade is gone. By 2.6
        // s the ragdoll root is destroyed.
        r.SetCamOn(false);
        Frames(1.5f);
        Assert.True(cam.activeSelf && r.m_fade.GetComponent<GUITexture>().color.a > 0.4f);
        Frames(0.5f);
        Assert.True(c.isTrigger && !rb.isKinematic && r.m_fade == null);
        Frames(0.6f);
        Assert.True(body == null);
    }

    [Fact]
    public void RoomCam_InRoom_Swings()
    {
        // Outside a room, bg_RoomCam switches its own object off.
        GameObject lone = Go("lone");
        lone.AddComponent<bg_RoomCam>();
        Frames(0.02f);
        Assert.False(lone.activeSelf);
        EnterLevel();
        Transform cam = Object.FindObjectOfType<bg_RoomCam>().transform;
        // In the level the camera swings to yaw 20 by 4.1 s and to 340, that is -20, about 5.1 s
        // later.
        Frames(4.1f);
        Assert.InRange(cam.localEulerAngles.y, 19.5f, 20.5f);
        Frames(5.1f);
        Assert.InRange(cam.localEulerAngles.y, 339.5f, 340.5f);
    }

    [Fact]
    public void SceneHelpers_LoadsHidesAndLocks()
    {
        // Scene A holds a debugAttachScreen pointing at B, which is empty.
        Engine.AddScene("A", () => Go("a").AddComponent<debugAttachScreen>().level = "B");
        Engine.AddScene("B", () => { });
        GameObject intro = Go("intro");
        // With a 1 s 'Default Take' clip, A is not loaded at 0.9 s while the clip plays, and is
        // loaded by 1.1 s.
        intro.AddComponent<Animation>().AddClip(new AnimationClip("Default Take", 1f), "Default Take");
        intro.AddComponent<wg_LoadSceneOnAnimComplete>().m_SceneName = "A";
        Frames(0.9f);
        Assert.True(intro.animation.IsPlaying("Default Take") && Application.loadedLevelName == "");
        Frames(0.2f);
        Assert.Equal("A", Application.loadedLevelName);
        // A touch is ignored on the default platform; once the platform is IPhonePlayer, the same
        // touch loads B.
        Input.SetTouches(new Touch());
        Frames(0.04f);
        Assert.Equal("A", Application.loadedLevelName);
        Application.platform = RuntimePlatform.IPhonePlayer;
        Frames(0.02f);
        Assert.Equal("B", Application.loadedLevelName);

        // 'kept' gets wg_DeleteIfEditor before isEditor is set and survives. 'gone' gets it
        // afterwards and is destroyed, which the last check confirms along with one remaining
        // instance.
        Go("kept").AddComponent<wg_DeleteIfEditor>();
        Application.isEditor = true;
        GameObject gone = Go("gone"), once = Go("once"), moved = Go("moved", 1, 1, 7), lockGo = Inactive("lock");
        gone.AddComponent<wg_DeleteIfEditor>();
        // DontShowFirstTime hides the object on the first Activate only; after reactivation, a
        // second Activate leaves it active.
        once.AddComponent<DontShowFirstTime>();
        once.SendMessage("Activate");
        once.SetActive(true);
        once.SendMessage("Activate");
        Assert.True(once.activeSelf);
        // Activating lockGo detaches it from a parent at (5, 5, 5) and puts it at the origin
        // immediately.
        lockGo.transform.parent = Go("parent", 5, 5, 5).transform;
        lockGo.AddComponent<brasania_lockPos>().m_reposGos = new List<REPOS_GAMEOBJECT> { new REPOS_GAMEOBJECT { GO = moved, Pos = new Vector2(3, 4) } };
        lockGo.SetActive(true);
        Assert.True(lockGo.transform.parent == null && lockGo.transform.position == Vector3.zero);
        Frames(0.02f);
        // Pos (3, 4) replaces the x and y of 'moved', and its z of 7 is kept.
        Assert.Equal(new Vector3(3, 4, 7), moved.transform.position);
        Assert.True(gone == null && Object.FindObjectOfType<wg_DeleteIfEditor>());
    }

    [Fact]
    public void WorldObjects_BlinkChickenAnimSync()
    {
        // A red and blue blink with a 0.1 s interval is red at 0.04 s and blue at the later check.
        var blink = Go("blink").AddComponent<BlinkColors>();
        blink.gameObject.AddComponent<MeshRenderer>();
        blink.color1 = Color.red; blink.color2 = Color.blue; blink.interval = 0.1f;
        // Two chickens stand on a LevelGeometry-tagged ground box. The unrotated one is expected
        // to advance along +z; the one turned 90 degrees about y goes along +x, keeping z near 0.
        Go("ground").AddComponent<BoxCollider>().tag = "LevelGeometry";
        GameObject chicken = Go("chicken"), body = Go("body"), anim = Go("anim"), turned = Go("turned");
        chicken.AddComponent<BoxCollider>();
        chicken.AddComponent<wg_Chicken>();
        turned.transform.rotation = Quaternion.Euler(0, 90, 0);
        turned.AddComponent<BoxCollider>();
        turned.AddComponent<wg_Chicken>();
        anim.transform.parent = body.transform;
        var a = anim.AddComponent<Animation>();
        a.AddClip(new AnimationClip("idle", 1), "idle");
        a.AddClip(new AnimationClip("walk", 1), "walk");
        anim.AddComponent<bg_AnimationSync>();
        Frames(0.04f);
        Assert.Equal(Color.red, blink.renderer.material.color);
        // Moving the parent 0.1 units every 0.02 s, 5 units per second, switches the child
        // animation to 'walk'; 0.3 s without motion brings back 'idle'.
        for (int i = 0; i < 5; i++) { body.transform.position += Vector3.right * 0.1f; Frames(0.02f); }
        Assert.True(a.IsPlaying("walk"));
        Frames(0.3f);
        Assert.Equal(Color.blue, blink.renderer.material.color);
        Assert.True(a.IsPlaying("idle") && chicken.transform.position.z > 0.2f);
        Assert.True(turned.transform.position.x > 0.2f && Mathf.Abs(turned.transform.position.z) < 0.01f);
    }

    [Fact]
    public void WorldObjects_BladesPlotterDoor()
    {
        Application.isEditor = true;
        GameObject blade = Go("blade");
        var arm = Go("arm").AddComponent<Animation>();
        arm.AddClip(new AnimationClip("ChainSawAttack", 1), "ChainSawAttack");
        var cutter = Go("cutter").AddComponent<bg_cod_mp_lasercutter>();
        cutter.m_ArmAnimation = arm; cutter.m_Blades = new[] { blade };
        // Entries are split by ';' and numbers by '_'. 'bad' and '4_x_6' draw nothing, and the
        // valid ones become red spheres with the value 2 at their first and third numbers, y fixed
        // at -34.4. So '1_2_3' becomes (1.0, -34.4, 3.0) and '7_8_9' (7.0, -34.4, 9.0).
        Go("plot").AddComponent<bg_FallingBugPlotter>().debugvals = "1_2_3;bad;4_x_6;7_8_9";
        // While the arm plays ChainSawAttack the cutter shows its blades; disabling the cutter
        // hides them at once.
        arm.Play("ChainSawAttack");
        Frames(0.04f);
        Assert.True(blade.activeSelf);
        cutter.enabled = false;
        Assert.False(blade.activeSelf);
        string red = " 2 RGBA(1.000, 0.000, 0.000, 1.000)";
        Assert.Equal(new[] { "Sphere (1.0, -34.4, 3.0)" + red, "Sphere (7.0, -34.4, 9.0)" + red }, Gizmos.Drawn);

        GameObject zone = Go("zone"), d1 = Go("d1"), d2 = Go("d2"), player = Go("player");
        zone.AddComponent<BoxCollider>().isTrigger = true;
        var sound = zone.AddComponent<AudioSource>();
        var door = zone.AddComponent<DoorTrigger>();
        // The player box overlapping the trigger at the origin opens the doors. The sound starts
        // and door1 and door2 slide 2 units apart along direction.
        door.door1 = d1.transform; door.door2 = d2.transform; door.direction = Vector3.right; door.distance = 2; door.speed = 0.2f;
        player.tag = "Player";
        player.AddComponent<BoxCollider>();
        Frames(0.4f);
        Assert.True(sound.isPlaying);
        Assert.Equal(new[] { Vector3.right * 2, Vector3.right * -2 }, new[] { d1.transform.position, d2.transform.position });
        // Moving the player 20 units away closes the doors, door1 back at the origin within 0.4 s.
        player.transform.position = Vector3.right * 20;
        Frames(0.4f);
        Assert.Equal(Vector3.zero, d1.transform.position);
    }

    [Fact]
    public void TimeKeeper_IntervalOrForced_NotDisabled()
    {
        // With a 50 ms interval, ShouldExecute is false at once and true after 80 ms. Reset
        // restarts the interval, assigning true forces it, and IsEnabled false makes it false even
        // when forced.
        var k = new TimeKeeper(50);
        Assert.False(k.ShouldExecute);
        System.Threading.Thread.Sleep(80);
        Assert.True(k.ShouldExecute);
        k.Reset();
        Assert.False(k.ShouldExecute);
        k.ShouldExecute = true;
        Assert.True(k.ShouldExecute);
        k.IsEnabled = false;
        Assert.False(k.ShouldExecute);
    }
}
