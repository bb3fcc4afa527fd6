// Stand-in for the Unity engine: values, art, sound, animation and physics contacts. There is no
// art: Resources gives a blank placeholder named after the path.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        /// <summary>
        /// Any index other than 0 gives y, unlike Unity, which throws for an index outside 0 and 1.
        /// </summary>
        public float this[int index] { get { return index == 0 ? x : y; } }

        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }

        public override string ToString() { return "(" + x + ", " + y + ")"; }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }

        public float sqrMagnitude { get { return x * x + y * y + z * z; } }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = t < 0 ? 0 : t > 1 ? 1 : t;
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }

        public override string ToString() { return "(" + x + ", " + y + ", " + z + ")"; }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color red { get { return new Color(1, 0, 0); } }
        public static Color white { get { return new Color(1, 1, 1); } }
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static implicit operator Color(Color32 c) { return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f); }
    }

    public class Sprite : Object { }

    public class AudioClip : Object { }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object, new()
        {
            // Never returns null: a fresh blank asset named after the last path part comes back
            // even for a path with no asset, unlike Unity, which returns null.
            T asset = new T();
            asset.name = path.Substring(path.LastIndexOf('/') + 1);
            return asset;
        }
    }

    /// <summary>Records the triggers and integers it is given.</summary>
    public class Animator : Behaviour
    {
        public readonly List<string> triggers = new List<string>();
        public readonly Dictionary<string, int> integers = new Dictionary<string, int>();

        public void SetTrigger(string name) { triggers.Add(name); }
        public void SetInteger(string name, int value) { integers[name] = value; }
    }

    /// <summary>Records that it played.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public int played;

        public void Play() { played++; }
    }

    /// <summary>A contact area; the host reports contacts with SendMessage("OnTriggerEnter2D", collider).</summary>
    public class Collider2D : Behaviour { }

    public class CanvasGroup : Component
    {
        public bool blocksRaycasts = true;
    }
}
