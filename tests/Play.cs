// The tests' host: builds what a scene's scripts look up, runs frames and clicks, and starts the
// server stand-in in-process on a free loopback port. The tests share the engine's one world, so
// they run one at a time, each from an empty world.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class Play : IDisposable
{
    protected readonly string url;
    protected readonly ChatbotServer.Server server;
    protected readonly string dataPath;
    private readonly System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;

    protected Play()
    {
        Host.Reset();
        dataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dataPath);
        Host.setDataPath(dataPath);
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        url = "http://127.0.0.1:" + port + "/chatbot/";
        server = new ChatbotServer.Server(url);
        server.Start();
    }

    public virtual void Dispose()
    {
        Host.Reset();
        System.Globalization.CultureInfo.CurrentCulture = culture;
        server.Dispose();
        try { Directory.Delete(dataPath, true); } catch (IOException) { }
    }

    /// <summary>The MainScene's kept objects: the "game" object with its controls, and the sounds.</summary>
    protected GameControl startGame()
    {
        GameObject happy = make("HappySound", tag: "happyAudio");
        happy.AddComponent<HappySound>().HappySource = happy.AddComponent<AudioSource>();
        GameObject sad = make("SadSound", tag: "sadAudio");
        sad.AddComponent<SadSound>().SadSource = sad.AddComponent<AudioSource>();
        GameObject game = make("GameControl", tag: "game");
        make("Rooms", game).AddComponent<RoomCreation>();
        make("Badges", game).AddComponent<BadgeCreation>();
        GameControl control = game.AddComponent<GameControl>();
        game.AddComponent<ServerControl>();
        game.AddComponent<BDControl>();
        ServerControl.Instance.initializeURLs(url);
        BDControl.Instance.initializeURLs(url);
        return control;
    }

    /// <summary>A registered player with a family of four, as after Registration and Avatar.</summary>
    protected Game registeredGame(GameControl control)
    {
        Game game = control.getGame();
        game.getPlayer().setUserConf("anna@escola.cat", 0);
        game.getPlayer().setAvatarConf("Anna", "Avatar1", "1");
        game.setFamily(new Member("Joan", "Pare", 0, "Pare"), new Member("Maria", "Mare", 1, "Mare"), new Member("Pau", "Germà", 2, "Germà"));
        game.addUserToFamily(new Member("Anna", "Avatar1", -1, "Usuari"));
        game.setPlaying(true);
        return game;
    }

    protected static GameObject make(string name, GameObject parent = null, string tag = "Untagged")
    {
        GameObject o = new GameObject(name);
        o.tag = tag;
        if (parent != null) o.transform.SetParent(parent.transform);
        return o;
    }

    protected static T make<T>(string name, GameObject parent = null, string tag = "Untagged") where T : Component, new()
    {
        return make(name, parent, tag).AddComponent<T>();
    }

    /// <summary>A button with a Text child, as the screens' buttons are.</summary>
    protected static Button button(string name, GameObject parent = null)
    {
        Button b = make<Button>(name, parent);
        b.gameObject.AddComponent<Image>();
        make<Text>("Text", b.gameObject);
        return b;
    }

    /// <summary>A panel with an Image and a child Text, as "Error" and the message panels are.</summary>
    protected static GameObject panel(string name, GameObject parent = null)
    {
        GameObject p = make(name, parent);
        p.AddComponent<Image>();
        make<Text>("Text", p);
        return p;
    }

    /// <summary>The "Message" panel with its "Ok" and "Cancel" buttons, as the missions' confirm dialog is.</summary>
    protected static void confirmPanel(GameObject parent)
    {
        GameObject message = panel("Message", parent);
        button("Ok", message);
        button("Cancel", message);
    }

    /// <summary>The Earth chat's objects that every screen looks up.</summary>
    protected static void earthChat(GameObject parent = null)
    {
        make<Image>("BluePanel", parent);
        GameObject earth = make("EarthBig", parent);
        earth.AddComponent<Animator>();
        earth.AddComponent<Button>();
        earth.AddComponent<Image>();
        earth.AddComponent<Outline>();
        make<Image>("BubbleE", parent);
        make<Text>("EarthText", parent);
        make<InputField>("UserT", parent);
        button("SendText", parent);
        button("ExitXat", parent);
    }

    protected static void click(string name)
    {
        GameObject o = GameObject.Find(name);
        Assert.True(o != null, "no active object named " + name);
        o.GetComponent<Button>().onClick.Invoke();
    }

    /// <summary>Whether an active object has the name.</summary>
    protected static bool shown(string name)
    {
        return GameObject.Find(name) != null;
    }

    protected static void frames(int n = 1)
    {
        for (int i = 0; i < n; i++) Host.Frame();
    }

    protected static void runUntil(Func<bool> condition, double seconds = 10)
    {
        Assert.True(Host.RunUntil(condition, seconds), "condition not met in time");
    }

    /// <summary>Runs frames until the scene is loaded.</summary>
    protected static void sceneLoads(string name, double seconds = 10)
    {
        runUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == name, seconds);
    }

    /// <summary>The fields of every post the server received at the endpoint.</summary>
    protected List<Dictionary<string, string>> posted(string endpoint)
    {
        return server.Received().Where(r => r.Key == endpoint).Select(r => r.Value).ToList();
    }

    protected void waitPosted(string endpoint, int count = 1, double seconds = 10)
    {
        runUntil(() => posted(endpoint).Count >= count, seconds);
    }
}
