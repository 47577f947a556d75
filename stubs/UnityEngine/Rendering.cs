// Stand-in for UnityEngine's art: Sprite, Texture2D, Material, Shader, renderers, Camera, Canvas, CanvasGroup, ParticleSystem, colliders (Unity does not run here; nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width = 64, height = 64;
    }
    public enum TextureFormat { ARGB32 = 5 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public class Texture2D : Texture
    {
        public FilterMode filterMode = FilterMode.Bilinear;
        Color[] pixels;
        public Texture2D() { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { this.width = width; this.height = height; }
        /// <summary>
        /// Coordinates are neither clamped nor wrapped here, so one outside the texture throws or
        /// lands on another row, whereas Unity clamps or repeats it by the texture's wrap mode.
        /// </summary>
        public void SetPixel(int x, int y, Color color) { pixels ??= new Color[width * height]; pixels[y * width + x] = color; }
        /// <summary>
        /// Does nothing here, whereas Unity uploads the pixels set so far to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect = new Rect(0f, 0f, 64f, 64f);
        public Vector2 pivot = new Vector2(32f, 32f);
        public float pixelsPerUnit = 100f;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), name = texture.name };
    }

    public class TextAsset : Object
    {
        public string text = "";
    }

    public sealed class AnimationClip : Object { }

    // The game imports its members with `using static`; none is called.
    public sealed class GraphicsBuffer { }

    public static class Shader
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly List<string> idNames = new List<string>();
        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) { id = idNames.Count; ids[name] = id; idNames.Add(name); }
            return id;
        }
        internal static string NameOf(int id) => idNames[id];
    }

    // Properties by name (Shader.PropertyToID ids map back to their names).
    public class Material : Object
    {
        [System.NonSerialized] Dictionary<string, object> props = new Dictionary<string, object>();
        public Material() { }
        public Material(Material source) { CopyFrom(source); m_name = source.m_name; }
        T Get<T>(string n) => props.TryGetValue(n, out var v) && v is T t ? t : default;
        public void SetFloat(string n, float v) => props[n] = v;
        public void SetFloat(int id, float v) => SetFloat(Shader.NameOf(id), v);
        public float GetFloat(string n) => Get<float>(n);
        public float GetFloat(int id) => GetFloat(Shader.NameOf(id));
        public void SetColor(string n, Color v) => props[n] = v;
        public void SetColor(int id, Color v) => SetColor(Shader.NameOf(id), v);
        public Color GetColor(string n) => props.TryGetValue(n, out var v) && v is Color c ? c : Color.white;
        public Color GetColor(int id) => GetColor(Shader.NameOf(id));
        public void SetVector(string n, Vector4 v) => props[n] = v;
        public void SetVector(int id, Vector4 v) => SetVector(Shader.NameOf(id), v);
        internal void CopyFrom(Material m) => props = new Dictionary<string, object>(m.props);
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingOrder;
        [SerializeField] Material m_Material;
        [System.NonSerialized] bool ownMaterial;
        public Material sharedMaterial { get => m_Material; set { m_Material = value; ownMaterial = false; } }
        // As Unity: the first read of .material gives this renderer its own copy.
        public Material material
        {
            get { if (!ownMaterial && m_Material != null) { m_Material = new Material(m_Material) { name = m_Material.name + " (Instance)" }; ownMaterial = true; } return m_Material; }
            set { m_Material = value; ownMaterial = true; }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public Vector2 size = Vector2.one;
    }

    public class LineRenderer : Renderer
    {
        [SerializeField] Vector3[] m_Positions = new Vector3[2];
        public int positionCount { get => m_Positions.Length; set => System.Array.Resize(ref m_Positions, value); }
        public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;
        public int GetPositions(Vector3[] positions) { System.Array.Copy(m_Positions, positions, System.Math.Min(m_Positions.Length, positions.Length)); return m_Positions.Length; }
    }

    public class TrailRenderer : Renderer
    {
        public float time = 5f, widthMultiplier = 1f;
        public bool emitting = true;
        /// <summary>
        /// Does nothing, as no trail points are kept, whereas Unity removes all points of the
        /// trail.
        /// </summary>
        public void Clear() { }
    }

    public sealed class ParticleSystemRenderer : Renderer { }

    // An orthographic camera: screen pixels (origin bottom-left, Screen's size) to world units around its position.
    public class Camera : Behaviour
    {
        public static Camera main
        {
            get { foreach (var o in live) if (o is Camera c && !c.destroyed && c.isActiveAndEnabled && c.gameObject.scene.isLoaded && c.go.tag == "MainCamera") return c; return null; }
        }
        public float orthographicSize = 5f;
        float Unit => 2f * orthographicSize / Screen.height;
        /// <summary>
        /// Only the camera's position and orthographicSize count here, so its rotation is ignored
        /// and there is no perspective projection, whereas Unity maps points through the camera's
        /// full transform and projection.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            var c = transform.position;
            return new Vector3(c.x + (p.x - Screen.width / 2f) * Unit, c.y + (p.y - Screen.height / 2f) * Unit, c.z + p.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var c = transform.position;
            return new Vector3((p.x - c.x) / Unit + Screen.width / 2f, (p.y - c.y) / Unit + Screen.height / 2f, p.z - c.z);
        }
        public Vector3 ViewportToScreenPoint(Vector3 p) => new Vector3(p.x * Screen.width, p.y * Screen.height, p.z);
        public Vector3 ScreenToViewportPoint(Vector3 p) => new Vector3(p.x / Screen.width, p.y / Screen.height, p.z);
        public Vector3 WorldToViewportPoint(Vector3 p) => ScreenToViewportPoint(WorldToScreenPoint(p));
        public Vector3 ViewportToWorldPoint(Vector3 p) => ScreenToWorldPoint(ViewportToScreenPoint(p));
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint);
    }

    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera;
        public float scaleFactor = 1f;
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true, blocksRaycasts = true, ignoreParentGroups;
    }

    // Particles are not simulated; the modules hold the values set through them.
    public sealed class ParticleSystem : Component
    {
        [System.NonSerialized] bool playing;
        public int EmittedCount;
        [SerializeField] Color startColor = Color.white;
        [SerializeField] float simulationSpeed = 1f, rateOverTime = 10f, startSpeedMultiplier = 1f;
        [SerializeField] Gradient colorOverLifetimeGradient = new Gradient();
        [SerializeField] List<Sprite> sheetSprites = new List<Sprite>();
        public bool isPlaying => playing;
        public void Play() => playing = true;
        public void Stop() => playing = false;
        public void Emit(int count) => EmittedCount += count;
        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public TextureSheetAnimationModule textureSheetAnimation => new TextureSheetAnimationModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);
        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            /// <summary>
            /// Only a constant color is kept, so a gradient passed in is dropped, whereas Unity's
            /// MinMaxGradient keeps its mode, colors and gradients.
            /// </summary>
            public MinMaxGradient startColor { get => new MinMaxGradient(ps.startColor); set => ps.startColor = value.color; }
            public float simulationSpeed { get => ps.simulationSpeed; set => ps.simulationSpeed = value; }
            public float startSpeedMultiplier { get => ps.startSpeedMultiplier; set => ps.startSpeedMultiplier = value; }
        }
        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            /// <summary>
            /// Only the constant is kept, whereas Unity's MinMaxCurve also has curve and
            /// random-between-two modes.
            /// </summary>
            public MinMaxCurve rateOverTime { get => new MinMaxCurve(ps.rateOverTime); set => ps.rateOverTime = value.constant; }
        }
        public struct TextureSheetAnimationModule
        {
            readonly ParticleSystem ps;
            internal TextureSheetAnimationModule(ParticleSystem ps) { this.ps = ps; }
            public void SetSprite(int index, Sprite sprite) { while (ps.sheetSprites.Count <= index) ps.sheetSprites.Add(null); ps.sheetSprites[index] = sprite; }
        }
        public struct ColorOverLifetimeModule
        {
            readonly ParticleSystem ps;
            internal ColorOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxGradient color { get => new MinMaxGradient(ps.colorOverLifetimeGradient); set => ps.colorOverLifetimeGradient = value.gradient; }
        }
        public struct MinMaxGradient
        {
            public Color color;
            public Gradient gradient;
            public MinMaxGradient(Color color) { this.color = color; gradient = null; }
            public MinMaxGradient(Gradient gradient) { color = Color.white; this.gradient = gradient; }
            public static implicit operator MinMaxGradient(Color c) => new MinMaxGradient(c);
            public static implicit operator MinMaxGradient(Gradient g) => new MinMaxGradient(g);
        }
        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float f) => new MinMaxCurve(f);
        }
    }

    /// <summary>
    /// Collider2D adds nothing over Behaviour here, whereas Unity's carries offset, bounds and
    /// physics settings.
    /// </summary>
    public class Collider2D : Behaviour { }
    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
    }

    // From the 2D Tilemap Extras package (namespace UnityEngine): a tile whose look follows rules; here a plain tile.
    public class RuleTile : Tilemaps.TileBase { }
}

namespace UnityEngine.Rendering
{
    public sealed class SortingGroup : Behaviour
    {
        public int sortingOrder;
    }
}

namespace UnityEngine.Video
{
    // The game imports the namespace; nothing of it is called.
    public sealed class VideoPlayer : Behaviour { }
}
