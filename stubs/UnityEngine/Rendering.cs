// Stand-in for the Unity engine: cameras, textures, GUI, sound and gizmos. Nothing is drawn or
// played; GUI records what each frame drew for the host to print.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
        public RenderTexture targetTexture;

        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault();
    }

    public class Texture : Object
    {
        public int width;
        public int height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public static RenderTexture active { get; set; }
    }

    public static class Screen
    {
        public static int width => 640;
        public static int height => 480;
    }

    public class GUIStyle
    {
    }

    /// <summary>
    /// One texture or label that a frame drew, on a render texture or (Target null) the screen.
    /// </summary>
    public class Drawing
    {
        public RenderTexture Target;
        public Rect Rect;
        public Texture Texture;
        public string Text;

        public override string ToString() => $"{Target?.name ?? "screen"} {Rect} {(Text == null ? Texture.name : "\"" + Text + "\"")}";
    }

    public static class GUI
    {
        private static readonly Stack<Rect> s_groups = new Stack<Rect>();

        internal static void Reset()
        {
            s_groups.Clear();
        }

        public static void BeginGroup(Rect position)
        {
            s_groups.Push(Offset(position));
        }

        public static void EndGroup()
        {
            s_groups.Pop();
        }

        public static void DrawTexture(Rect position, Texture image)
        {
            Engine.Drawn.Add(new Drawing { Target = RenderTexture.active, Rect = Offset(position), Texture = image });
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
            Engine.Drawn.Add(new Drawing { Target = RenderTexture.active, Rect = Offset(position), Text = text });
        }

        /// <summary>
        /// Rectangles inside a group are relative to it.
        /// </summary>
        private static Rect Offset(Rect position)
        {
            if (s_groups.Count > 0)
            {
                position.x += s_groups.Peek().x;
                position.y += s_groups.Peek().y;
            }
            return position;
        }
    }

    public class AudioSource : Behaviour
    {
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }

    public class MeshRenderer : Component
    {
    }

    /// <summary>
    /// Editor-only drawing: nothing to do here.
    /// </summary>
    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }
}
