// Stand-in for Unity (UnityEngine objects: GameObject and its components, meshes, materials, textures, camera, audio):
// not Unity's code. These objects only keep what is set on them; there is no rasterizer and no sound device.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1
    }

    public class Object
    {
        public string name { get; set; } = "";
        public HideFlags hideFlags { get; set; }

        // Set by Destroy/DestroyImmediate; a destroyed object compares equal to null, as in Unity.
        internal bool destroyed;

        /// <summary>
        /// The destroyed flag is set at once, so the object compares equal to null straight after
        /// the call; Unity defers Destroy until the end of the frame and only DestroyImmediate acts
        /// at once.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if ((object)obj != null) obj.OnDestroyed();
        }

        public static void DestroyImmediate(Object obj) { Destroy(obj); }

        internal virtual void OnDestroyed() { destroyed = true; }

        static bool IsNull(Object o) { return (object)o == null || o.destroyed; }

        public static bool operator ==(Object x, Object y)
        {
            bool xn = IsNull(x), yn = IsNull(y);
            if (xn || yn) return xn && yn;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) { return !(x == y); }
        public static implicit operator bool(Object exists) { return !IsNull(exists); }
        public override bool Equals(object other) { return other is Object o ? this == o : (other == null && IsNull(this)); }
        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
    }

    public class GameObject : Object
    {
        readonly List<Component> components = new List<Component>();

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
        }

        public Transform transform { get; private set; }

        void Attach(Component c)
        {
            c.gameObject = this;
            c.name = name;
            components.Add(c);
        }

        // Creates the component; Awake is not called here (the host sends it through SendMessage).
        public T AddComponent<T>() where T : Component
        {
            T c = (T)Activator.CreateInstance(typeof(T), true);
            Attach(c);
            return c;
        }

        // Calls the named parameterless method (public or not) on every component that has one, like Unity's
        // message call; an exception thrown by the method propagates unchanged.
        public void SendMessage(string methodName)
        {
            bool found = false;
            foreach (var c in components.ToArray())
            {
                if (Invoke(c, methodName)) found = true;
            }
            if (!found) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        static bool Invoke(object target, string methodName)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
                if (m == null) continue;
                try
                {
                    m.Invoke(target, null);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
                return true;
            }
            return false;
        }

        internal override void OnDestroyed()
        {
            base.OnDestroyed();
            foreach (var c in components) c.destroyed = true;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        // See GameObject.SendMessage.
        public void SendMessage(string methodName) { gameObject.SendMessage(methodName); }
    }

    public class Transform : Component
    {
        public Vector3 position { get; set; }
        public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public class Mesh : Object
    {
        /// <summary>
        /// Unlike Unity, whose mesh array getters hand back copies, these properties return the
        /// stored arrays themselves, so writing into a returned array changes the mesh.
        /// </summary>
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public int[] triangles { get; set; } = new int[0];
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<int, Vector4[]> globalVectorArrays = new Dictionary<int, Vector4[]>();

        /// <summary>
        /// Always gives a new shader with that name; Unity returns null for a shader it cannot
        /// find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }

        // The same name always gives the same id.
        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id))
                {
                    id = ids.Count + 1;
                    ids[name] = id;
                }
                return id;
            }
        }

        // Keeps a copy, as the values would be uploaded.
        public static void SetGlobalVectorArray(int nameID, Vector4[] values) { globalVectorArrays[nameID] = (Vector4[])values.Clone(); }

        public static Vector4[] GetGlobalVectorArray(int nameID)
        {
            return globalVectorArrays.TryGetValue(nameID, out var v) ? (Vector4[])v.Clone() : null;
        }
    }

    public class Material : Object
    {
        public Material(Shader shader) { name = shader != null ? shader.name : ""; }

        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
        public Texture mainTexture { get; set; }
    }

    public enum TextureFormat
    {
        RGBA32 = 4
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    // Keeps its pixels (bottom-left origin); the pixels that are set can be read back and encoded.
    public class Texture2D : Texture
    {
        readonly Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[Math.Max(0, width * height)];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            pixels[y * width + x] = color;
        }

        // Coordinates are clamped to the edges.
        public Color GetPixel(int x, int y)
        {
            if (width == 0 || height == 0) return new Color(0f, 0f, 0f, 0f);
            // Always clamps, whereas Unity clamps or repeats according to the texture's wrap mode.
            x = Mathf.Clamp(x, 0, width - 1);
            y = Mathf.Clamp(y, 0, height - 1);
            return pixels[y * width + x];
        }

        /// <summary>
        /// Empty: SetPixel writes straight into the array that GetPixel, ReadPixels and EncodeToPNG
        /// use, so there is no upload to a GPU as in Unity.
        /// </summary>
        public void Apply() { }

        // Copies from RenderTexture.active (bottom-left origin on both sides).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture rt = RenderTexture.active;
            int sx = (int)source.x, sy = (int)source.y, w = (int)source.width, h = (int)source.height;
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    // With no active RenderTexture this copies opaque black; Unity would read from
                    // the screen.
                    Color c = rt != null ? rt.GetPixel(sx + x, sy + y) : new Color(0f, 0f, 0f, 1f);
                    SetPixel(destX + x, destY + y, c);
                }
            }
        }

        // A plain 8-bit RGBA PNG, rows written top to bottom.
        public byte[] EncodeToPNG()
        {
            int w = width, h = height;
            var raw = new MemoryStream();
            for (int y = h - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < w; x++)
                {
                    Color32 c = pixels[y * w + x];
                    raw.WriteByte(c.r);
                    raw.WriteByte(c.g);
                    raw.WriteByte(c.b);
                    raw.WriteByte(c.a);
                }
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true))
            {
                raw.Position = 0;
                raw.CopyTo(zs);
            }

            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var ihdr = new byte[13];
            WriteBE(ihdr, 0, (uint)w);
            WriteBE(ihdr, 4, (uint)h);
            ihdr[8] = 8;
            ihdr[9] = 6;
            WriteChunk(png, "IHDR", ihdr);
            WriteChunk(png, "IDAT", z.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void WriteBE(byte[] b, int at, uint v)
        {
            b[at] = (byte)(v >> 24);
            b[at + 1] = (byte)(v >> 16);
            b[at + 2] = (byte)(v >> 8);
            b[at + 3] = (byte)v;
        }

        static uint[] crcTable;

        static uint Crc(byte[] type, byte[] data)
        {
            if (crcTable == null)
            {
                var t = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    t[n] = c;
                }
                crcTable = t;
            }
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in type) crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            foreach (byte b in data) crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return crc ^ 0xFFFFFFFFu;
        }

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            var len = new byte[4];
            WriteBE(len, 0, (uint)data.Length);
            s.Write(len, 0, 4);
            byte[] t = System.Text.Encoding.ASCII.GetBytes(type);
            s.Write(t, 0, 4);
            s.Write(data, 0, data.Length);
            var crc = new byte[4];
            WriteBE(crc, 0, Crc(t, data));
            s.Write(crc, 0, 4);
        }
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0
    }

    public enum RenderTextureReadWrite
    {
        Linear = 1,
        sRGB = 2
    }

    // Holds a pixel buffer between Create and Release; only a camera's solid-colour clear writes into it.
    public class RenderTexture : Texture
    {
        Color[] pixels;

        /// <summary>
        /// depth, format and readWrite are ignored; the buffer is only allocated by Create or Fill.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            this.width = width;
            this.height = height;
        }

        public static RenderTexture active { get; set; }

        public int antiAliasing { get; set; } = 1;

        public bool Create()
        {
            if (pixels == null) pixels = new Color[Math.Max(0, width * height)];
            return true;
        }

        public void Release() { pixels = null; }

        internal void Fill(Color c)
        {
            Create();
            for (int i = 0; i < pixels.Length; i++) pixels[i] = c;
        }

        internal Color GetPixel(int x, int y)
        {
            if (pixels == null || x < 0 || y < 0 || x >= width || y >= height) return new Color(0f, 0f, 0f, 1f);
            return pixels[y * width + x];
        }
    }

    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2
    }

    public class Camera : Behaviour
    {
        static Camera mainCamera;

        // One camera object for the whole run.
        public static Camera main
        {
            // Unity returns null when no enabled camera is tagged MainCamera; this getter instead
            // creates one, and makes a new one again if the previous one was destroyed.
            get
            {
                if (mainCamera == null) mainCamera = new GameObject("Main Camera").AddComponent<Camera>();
                return mainCamera;
            }
        }

        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public RenderTexture targetTexture { get; set; }

        public void CopyFrom(Camera other)
        {
            backgroundColor = other.backgroundColor;
            clearFlags = other.clearFlags;
            targetTexture = other.targetTexture;
            transform.position = other.transform.position;
            transform.localScale = other.transform.localScale;
        }

        // Nothing is drawn; a solid-colour clear fills the target.
        public void Render()
        {
            if (targetTexture != null && clearFlags == CameraClearFlags.SolidColor) targetTexture.Fill(backgroundColor);
        }
    }

    public enum ColorSpace
    {
        Gamma = 0,
        Linear = 1
    }

    public static class QualitySettings
    {
        /// <summary>
        /// Fixed at Gamma; in Unity this follows the project's colour space setting.
        /// </summary>
        public static ColorSpace activeColorSpace { get { return ColorSpace.Gamma; } }
    }

    // Settable by the host; the default is 96 x 30 cells of 8 x 16 pixels.
    public static class Screen
    {
        public static int width { get; set; } = 768;
        public static int height { get; set; } = 480;
    }

    public enum FFTWindow
    {
        Rectangular = 0
    }

    public class AudioClip : Object
    {
    }

    // Keeps its settings; no sound is produced.
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool mute { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public float panStereo { get; set; }
        /// <summary>
        /// Only stored: nothing here starts playback when it is true, unlike Unity.
        /// </summary>
        public bool playOnAwake { get; set; } = true;
        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = clip != null; }
        public void Stop() { isPlaying = false; }

        // Silence.
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            Array.Clear(samples, 0, samples.Length);
        }
    }
}
