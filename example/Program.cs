using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

/// <summary>
/// The start: a console host doing the engine's part. It starts the game-server and web stand-ins on
/// loopback when nothing listens at their settings yet, builds the game's scenes, loads the first one
/// and runs the loop in real time, feeding each line of standard input to a device.
/// </summary>
public static class Program
{
    /// <summary>
    /// Passes lines from the reader thread to the main thread; only the main thread calls Engine.
    /// </summary>
    static readonly BlockingCollection<string> s_Lines = new BlockingCollection<string>();

    public static int Main(string[] args)
    {
        string server = Environment.GetEnvironmentVariable("PHOTON_SERVER");
        if (string.IsNullOrEmpty(server)) server = "127.0.0.1:5055";
        // The value must be host:port; hp[1] is parsed as the port.
        string[] hp = server.Split(':');
        if (!Listening(hp[0], int.Parse(hp[1]))) new Stubs.GameServer(int.Parse(hp[1])).Start();

        string proxy = Environment.GetEnvironmentVariable("http_proxy");
        if (string.IsNullOrEmpty(proxy))
        {
            proxy = "http://127.0.0.1:8123";
            // The default is written back, so the variable holds the value used here for the rest
            // of the process.
            Environment.SetEnvironmentVariable("http_proxy", proxy);
        }
        Uri proxyUri = new Uri(proxy);
        if (!Listening(proxyUri.Host, proxyUri.Port)) new Stubs.WebServer(proxyUri.Port).Start();

        Game.Build();
        Application.LoadLevel(Game.MenuScene);

        Thread reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) s_Lines.Add(line);
            // End of input queues "quit", so the loop returns 0.
            s_Lines.Add("quit");
        });
        // As a background thread, the reader does not keep the process alive after Main returns.
        reader.IsBackground = true;
        reader.Start();

        while (true)
        {
            string line;
            // TryTake waits up to 15 ms. With no line, the engine advances 0.015 s, so idle
            // simulation runs close to real time.
            if (!s_Lines.TryTake(out line, 15)) { Engine.Run(0.015f); continue; }
            if (!Command(line.Trim())) return 0;
        }
    }

    static bool Listening(string host, int port)
    {
        // A successful connect means something is listening; the client is closed at once. A
        // SocketException answers false.
        try { using (TcpClient c = new TcpClient()) { c.Connect(host, port); return true; } }
        catch (SocketException) { return false; }
    }

    static bool Command(string line)
    {
        int space = line.IndexOf(' ');
        string verb = space < 0 ? line : line.Substring(0, space);
        // Example: "axis Vertical 1" gives the verb "axis" and rest "Vertical 1". A line with no
        // space uses the whole line as the verb and leaves rest empty.
        string rest = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
        switch (verb)
        {
            case "quit": return false;
            // Invariant culture makes "0.5" parse the same in every locale.
            case "wait": Engine.Run(float.Parse(rest, System.Globalization.CultureInfo.InvariantCulture)); break;
            case "click": GUI.Click(rest); Engine.Run(0.05f); break;
            case "type": GUI.Type(rest); Engine.Run(0.05f); break;
            case "axis":
                string[] a = rest.Split(' ');
                // No frame is run here, and the axis value is not reset by this command.
                Input.SetAxis(a[0], float.Parse(a[1], System.Globalization.CultureInfo.InvariantCulture));
                break;
            case "key":
                // Parsing ignores case, so "e" gives KeyCode.E. The key is held for one 0.05 s
                // step, then released for another.
                KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), rest, true);
                Input.SetKey(key, true);
                Engine.Run(0.05f);
                Input.SetKey(key, false);
                Engine.Run(0.05f);
                break;
            case "tap": Tap(rest); break;
            case "screen": Screen(); break;
            case "": break;
            default: Console.WriteLine("unknown command: " + line); break;
        }
        return true;
    }

    /// <summary>A press on the object's GUITexture: a touch on phones, the mouse elsewhere.</summary>
    public static void Tap(string name)
    {
        // Acts on the first GUITexture found with that name and presses the centre of its screen
        // rectangle. For wg_Joystick, the centre maps to position (0, 0).
        foreach (GUITexture t in UnityEngine.Object.FindObjectsOfType<GUITexture>())
        {
            if (t.name != name) continue;
            Rect r = t.GetScreenRect();
            Vector2 centre = new Vector2(r.x + r.width / 2, r.y + r.height / 2);
            bool phone = Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.WP8Player;
            if (phone) Input.SetTouches(new Touch { position = centre, phase = TouchPhase.Began, tapCount = 1 });
            else Input.SetMouse(centre, true);
            Engine.Run(0.05f);
            if (phone) Input.SetTouches(); else Input.SetMouse(centre, false);
            Engine.Run(0.05f);
            return;
        }
        Console.WriteLine("no GUITexture named " + name);
    }

    static void Screen()
    {
        // Prints the loaded level, then the enabled GUITexts with text, the enabled GUITextures,
        // each Player-tagged object with its position and parent, and the GUI.Drawn lines.
        Console.WriteLine("--- screen (" + Application.loadedLevelName + ")");
        foreach (GUIText t in UnityEngine.Object.FindObjectsOfType<GUIText>())
            if (t.enabled && t.text != string.Empty) Console.WriteLine(t.name + ": " + t.text);
        foreach (GUITexture t in UnityEngine.Object.FindObjectsOfType<GUITexture>())
            if (t.enabled) Console.WriteLine("button: " + t.name);
        foreach (GameObject p in GameObject.FindGameObjectsWithTag("Player"))
            Console.WriteLine("player: " + p.name + " at " + p.transform.position + (p.transform.parent != null ? " in " + p.transform.parent.name : ""));
        foreach (string s in GUI.Drawn) Console.WriteLine("gui: " + s);
        Console.WriteLine("---");
    }
}
