// Stand-in for the Unity engine: the host's one entry. The start and the tests run frames here,
// set the input and the device, and reset the world between runs.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Host
    {
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static double lastFrame;

        internal static double now { get { return clock.Elapsed.TotalSeconds; } }

        internal static int frameCount { get; private set; }

        /// <summary>True once Application.Quit has run: the host's loop ends.</summary>
        public static bool quit { get; internal set; }

        public static void setTouches(params Touch[] touches)
        {
            Input.touches.Clear();
            Input.touches.AddRange(touches);
        }

        public static void setAcceleration(Vector3 a) { Input.accel = a; }

        public static void setMousePosition(Vector3 p) { Input.mouse = p; }

        public static void setReachability(NetworkReachability r) { Application.reachability = r; }

        public static void setDataPath(string path) { Application.dataPath = path; }

        public static int vibrations { get { return Handheld.count; } }

        /// <summary>Runs one frame: Start, Update, coroutines and invokes that are due, then a pending scene load.</summary>
        public static void Frame()
        {
            double t = now;
            Time.deltaTime = (float)(t - lastFrame) * Time.timeScale;
            lastFrame = t;
            frameCount++;
            UnityWebRequest.poll();
            World.destroyDoomed();

            foreach (MonoBehaviour b in World.behaviours())
                if (!b.started && b.enabled && b.awoken && !b.isDestroyed)
                {
                    b.started = true;
                    World.message(b, "Start", null);
                }
            foreach (MonoBehaviour b in World.behaviours())
                if (b.started && b.enabled && !b.isDestroyed) World.message(b, "Update", null);

            foreach (Coroutine co in World.coroutines.ToArray())
                if (!co.done && co.ready()) co.step();
            World.coroutines.RemoveAll(co => co.done);

            foreach (World.Pending p in World.invokes.ToArray())
            {
                if (p.at > now) continue;
                World.invokes.Remove(p);
                if (p.owner != null) World.message(p.owner, p.method, null);
            }

            World.destroyDoomed();
            SceneManager.endOfFrame();
            World.destroyDoomed();
        }

        /// <summary>Runs frames until the condition holds or the seconds have passed; tells whether it held.</summary>
        public static bool RunUntil(Func<bool> condition, double seconds)
        {
            double end = now + seconds;
            while (!condition())
            {
                if (now > end) return false;
                Frame();
                Thread.Sleep(1);
            }
            return true;
        }

        /// <summary>Runs frames for the given real seconds.</summary>
        public static void RunFor(double seconds)
        {
            RunUntil(() => false, seconds);
        }

        /// <summary>Empties the world: every object, coroutine, invoke, input and device setting.</summary>
        public static void Reset()
        {
            foreach (GameObject o in World.objects.ToArray()) Object.DestroyImmediate(o);
            World.objects.Clear();
            World.doomed.Clear();
            World.coroutines.Clear();
            World.invokes.Clear();
            UnityWebRequest.reset();
            Input.touches.Clear();
            Input.accel = Vector3.zero;
            Input.mouse = Vector3.zero;
            Application.reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            Time.timeScale = 1f;
            Handheld.count = 0;
            quit = false;
            SceneManager.reset();
            lastFrame = now;
        }
    }

    public static class Time
    {
        /// <summary>
        /// Host.Frame sets this from the real seconds since the last frame times timeScale, with no
        /// upper cap, unlike Unity, which limits it to Time.maximumDeltaTime.
        /// </summary>
        public static float deltaTime { get; internal set; }
        public static float timeScale = 1f;
        internal static double realTime { get { return Host.now; } }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public TouchPhase phase;
        public Vector2 position;

        public Touch(TouchPhase phase, Vector2 position)
        {
            this.phase = phase;
            this.position = position;
        }
    }

    public static class Input
    {
        internal static readonly List<Touch> touches = new List<Touch>();
        internal static Vector3 accel;
        internal static Vector3 mouse;

        public static int touchCount { get { return touches.Count; } }
        public static Touch GetTouch(int index) { return touches[index]; }
        public static Vector3 acceleration { get { return accel; } }
        public static Vector3 mousePosition { get { return mouse; } }
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        internal static NetworkReachability reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        internal static string dataPath = Environment.CurrentDirectory;

        public static NetworkReachability internetReachability { get { return reachability; } }
        public static string persistentDataPath { get { return dataPath; } }

        /// <summary>Calls OnApplicationQuit on every live script, then ends the host's loop.</summary>
        public static void Quit()
        {
            // OnApplicationQuit runs at once inside this call and the process keeps running, with
            // only Host.quit set, unlike Unity, where the player shuts down.
            foreach (MonoBehaviour b in World.behaviours()) World.message(b, "OnApplicationQuit", null);
            Host.quit = true;
        }
    }

    public static class Handheld
    {
        internal static int count;
        /// <summary>
        /// Only counts the call for Host.vibrations, unlike Unity, which vibrates the device.
        /// </summary>
        public static void Vibrate() { count++; }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogException(Exception e) { Console.WriteLine("Exception: " + e); }
    }

    public static class Random
    {
        private static readonly System.Random rng = new System.Random();
        public static int Range(int min, int max) { return min >= max ? min : rng.Next(min, max); }
        /// <summary>
        /// NextDouble stays below 1, so max is never returned, unlike Unity, whose float Range
        /// includes max.
        /// </summary>
        public static float Range(float min, float max) { return min + (float)rng.NextDouble() * (max - min); }
    }
}
