/*
 * Tests service integrations with xUnit: remote config, exception logging, a promo button, ads,
 * local notifications, replay recording, social sign-in, support mail and URL opening. Components
 * are mostly added to an inactive object from Inactive, configured, then activated, so their
 * startup code sees the set fields. Results show up in PlayerPrefs, the saved bg3d.xml, lines in
 * LogFile, console output captured by Out, or messages caught by Recv. Asynchronous work is
 * awaited with Until or the wall-clock Wait.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Jobs 24 to 31: config server, bug logger, promo, ads, notifications, Everyplay, social, support mail and URLs.</summary>
public class ServiceTests : World
{
    /// <summary>
    /// Catches the config server's ad messages on its GameObject. 'type2 timer90' means ad type 2,
    /// then a timer of 90, so a check for 'timer' means both have arrived.
    /// </summary>
    public class Recv : MonoBehaviour
    {
        public string Got = "";
        void SetAdType(string v) { Got += "type" + v + " "; }
        void SetAdTimer(string v) { Got += "timer" + v; }
    }

    static string Out(Action a)
    {
        // Console output goes to a StringWriter during the action. The finally restores the old
        // writer even if the action throws, so later tests keep their console.
        TextWriter old = Console.Out;
        StringWriter w = new StringWriter();
        Console.SetOut(w);
        try { a(); } finally { Console.SetOut(old); }
        return w.ToString();
    }

    /// <summary>
    /// Measures real time with DateTime.Now rather than frames, until s seconds have passed.
    /// </summary>
    static void Wait(double s)
    {
        DateTime end = DateTime.Now.AddSeconds(s);
        Until(() => DateTime.Now > end);
    }

    /// <summary>
    /// Fields are set while the object is inactive, so they are in place when activation starts the
    /// component. Recv is added afterwards and still catches the later ad messages. kills are the
    /// default per-level kill targets.
    /// </summary>
    static Recv Config(string id, bool testing, params int[] kills)
    {
        GameObject go = Inactive("Config");
        block3d_ConfigServer c = go.AddComponent<block3d_ConfigServer>();
        c.m_BundleID = "com.example.game";
        c.m_id = id;
        c.testing = testing;
        c.m_DefaultMpKills = kills;
        go.SetActive(true);
        return go.AddComponent<Recv>();
    }

    /// <summary>
    /// Kill targets for levels 0 to 5; a missing key reads as 0.
    /// </summary>
    static int[] Kills() { return Enumerable.Range(0, 6).Select(i => PlayerPrefs.GetInt("level_" + i + "_MpMaxKills")).ToArray(); }

    /// <summary>
    /// Null when no file was written, as the unknown-id test expects.
    /// </summary>
    static BlockGun3DConfig Saved() { return BlockGun3DConfig.Load(Path.Combine(Application.persistentDataPath, "bg3d.xml")); }

    [Fact]
    public void ConfigServer_FetchesXml_StoresSettingsAndSendsAds()
    {
        // The known id supplies ad type 2, timer 90, kill targets 12 to 24 and two more settings,
        // all stored in PlayerPrefs.
        Recv r = Config("bg123456", false);
        Until(() => r.Got.Contains("timer"));
        Assert.Equal("type2 timer90", r.Got);
        Assert.Equal(new[] { 12, 14, 18, 20, 22, 24 }, Kills());
        Assert.Equal(4, PlayerPrefs.GetInt("mp_death_ad_frequency"));
        Assert.Equal(45, PlayerPrefs.GetInt("mp_inactive_timeout"));

        // The bg3d.xml written by createXML is checked against its own fixed values, such as
        // Adtype 1 and a level 0 target of 16, not the ones just fetched.
        r.SendMessage("createXML");
        BlockGun3DConfig c = Saved();
        Assert.Equal(new[] { 1, 16, 16, 5, 30, 60 }, new[] { c.Adtype, c.level_0_MpMaxKills, c.level_5_MpMaxKills, c.mp_death_ad_frequency, c.mp_inactive_timeout, c.ad_timer });
    }

    [Fact]
    public void ConfigServer_UnknownIdKeepsPrefs_TestingUsesTestConfig_DefaultKillsSaved()
    {
        string err = null;
        // Only Error-level messages are kept, to tell when the unknown id's request has failed.
        Application.RegisterLogCallback((s, t, type) => { if (type == LogType.Error) err = s; });
        PlayerPrefs.SetInt("level_0_MpMaxKills", 7);
        // An unknown id sends no ad messages, keeps the stored target of 7 and writes no file.
        Recv bad = Config("nope", false, 1, 2, 3, 4, 5, 6);
        Until(() => err != null);
        Assert.Equal("", bad.Got);
        Assert.Equal(7, PlayerPrefs.GetInt("level_0_MpMaxKills"));
        Assert.Null(Saved());

        // In testing mode the same id gives ad type 3, timer 15 and targets 3 to 8.
        Recv r = Config("bg123456", true);
        Until(() => r.Got.Contains("timer"));
        Assert.Equal("type3 timer15", r.Got);
        Assert.Equal(new[] { 3, 4, 5, 6, 7, 8 }, Kills());

        // createXML on the config with defaults 1 to 6 saves the last default, 6, as the level 5
        // target.
        bad.SendMessage("createXML");
        Assert.Equal(6, Saved().level_5_MpMaxKills);
    }

    static string[] Lines(string tag)
    {
        // Wrapping each line in tabs lets a field be matched whole with tabs on both sides, the
        // first and last fields included.
        return File.Exists(LogFile) ? File.ReadAllLines(LogFile).Where(l => l.Contains(tag)).Select(l => "\t" + l + "\t").ToArray() : new string[0];
    }

    /// <summary>
    /// m_AppId is set before activation so that startup uses it.
    /// </summary>
    static void Logger(string app)
    {
        GameObject go = Inactive("Logger");
        go.AddComponent<wg_BugLogger>().m_AppId = app;
        go.SetActive(true);
    }

    [Fact]
    public void BugLogger_PostsOnlyLogsOfTheServerType()
    {
        PlayerPrefs.SetString("PlayerName", "Bob");
        // A fresh GUID tag keeps these lines apart from others in the shared log file.
        string tag = Guid.NewGuid().ToString("N");
        Logger("bg3d-exceptions");
        // Logs exceptions repeatedly until one is posted, since posting may start only once the
        // logger is ready.
        Until(() => { Debug.LogException(new Exception(tag + "a")); return Lines(tag + "a").Length > 0; });
        // The error is logged before the awaited exception, so once the exception line is in, a
        // missing error line shows errors are not posted for this app id.
        Debug.LogError(tag + "e");
        Debug.LogException(new Exception(tag + "x"));
        Until(() => Lines(tag + "x").Length > 0);
        Assert.Empty(Lines(tag + "e"));
        string line = Lines(tag + "x")[0];
        // The posted line carries app id, player name from PlayerPrefs, log type, platform and
        // exception text as separate fields.
        foreach (string f in new[] { "appid=bg3d-exceptions", "player_name=Bob", "player_logtype=Exception", "player_platform=WindowsPlayer", "player_log=System.Exception: " + tag + "x" })
            Assert.Contains("\t" + f + "\t", line);
    }

    [Fact]
    public void BugLogger_TypeZero_PostsNoErrors()
    {
        // After 1.5 s for startup, an error is logged and a further second passes with no line for
        // it.
        string tag = Guid.NewGuid().ToString("N");
        Logger("bg3d-off");
        Wait(1.5);
        Debug.LogError(tag);
        Wait(1);
        Assert.Empty(Lines(tag));
    }

    static PromoButton Promo()
    {
        // The button textures the icon child's renderer. The object gets a 0.02 s frame before
        // return, by which time the button may have destroyed itself.
        GameObject go = Inactive("Promo");
        GameObject icon = new GameObject("Icon");
        icon.AddComponent<MeshRenderer>();
        icon.transform.parent = go.transform;
        PromoButton p = go.AddComponent<PromoButton>();
        p.objectToTexture = icon;
        go.SetActive(true);
        Frames(0.02f);
        return p;
    }

    [Fact]
    public void Promo_SecondSession_ShowsIcon_ClickOpensStoreAndHides()
    {
        // A stored count of 1 makes this the second session: the count becomes 2, and the icon
        // gets a texture and is shown.
        PlayerPrefs.SetInt("numSessions", 1);
        PromoButton p = Promo();
        Renderer r = p.objectToTexture.renderer;
        Until(() => r.enabled);
        Assert.NotNull(r.material.mainTexture);
        Assert.Equal(2, PlayerPrefs.GetInt("numSessions"));
        // Clicking prints an OpenURL line, destroys the button and records promoPressed as 1.
        string o = Out(() => { p.OnClick(); Frames(0.02f); });
        Assert.Contains("OpenURL http://store.example/app/some-game", o);
        Assert.True(p == null);
        Assert.Equal(1, PlayerPrefs.GetInt("promoPressed"));
    }

    [Fact]
    public void Promo_FirstSessionOrPressedUrl_Hidden_NewUrlShowsAgain()
    {
        // With no stored count, the first session removes the button at once and stores 1.
        Assert.True(Promo() == null);
        Assert.Equal(1, PlayerPrefs.GetInt("numSessions"));
        // When the last pressed URL equals the current promo URL, the button removes itself.
        PlayerPrefs.SetString("lastPromoUrl", "http://store.example/app/some-game");
        PlayerPrefs.SetInt("promoPressed", 1);
        PromoButton p = Promo();
        Until(() => p == null);
        // A different stored URL shows the button again and clears promoPressed to 0.
        PlayerPrefs.SetString("lastPromoUrl", "http://store.example/old");
        p = Promo();
        Until(() => p.objectToTexture.renderer.enabled);
        Assert.Equal(0, PlayerPrefs.GetInt("promoPressed"));
    }

    [Fact]
    public void Ads_AdMobInits_PresageFallsBackToUnityAds_RewardTimeKept()
    {
        // With IsInited cleared, AdMobWiz is expected to initialise the ad manager on the first
        // frame. ShowAd then finds no interstitial, and PresageWiz falls back to its wg_UnityAds,
        // which also has no ad ready.
        UM_AdManager.instance.IsInited = false;
        GameObject go = new GameObject("Ads");
        go.AddComponent<AdMobWiz>();
        go.AddComponent<PresageWiz>().uAds = go.AddComponent<wg_UnityAds>();
        string o = Out(() => { Frames(0.02f); go.SendMessage("ShowAd"); });
        Assert.True(UM_AdManager.instance.IsInited);
        Assert.Contains("UM_AdManager: no interstitial ad available", o);
        Assert.Contains("wg_UnityAds->ShowUnityAdSP no ad ready", o);

        // LAST_UNITY_REWARD is zero with no stored time, and reads about 2 h from a
        // DateTime.ToBinary string stored 2 h ago. After TimeSpan.Zero is assigned, it reads under
        // one hour.
        Assert.Equal(TimeSpan.Zero, WgAds.LAST_UNITY_REWARD);
        PlayerPrefs.SetString("wg_bg_unityads_new", DateTime.Now.AddHours(-2).ToBinary().ToString());
        Assert.InRange(WgAds.LAST_UNITY_REWARD.TotalHours, 1.99, 2.01);
        WgAds.LAST_UNITY_REWARD = TimeSpan.Zero;
        Assert.True(WgAds.LAST_UNITY_REWARD.TotalHours < 1);
    }

    [Fact]
    public void Notification_SchedulesAndCancels_OnMobileOnly()
    {
        // Scheduled holds each notification as 'title|body|seconds'; on the default platform
        // nothing is scheduled.
        var list = SA_Singleton<UM_NotificationController>.instance.Scheduled;
        wg_Notification.SetNotification("Back", "Fight!", 3600);
        Assert.Empty(list);
        // On Android and iPhone the notification is scheduled. Cancelling while the platform is
        // WindowsPlayer leaves it in place; cancelling back on the mobile platform empties the
        // list for the next pass.
        foreach (RuntimePlatform p in new[] { RuntimePlatform.Android, RuntimePlatform.IPhonePlayer })
        {
            Application.platform = p;
            wg_Notification.SetNotification("Back", "Fight!", 3600);
            Assert.Equal(new[] { "Back|Fight!|3600" }, list);
            Application.platform = RuntimePlatform.WindowsPlayer;
            wg_Notification.CancelAllNotifications();
            Assert.Single(list);
            Application.platform = p;
            wg_Notification.CancelAllNotifications();
            Assert.Empty(list);
        }
    }

    [Fact]
    public void Everyplay_RecordsALife_StopsAfterKill_ShowsReplay()
    {
        GameObject go = Inactive("Everyplay");
        // The replay button calls PlayLast on the recording object and starts hidden.
        GameObject btn = Game.Button("BtnEveryplay", null, 0.5f, 0.5f, go, "PlayLast").gameObject;
        wg_Everyplay ep = go.AddComponent<wg_Everyplay>();
        ep.m_ENABLED = true;
        ep.m_BtnEveryplay = btn;
        ep.m_GameName = "BG3D";
        go.SetActive(true);
        Frames(0.1f);
        Assert.False(btn.activeSelf);

        // A spawn event starts recording, and PauseRecording toggles pause on, then off.
        wg_EventsManager.Fire_PlayerSpawned("Bob");
        Assert.True(Everyplay.IsRecording());
        ep.PauseRecording();
        Assert.True(Everyplay.IsPaused());
        ep.PauseRecording();
        Assert.False(Everyplay.IsPaused());

        // After a kill, recording goes on for at least 0.3 s and the button appears. By 0.6 s
        // recording has stopped, with game name, spawned player and killer in the metadata.
        wg_EventsManager.Fire_PlayerKilled("Ann");
        Frames(0.3f);
        Assert.True(Everyplay.IsRecording());
        Assert.True(btn.activeSelf);
        Frames(0.3f);
        Assert.False(Everyplay.IsRecording());
        Assert.Equal("BG3D Bob Ann", Everyplay.Metadata["gamename"] + " " + Everyplay.Metadata["player"] + " " + Everyplay.Metadata["shotby"]);
        // Pressing the button at the screen point used by Press elsewhere starts one playback.
        int n = Everyplay.Playbacks;
        Press(new Vector3(512, 384, 0));
        Assert.Equal(n + 1, Everyplay.Playbacks);
    }

    [Fact]
    public void Social_SignsInOnIOSOnly_FacebookPausesWhileHidden_SingletonsFound()
    {
        // No wg_GameCenter instance exists yet, and on the default platform wg_Social makes no
        // sign-in attempt.
        Assert.Null(wg_GameCenter.Instance);
        string windows = Out(() => { new GameObject("W").AddComponent<wg_Social>(); Frames(0.02f); });
        Assert.DoesNotContain("OnAuthenticate", windows);

        // On IPhonePlayer, wg_Social reports an authentication result of False, and analytics
        // start with the configured project id.
        Application.platform = RuntimePlatform.IPhonePlayer;
        GameObject go = new GameObject("Services");
        string o = Out(() =>
        {
            go.AddComponent<wg_Social>();
            go.AddComponent<UnityAnalyticsIntegration>();
            Frames(0.02f);
        });
        Assert.Contains("wg_Social->OnAuthenticate False", o);
        Assert.Contains("UnityAnalytics StartSDK YOUR_UNITY_ANALYTICS_PROJECT_ID", o);

        // wg_Facebook's hide callback pauses the game at timeScale 0 when passed false and resumes
        // it at 1 when passed true.
        wg_Facebook fb = go.AddComponent<wg_Facebook>();
        fb.SendMessage("OnHideUnityWebPlayer", false);
        Assert.Equal(0f, Time.timeScale);
        fb.SendMessage("OnHideUnityWebPlayer", true);
        Assert.Equal(1f, Time.timeScale);
        // Each of these components is expected to become its class's Instance as soon as it is
        // added.
        Assert.Same(fb, wg_Facebook.Instance);
        Assert.Same(go.AddComponent<wg_GameCenter>(), wg_GameCenter.Instance);
        Assert.Same(go.AddComponent<wg_GooglePlay>(), wg_GooglePlay.Instance);
    }

    [Fact]
    public void SupportMailAndUrl_OpenEscapedMailto_SkipEmptyUrl()
    {
        // The app name is escaped in the mail subject, space to %20 and & to %26. OpenUrl with no
        // m_Url prints nothing, so exactly two lines are expected.
        GameObject go = new GameObject("Support");
        go.AddComponent<SendEmailToSupport>().appName = "Guns & Cubes";
        wg_OpenUrl url = go.AddComponent<wg_OpenUrl>();
        string o = Out(() =>
        {
            go.SendMessage("SendEmail");
            url.OpenUrl();
            url.m_Url = "http://store.example/x";
            url.OpenUrl();
        });
        Assert.Equal(new[] { "OpenURL mailto:support@feedback-desk.example?subject=Feedback%20on%20Guns%20%26%20Cubes&body=", "OpenURL http://store.example/x" },
            o.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
    }
}
