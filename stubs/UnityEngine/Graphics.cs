// Stand-in for Unity's engine: textures, sprites, shaders, materials, renderers, cameras, canvases, fonts,
// text assets and the web camera. Plain state, no drawing; Texture2D holds real pixels.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5, DXT5 = 12 }
    public enum RenderTextureFormat { ARGB32 = 0 }

    public class Texture : Object
    {
        int _width, _height;
        public virtual int width { get => _width; set => _width = value; }
        public virtual int height { get => _height; set => _height = value; }
    }

    /// <summary>Color32 pixels, row 0 at the bottom as in Unity; LoadImage reads PNG and JPG, EncodeToPNG writes PNG.</summary>
    public sealed class Texture2D : Texture
    {
        int _w, _h;
        Color32[] _pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            _w = Math.Max(0, width); _h = Math.Max(0, height);
            _pixels = Enumerable.Repeat(new Color32(205, 205, 205, 255), _w * _h).ToArray();
        }

        public override int width { get => _w; set { } }
        public override int height { get => _h; set { } }

        /// <summary>
        /// Out-of-range coordinates are always clamped to the edge in this stub, so (-1, 0) reads
        /// pixel (0, 0); Unity clamps or repeats them by the texture's wrap mode, which is Repeat
        /// for a new texture.
        /// </summary>
        public Color GetPixel(int x, int y) => _pixels.Length == 0 ? Color.clear : _pixels[Mathf.Clamp(y, 0, _h - 1) * _w + Mathf.Clamp(x, 0, _w - 1)];
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < _w && y < _h) _pixels[y * _w + x] = color; }
        public Color32[] GetPixels32() => (Color32[])_pixels.Clone();
        public void SetPixels32(Color32[] colors)
        {
            if (colors.Length != _pixels.Length) throw new ArgumentException("Array size must match the texture size");
            colors.CopyTo(_pixels, 0);
        }
        /// <summary>
        /// Does nothing in this stub, since pixels are read straight from the array; in Unity it
        /// uploads changed pixels to the GPU, and draws show old pixels until it is called.
        /// </summary>
        public void Apply() { }

        /// <summary>Decodes a PNG or JPG (StbImageSharp) into this texture, resizing it; false when the bytes are neither.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 8 || !(data[0] == 0x89 && data[1] == 'P' || data[0] == 0xFF && data[1] == 0xD8)) return false;
            StbImageSharp.ImageResult image;
            try { image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            _w = image.Width; _h = image.Height; _pixels = new Color32[_w * _h];
            for (var i = 0; i < _pixels.Length; i++)
            {
                var o = FlipRow(i) * 4;
                _pixels[i] = new Color32(image.Data[o], image.Data[o + 1], image.Data[o + 2], image.Data[o + 3]);
            }
            return true;
        }
        /// <summary>PNG bytes through StbImageWriteSharp.</summary>
        public byte[] EncodeToPNG()
        {
            var rgba = new byte[_pixels.Length * 4];
            for (var i = 0; i < _pixels.Length; i++)
            {
                var p = _pixels[FlipRow(i)];
                rgba[i * 4] = p.r; rgba[i * 4 + 1] = p.g; rgba[i * 4 + 2] = p.b; rgba[i * 4 + 3] = p.a;
            }
            var png = new System.IO.MemoryStream();
            new StbImageWriteSharp.ImageWriter().WritePng(rgba, _w, _h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, png);
            return png.ToArray();
        }
        /// <summary>The same pixel with the rows counted from the other end (the codecs go top-down).</summary>
        int FlipRow(int i) => (_h - 1 - i / _w) * _w + i % _w;
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width; this.height = height;
        }
        /// <summary>
        /// Always gives true without allocating anything, while Unity creates the texture on the
        /// GPU and can fail.
        /// </summary>
        public bool Create() => true;
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        Sprite() { }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        /// <summary>
        /// The rect, pivot and pixels-per-unit are ignored in this stub, whereas Unity's sprite
        /// keeps them and exposes them as rect, pivot and pixelsPerUnit.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { texture = texture, name = texture?.name ?? "" };
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();
        Shader() { }
        public static Shader Find(string name)
        {
            lock (_shaders)
                return _shaders.TryGetValue(name, out var s) ? s : _shaders[name] = new Shader { name = name };
        }
    }

    /// <summary>Shader and a named property store; color is "_Color", mainTexture "_MainTex".</summary>
    public class Material : Object
    {
        Dictionary<string, object> _props = new Dictionary<string, object>();
        public Material(Shader shader) { name = shader?.name ?? ""; }
        internal override Object CloneAsset()
        {
            var m = (Material)base.CloneAsset();
            m._props = new Dictionary<string, object>(_props);
            return m;
        }

        T Get<T>(string name, T fallback) => _props.TryGetValue(name, out var v) && v is T t ? t : fallback;
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public void SetColor(string name, Color value) => _props[name] = value;
        public Color GetColor(string name) => Get(name, Color.white);
        public void SetFloat(string name, float value) => _props[name] = value;
        public float GetFloat(string name) => Get(name, 0f);
        public void SetInt(string name, int value) => _props[name] = (float)value;
        public int GetInt(string name) => (int)Get(name, 0f);
        public void SetTexture(string name, Texture value) => _props[name] = value;
        public Texture GetTexture(string name) => Get<Texture>(name, null);
        public void SetVector(string name, Vector4 value) => _props[name] = value;
        public Vector4 GetVector(string name) => Get(name, Vector4.zero);
        public void SetVectorArray(string name, Vector4[] values) => _props[name] = values.ToArray();
        public Vector4[] GetVectorArray(string name) => Get<Vector4[]>(name, null);
    }

    /// <summary>Substance material: procedural colours are recorded by name; RebuildCount counts RebuildTextures calls.</summary>
    public sealed class ProceduralMaterial : Material
    {
        readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        public ProceduralMaterial(Shader shader) : base(shader) { }
        public int RebuildCount { get; private set; }
        public void SetProceduralColor(string inputName, Color value) => _colors[inputName] = value;
        public Color GetProceduralColor(string inputName) => _colors.TryGetValue(inputName, out var c) ? c : Color.black;
        /// <summary>
        /// Only counts the call in this stub; in Unity it regenerates the procedural textures from
        /// the current inputs.
        /// </summary>
        public void RebuildTextures() => RebuildCount++;
    }

    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material m_Material;
        [SerializeField] bool m_ReceiveShadows = true;
        [SerializeField] ShadowCastingMode m_CastShadows = ShadowCastingMode.On;
        bool _instanced;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool receiveShadows { get => m_ReceiveShadows; set => m_ReceiveShadows = value; }
        public ShadowCastingMode shadowCastingMode { get => m_CastShadows; set => m_CastShadows = value; }
        public Material sharedMaterial { get => m_Material; set { m_Material = value; _instanced = false; } }
        /// <summary>As in Unity, the first read makes a copy of the shared material that this renderer then uses.</summary>
        public Material material
        {
            get
            {
                if (!_instanced && m_Material != null) { m_Material = (Material)Instantiate(m_Material); m_Material.name = m_Material.name.Replace("(Clone)", " (Instance)"); }
                _instanced = true;
                return m_Material;
            }
            set { m_Material = value; _instanced = true; }
        }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }

    public enum CameraClearFlags { Skybox = 1, Depth = 3 }

    public sealed class Camera : Behaviour
    {
        [SerializeField] CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;
        [SerializeField] float m_FieldOfView = 60f, m_FarClipPlane = 1000f;
        [SerializeField] RenderTexture m_TargetTexture;
        public CameraClearFlags clearFlags { get => m_ClearFlags; set => m_ClearFlags = value; }
        public float fieldOfView { get => m_FieldOfView; set => m_FieldOfView = value; }
        public float farClipPlane { get => m_FarClipPlane; set => m_FarClipPlane = value; }
        public RenderTexture targetTexture { get => m_TargetTexture; set => m_TargetTexture = value; }

        /// <summary>The first enabled camera tagged MainCamera, else the first enabled camera.</summary>
        public static Camera main
        {
            get
            {
                var cams = Engine.FindAll(typeof(Camera)).Cast<Camera>().Where(c => c.enabled).ToList();
                // Unity returns null when no enabled camera is tagged MainCamera; this stub
                // instead falls back to the first enabled camera of any tag.
                return cams.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? cams.FirstOrDefault();
            }
        }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera }

    public sealed class Canvas : Behaviour
    {
        [SerializeField] RenderMode m_RenderMode;
        [SerializeField] Camera m_Camera;
        [SerializeField] float m_PlaneDistance = 100f;
        [SerializeField] bool m_PixelPerfect;
        [SerializeField] int m_SortingOrder;
        public RenderMode renderMode { get => m_RenderMode; set => m_RenderMode = value; }
        public Camera worldCamera { get => m_Camera; set => m_Camera = value; }
        public float planeDistance { get => m_PlaneDistance; set => m_PlaneDistance = value; }
        public bool pixelPerfect { get => m_PixelPerfect; set => m_PixelPerfect = value; }
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }
        /// <summary>
        /// Does nothing in this stub, while Unity recomputes the layout and geometry of every
        /// canvas.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }

    public class Font : Object { }

    public class TextAsset : Object
    {
        readonly byte[] _bytes;
        public TextAsset(string text) { _bytes = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { _bytes = bytes; }
        public string text => System.Text.Encoding.UTF8.GetString(_bytes);
        public override string ToString() => text;
    }

    public struct WebCamDevice
    {
        public WebCamDevice(string name) { this.name = name; }
        public string name { get; }
    }

    /// <summary>Frames, with their rotation and mirroring, come from EngineHost.PushWebCamFrame; devices from EngineHost.WebCamDevices.</summary>
    public sealed class WebCamTexture : Texture
    {
        /// <summary>
        /// One frame is shared by every WebCamTexture in this stub, whatever its deviceName, and
        /// Play opens no device; in Unity each playing texture streams from its own camera.
        /// </summary>
        static Color32[] _frame;
        static int _frameWidth, _frameHeight, _frameRotation;
        static bool _frameMirrored;
        internal static void PushFrame(Color32[] pixels, int width, int height, int rotation, bool mirrored) =>
            (_frame, _frameWidth, _frameHeight, _frameRotation, _frameMirrored) = (pixels, width, height, rotation, mirrored);
        internal static void ResetState() => PushFrame(null, 0, 0, 0, false);

        public static WebCamDevice[] devices => EngineHost.WebCamDevices.ToArray();
        public string deviceName { get; set; }
        public float requestedFPS { get; set; }
        public bool isPlaying { get; private set; }
        public WebCamTexture() : this("", 640, 480, 30) { }
        public WebCamTexture(int requestedWidth, int requestedHeight) : this("", requestedWidth, requestedHeight, 30) { }
        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS)
        {
            this.deviceName = string.IsNullOrEmpty(deviceName) ? (EngineHost.WebCamDevices.Count > 0 ? EngineHost.WebCamDevices[0].name : "") : deviceName;
            this.requestedFPS = requestedFPS;
        }
        bool HasFrame => isPlaying && _frame != null;
        public override int width { get => HasFrame ? _frameWidth : 16; set { } }
        public override int height { get => HasFrame ? _frameHeight : 16; set { } }
        public int videoRotationAngle => HasFrame ? _frameRotation : 0;
        public bool videoVerticallyMirrored => HasFrame && _frameMirrored;
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public Color32[] GetPixels32() => HasFrame ? (Color32[])_frame.Clone() : new Color32[width * height];
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}
