/*
 * Stand-in for the Unity engine's built-in components and services the game calls: colliders,
 * rigidbody, renderer and material, TextMesh, layers, Debug, Application, Resources, Input and
 * Screen. Nothing is drawn and no body moves; the values are kept for the scripts and the host.
 */
using System;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class BoxCollider : Collider
    {
        public bool isTrigger;
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        // Whether a world point lies inside this box, in the box's rotated and scaled space.
        internal bool Contains(Vector3 point)
        {
            Vector3 local = transform.InverseTransformPoint(point) - center;
            return Math.Abs(local.x) <= size.x / 2 && Math.Abs(local.y) <= size.y / 2 && Math.Abs(local.z) <= size.z / 2;
        }
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezeRotationY = 32,
        FreezeRotationZ = 64
    }

    public enum ForceMode
    {
        Force,
        Impulse
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public RigidbodyConstraints constraints;
        public Vector3 force;

        public void AddForce(Vector3 force, ForceMode mode)
        {
            this.force = force;
        }
    }

    public class Material : Object
    {
    }

    public class Texture2D : Object
    {
        public Texture2D(int width, int height)
        {
        }
    }

    public class Renderer : Component
    {
        public Material material;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class TextMesh : Component
    {
        public string text = string.Empty;
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white { get { return new Color(1, 1, 1, 1); } }
    }

    public static class LayerMask
    {
        private static readonly string[] layers = { "Default", "MyCard", "PlayCard" };

        public static int NameToLayer(string layerName)
        {
            return Array.IndexOf(layers, layerName);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Error.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.Error.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + message);
        }
    }

    public static class Application
    {
        public static bool isPlaying { get { return true; } }

        // Tells the host which level to load.
        public static void LoadLevel(string name)
        {
            Engine.LoadedLevel = name;
        }
    }

    public static class Resources
    {
        public static Object Load(string path)
        {
            return Engine.GetResources(path).FirstOrDefault();
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            return Engine.GetResources(path).OfType<T>().ToArray();
        }
    }

    public enum KeyCode
    {
        None,
        C
    }

    public static class Input
    {
        // True in the frame the key was pressed.
        public static bool GetKeyDown(KeyCode key)
        {
            return Engine.keysDown.Contains(key);
        }
    }

    public static class Screen
    {
        public static int width { get { return 1024; } }

        public static int height { get { return 768; } }
    }
}
