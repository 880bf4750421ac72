// Stand-in for the Unity engine: logging, GUI, Gizmos, GL and line drawing. Nothing is rendered;
// each keeps what it was given, so that a test can see what was logged or drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>
        /// Not Unity API: every line logged, as written to the console.
        /// </summary>
        public static readonly List<string> messages = new List<string>();

        public static void Log(object message) => Write("", message);

        public static void LogWarning(object message) => Write("Warning: ", message);

        public static void LogError(object message) => Write("Error: ", message);

        static void Write(string level, object message)
        {
            lock (messages)
            {
                messages.Add(level + message);
            }
            Console.WriteLine(level + message);
        }
    }

    public class GUI
    {
        /// <summary>
        /// Not Unity API: the labels of the last OnGUI pass.
        /// </summary>
        public static readonly List<string> labels = new List<string>();

        public static void Label(Rect position, string text) => labels.Add(text);
    }

    public static class Gizmos
    {
        /// <summary>
        /// Not Unity API: the lines and wire spheres drawn.
        /// </summary>
        public static readonly List<(Vector3 from, Vector3 to, Color color)> lines = new List<(Vector3, Vector3, Color)>();
        public static readonly List<(Vector3 center, float radius, Color color)> spheres = new List<(Vector3, float, Color)>();

        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to) => lines.Add((from, to, color));

        public static void DrawRay(Vector3 from, Vector3 direction) => DrawLine(from, from + direction);

        public static void DrawWireSphere(Vector3 center, float radius) => spheres.Add((center, radius, color));
    }

    public static class GL
    {
        public const int LINES = 1;

        /// <summary>
        /// Not Unity API: the vertices drawn, through the current matrix, with their colors.
        /// </summary>
        public static readonly List<(Vector3 vertex, Color color)> vertices = new List<(Vector3, Color)>();

        static readonly Stack<Matrix4x4> stack = new Stack<Matrix4x4>();
        static Matrix4x4 matrix = Matrix4x4.identity;
        static Color current = new Color(1f, 1f, 1f);

        public static void PushMatrix() => stack.Push(matrix);

        public static void PopMatrix() => matrix = stack.Pop();

        public static void MultMatrix(Matrix4x4 m) => matrix = m;

        public static void Begin(int mode)
        {
        }

        public static void End()
        {
        }

        public static void Color(Color c) => current = c;

        public static void Vertex(Vector3 v) => vertices.Add((matrix.MultiplyPoint(v), current));
    }

    public sealed class LineRenderer : Component
    {
        Vector3[] positions = new Vector3[2];

        public float startWidth { get; set; }
        public float endWidth { get; set; }
        public Color startColor { get; set; }
        public Color endColor { get; set; }
        public Material material { get; set; }
        public bool useWorldSpace { get; set; } = true;

        public int positionCount
        {
            get => positions.Length;
            set => Array.Resize(ref positions, value);
        }

        public void SetPosition(int index, Vector3 position) => positions[index] = position;

        public Vector3 GetPosition(int index) => positions[index];

        public void SetPositions(Vector3[] newPositions) => Array.Copy(newPositions, positions, Math.Min(newPositions.Length, positions.Length));
    }

    public class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        readonly Dictionary<string, int> ints = new Dictionary<string, int>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Shader shader { get; }

        public void SetInt(string name, int value) => ints[name] = value;

        public bool SetPass(int pass) => true;
    }
}

namespace UnityEngine.Rendering
{
    public enum BlendMode
    {
        SrcAlpha = 5,
        OneMinusSrcAlpha = 10
    }

    public enum CullMode
    {
        Off = 0,
        Front = 1,
        Back = 2
    }
}
