// The start: does the host's part for the first scene. It creates the MainScene objects as the
// engine would load them, points the controls at the server (first argument), then runs frames.
// Each line read from standard input names a button to click; it ends when the game quits or
// input ends. Usage: Start [serverBaseUrl] [dataFolder]
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public static class Program
{
    public static int Main(string[] args)
    {
        string url = args.Length > 0 ? args[0] : "http://127.0.0.1:8000/chatbot/";
        string data = Path.GetFullPath(args.Length > 1 ? args[1] : "data");
        Directory.CreateDirectory(data);
        Host.setDataPath(data);

        SceneManager.sceneLoaded += (scene, mode) => { if (scene.name == "MainScene") loadMainScene(url); };
        SceneManager.setActiveScene("MainScene");
        loadMainScene(url);

        ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
        bool inputEnded = false;
        new Thread(() => {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Enqueue(line.Trim());
            inputEnded = true;
        }) { IsBackground = true }.Start();

        while (!Host.quit && !(inputEnded && lines.IsEmpty))
        {
            if (lines.TryDequeue(out string name)) click(name);
            Host.Frame();
            Thread.Sleep(10);
        }
        // Lets the last requests and scene loads finish before leaving.
        Host.RunFor(0.5);
        return 0;
    }

    private static void click(string name)
    {
        GameObject button = GameObject.Find(name);
        if (button == null || button.GetComponent<Button>() == null)
            Console.WriteLine("No active button named \"" + name + "\"");
        else
            button.GetComponent<Button>().onClick.Invoke();
    }

    private static GameObject create(string name, string tag = "Untagged", GameObject parent = null)
    {
        GameObject o = new GameObject(name);
        o.tag = tag;
        if (parent != null) o.transform.SetParent(parent.transform);
        return o;
    }

    private static void loadMainScene(string url)
    {
        GameObject happy = create("HappySound", "happyAudio");
        happy.AddComponent<HappySound>().HappySource = happy.AddComponent<AudioSource>();
        GameObject sad = create("SadSound", "sadAudio");
        sad.AddComponent<SadSound>().SadSource = sad.AddComponent<AudioSource>();

        GameObject game = create("GameControl", "game");
        create("Rooms", "Untagged", game).AddComponent<RoomCreation>();
        create("Badges", "Untagged", game).AddComponent<BadgeCreation>();
        game.AddComponent<GameControl>();
        game.AddComponent<ServerControl>();
        game.AddComponent<BDControl>();
        ServerControl.Instance.initializeURLs(url);
        BDControl.Instance.initializeURLs(url);

        GameObject canvas = create("MainScreen", "canvas");
        create("Login button", "Untagged", canvas).AddComponent<Button>();
        create("Logout button", "Untagged", canvas).AddComponent<Button>();
        create("Text", "Untagged", create("Error", "Untagged", canvas)).AddComponent<Text>();
        canvas.AddComponent<MainScreen>();
    }
}
