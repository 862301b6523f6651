// Stand-in for the engine's rendering, audio, video and input-system parts (UnityEngine and its
// packages). Nothing is drawn or heard: renderers, meshes and materials are data only, textures
// decode and encode through StbImageSharp / StbImageWriteSharp, and each sound started prints
// one line "audio: <clip name>".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;

        /// <summary>The first active camera tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject go in Engine.objects.ToArray())
                {
                    if (!go.activeInHierarchy || !go.CompareTag("MainCamera")) continue;
                    Camera c = go.GetComponent<Camera>();
                    if (c != null && c.enabled) return c;
                }
                return null;
            }
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    /// <summary>Pixels are stored bottom row first.</summary>
    public class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var block = new Color[blockWidth * blockHeight];
            for (int row = 0; row < blockHeight; row++)
                Array.Copy(pixels, (y + row) * width + x, block, row * blockWidth, blockWidth);
            return block;
        }

        public void SetPixels(Color[] colors) => pixels = (Color[])colors.Clone();

        /// <summary>
        /// Does nothing, where Unity uploads the pixels to the GPU; here GetPixels and EncodeToPNG
        /// see SetPixels at once, with or without Apply.
        /// </summary>
        public void Apply() { }

        public bool LoadImage(byte[] data)
        {
            StbImageSharp.ImageResult image;
            try
            {
                image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            width = image.Width;
            height = image.Height;
            pixels = new Color[width * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    int i = ((height - 1 - y) * width + x) * 4;
                    pixels[y * width + x] = new Color(image.Data[i] / 255f, image.Data[i + 1] / 255f, image.Data[i + 2] / 255f, image.Data[i + 3] / 255f);
                }
            return true;
        }

        public byte[] EncodeToPNG()
        {
            var data = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Color c = pixels[y * width + x];
                    int i = ((height - 1 - y) * width + x) * 4;
                    data[i] = ToByte(c.r); data[i + 1] = ToByte(c.g); data[i + 2] = ToByte(c.b); data[i + 3] = ToByte(c.a);
                }
            using var stream = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WritePng(data, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
            return stream.ToArray();
        }

        static byte ToByte(float v) => (byte)Mathf.RoundToInt(Mathf.Clamp01(v) * 255f);
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; set; }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        /// <summary>
        /// Always gives a new Shader carrying the name asked for, where Unity returns null for a
        /// shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();

        public Texture mainTexture { get; set; }

        public Material(Shader shader) { name = shader?.name; }

        public Material(Material source)
        {
            name = source.name;
            mainTexture = source.mainTexture;
            foreach (var pair in source.floats) floats[pair.Key] = pair.Value;
        }

        public float GetFloat(int id) => floats.TryGetValue(id, out float v) ? v : 0f;
        public void SetFloat(int id, float value) => floats[id] = value;
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; }
        public Vector2[] uv { get; set; }
        public int[] triangles { get; set; }

        /// <summary>
        /// Both are empty: this mesh keeps no normals or bounds, while Unity computes them from the
        /// vertices and triangles.
        /// </summary>
        public void RecalculateNormals() { }
        public void RecalculateBounds() { }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingOrder;
        public string sortingLayerName = "Default";
        public Material sharedMaterial;
        [NonSerialized] bool ownMaterial;

        /// <summary>The renderer's own copy of its material, made on first use.</summary>
        public Material material
        {
            get
            {
                if (!ownMaterial)
                {
                    sharedMaterial = sharedMaterial != null ? new Material(sharedMaterial) : new Material(Shader.Find("Sprites/Default"));
                    ownMaterial = true;
                }
                return sharedMaterial;
            }
            set { sharedMaterial = value; ownMaterial = true; }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];
        public float startWidth, endWidth;
        public Color startColor, endColor;

        public int positionCount
        {
            get => positions.Length;
            set => Array.Resize(ref positions, value);
        }

        public void SetPositions(Vector3[] points) => Array.Copy(points, positions, Math.Min(points.Length, positions.Length));
        public Vector3 GetPosition(int index) => positions[index];
    }

    public class ParticleSystem : Component
    {
        /// <summary>
        /// Empty: nothing is emitted, unlike Unity, where Play starts the system's particles.
        /// </summary>
        public void Play() { }
    }

    public class AudioClip : Object
    {
        /// <summary>
        /// Only the name is kept; the length, channel count, frequency and stream flag are ignored
        /// and the clip holds no samples, unlike a clip made by Unity.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name };
    }

    /// <summary>Plays nothing: each sound started prints "audio: NAME".</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;

        public void Play() => Announce(clip);
        public void PlayOneShot(AudioClip oneShot, float volumeScale = 1f) => Announce(oneShot);
        public static void PlayClipAtPoint(AudioClip oneShot, Vector3 position, float volumeScale = 1f) => Announce(oneShot);

        static void Announce(AudioClip c)
        {
            if (c != null) Console.WriteLine("audio: " + c.name);
        }
    }
}

namespace UnityEngine.Video
{
    public class VideoClip : Object
    {
        public double length { get; }

        public VideoClip(string name, double length)
        {
            this.name = name;
            this.length = length;
        }
    }

    /// <summary>Plays its clip for the clip's length in game time, then raises loopPointReached.</summary>
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public VideoClip clip;
        public event EventHandler loopPointReached;
        [NonSerialized] double playedTime;

        bool isPlaying;

        public void Play()
        {
            isPlaying = true;
            playedTime = 0;
        }

        void Update()
        {
            if (!isPlaying || clip == null) return;
            playedTime += Time.deltaTime;
            if (playedTime + 1e-4 < clip.length) return;
            isPlaying = false;
            loopPointReached?.Invoke(this);
        }
    }
}

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        public struct CallbackContext
        {
            readonly object value;

            public CallbackContext(object value) { this.value = value; }

            public TValue ReadValue<TValue>() where TValue : struct => value is TValue v ? v : default;
        }
    }
}

namespace UnityEngine.U2D.Animation
{
    public class SpriteSkin : Component
    {
        public Transform[] boneTransforms;
    }
}
