// A plain stand-in for the Unity engine, written for this project: cameras, and plain stand-ins
// for the renderer, textures and screenshots (blank PNGs), lights, materials, sound (printed),
// animation, the profiler, system info and HDRP's post-processing volumes. Nothing is drawn or heard.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public RenderTexture targetTexture;
        public float aspect => (float)Screen.width / Screen.height;

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        public Ray ViewportPointToRay(Vector3 p)
        {
            float tan = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            Vector3 dir = (transform.forward + transform.right * ((2 * p.x - 1) * tan * aspect) + transform.up * ((2 * p.y - 1) * tan)).normalized;
            // As Unity's, the ray starts on the near plane.
            return new Ray(transform.position + dir * (nearClipPlane / Vector3.Dot(dir, transform.forward)), dir);
        }
        public Ray ScreenPointToRay(Vector3 p) => ViewportPointToRay(new Vector3(p.x / Screen.width, p.y / Screen.height, 0));
        /// <summary>
        /// Render draws nothing in this stub, while Unity's renders the camera's view into its
        /// target.
        /// </summary>
        public void Render() { }
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f;
    }

    public class Material : Object { }
    public class Sprite : Object { }
    public class Texture : Object
    {
        public int width, height;
    }

    public class Renderer : Component
    {
        /// <summary>
        /// A plain field here; Unity's Renderer.material is a property that makes the renderer its
        /// own copy of the shared material when first read.
        /// </summary>
        public Material material;
    }
    public class SkinnedMeshRenderer : Renderer { }

    public enum TextureFormat { RGB24 = 3 }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
    }

    public class Texture2D : Texture
    {
        byte[] pixels;
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new byte[width * height * 3];
        }
        // Nothing is rendered, so the pixels read stay blank.
        public void ReadPixels(Rect source, int destX, int destY) { }
        /// <summary>
        /// Apply does nothing here, while Unity's uploads the changed pixels to the graphics
        /// device.
        /// </summary>
        public void Apply() { }
        public byte[] EncodeToPNG() => Png.Encode(width, height, pixels);
    }

    public static class ScreenCapture
    {
        /// <summary>
        /// The stub writes an all-black PNG of the screen's size at once, while Unity saves the
        /// rendered frame.
        /// </summary>
        public static void CaptureScreenshot(string filename) =>
            File.WriteAllBytes(filename, Png.Encode(Screen.width, Screen.height, new byte[Screen.width * Screen.height * 3]));
    }

    internal static class Png
    {
        static readonly uint[] table = Enumerable.Range(0, 256).Select(n =>
        {
            uint c = (uint)n;
            for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
            return c;
        }).ToArray();

        internal static byte[] Encode(int width, int height, byte[] rgb)
        {
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
                for (int y = 0; y < height; y++)
                {
                    z.WriteByte(0);
                    z.Write(rgb, y * width * 3, width * 3);
                }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            BE(header, 0, (uint)width);
            BE(header, 4, (uint)height);
            header[8] = 8;
            header[9] = 2;
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void BE(byte[] b, int at, uint v)
        {
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var b = new byte[4];
            BE(b, 0, (uint)data.Length);
            s.Write(b);
            byte[] body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            s.Write(body);
            uint crc = 0xFFFFFFFFu;
            foreach (byte x in body) crc = table[(crc ^ x) & 0xFF] ^ (crc >> 8);
            BE(b, 0, crc ^ 0xFFFFFFFFu);
            s.Write(b);
        }
    }

    public class AudioClip : Object { }

    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public class AudioSource : Behaviour
    {
        public float volume = 1f;
        public float spatialBlend;
        public float maxDistance = 500f;
        public AudioRolloffMode rolloffMode;

        /// <summary>The sound device's stand-in: prints the clip and its volume.</summary>
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale) =>
            Console.WriteLine($"[sound] {clip?.name} at volume {volumeScale.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture)} from {name}");
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        public float speed = 1f;
        public static int StringToHash(string name)
        {
            int h = 17;
            foreach (char ch in name) h = unchecked(h * 31 + ch);
            return h;
        }
        public void SetBool(string name, bool value) => bools[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => bools[id] = value;
        public bool GetBool(string name) => bools.TryGetValue(StringToHash(name), out bool v) && v;
    }

    public static class SystemInfo
    {
        public static string operatingSystem => RuntimeInformation.OSDescription;
        public static string processorType
        {
            get
            {
                try
                {
                    string line = File.ReadLines("/proc/cpuinfo").FirstOrDefault(l => l.StartsWith("model name"));
                    if (line != null) return line.Split(':')[1].Trim();
                }
                catch (IOException) { }
                return RuntimeInformation.ProcessArchitecture.ToString();
            }
        }
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        /// <summary>
        /// A fixed text here, while Unity reports the graphics device's name.
        /// </summary>
        public static string graphicsDeviceName => "None (headless stand-in, no graphics device)";
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static long GetTotalAllocatedMemoryLong() => GC.GetTotalMemory(false);
    }
}

namespace UnityEngine.Rendering
{
    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();
        public T Add<T>() where T : VolumeComponent
        {
            T c = CreateInstance<T>();
            components.Add(c);
            return c;
        }
        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = components.OfType<T>().FirstOrDefault();
            return component != null;
        }
    }

    public class Volume : Behaviour
    {
        public VolumeProfile profile;
    }
}

namespace UnityEngine.Rendering.HighDefinition
{
    public class ScreenSpaceReflection : VolumeComponent { }
    public class ScreenSpaceGlobalIllumination : VolumeComponent { }
}
