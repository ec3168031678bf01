// Stand-in for the Unity engine's rendering, particles and camera: nothing is drawn; each
// renderer, sprite, texture, material and particle system holds the values set on it (a texture
// keeps its pixels, a particle system knows whether it plays).
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering {
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine {
    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum SpriteMeshType { FullRect, Tight }

    public class Texture : Object {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode;
        public TextureWrapMode wrapMode;
    }

    public class Texture2D : Texture {
        private Color[] pixels;
        internal void Resize(int w, int h) { width = w; height = h; pixels = new Color[w * h]; }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) {
            this.width = width; this.height = height; pixels = new Color[width * height];
        }
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c; }
        public void SetPixels32(Color32[] colors) { for (int i = 0; i < Math.Min(colors.Length, pixels.Length); i++) pixels[i] = colors[i]; }
        /// <summary>
        /// Apply does nothing here; in Unity it uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }

    public class Sprite : Object {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        /// <summary>
        /// These bounds are always centered on the origin, whatever the pivot, while Unity offsets
        /// the center by the pivot.
        /// </summary>
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));
        /// <summary>
        /// extrude and meshType are ignored here; in Unity they shape the generated sprite mesh.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, name = texture?.name ?? "" };
    }

    public class Shader : Object {
        /// <summary>
        /// Find never returns null here, for any name; Unity gives null when no shader of that name
        /// exists.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object {
        public Shader shader;
        public Texture mainTexture;
        public Color color = Color.white;
        public int renderQueue = 3000;
        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
        public Material(Material source) { shader = source.shader; mainTexture = source.mainTexture; color = source.color; renderQueue = source.renderQueue; name = source.name; }
    }

    public class Renderer : Component {
        private bool on = true;
        public bool enabled { get => on; set => on = value; }
        public Material material, sharedMaterial;
        public int sortingOrder, sortingLayerID;
        public string sortingLayerName = "Default";
        /// <summary>
        /// These bounds are the transform's position with its lossyScale as size, not the world box
        /// of the drawn geometry as in Unity.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, transform.lossyScale);
    }

    public class SpriteRenderer : Renderer {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipY;
        public Vector2 size = Vector2.one;
    }

    public enum SpriteSortPoint { Center, Pivot }

    public class SpriteMask : Renderer {
        public Sprite sprite { get; set; }
        public float alphaCutoff { get; set; } = 0.5f;
        public bool isCustomRangeActive { get; set; }
        public int frontSortingLayerID { get; set; }
        public int frontSortingOrder { get; set; }
        public int backSortingLayerID { get; set; }
        public int backSortingOrder { get; set; }
        public SpriteSortPoint spriteSortPoint { get; set; }
    }

    public class Mesh : Object {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];
        public Color[] colors = new Color[0];
        public Vector2[] uv = new Vector2[0];
        /// <summary>
        /// RecalculateBounds does nothing here; in Unity it rebuilds the mesh bounds from the
        /// vertices.
        /// </summary>
        public void RecalculateBounds() { }
        public void MarkDynamic() { }
    }

    public class MeshFilter : Component { public Mesh mesh, sharedMesh; }
    public class MeshRenderer : Renderer {
        public Rendering.ShadowCastingMode shadowCastingMode;
        public bool receiveShadows = true;
    }

    public static class ImageConversion {
        // Reads the size from a PNG header; the pixels stay blank, as nothing is drawn.
        public static bool LoadImage(Texture2D tex, byte[] data) {
            // Only PNG data is accepted here, while Unity's LoadImage also decodes JPG.
            if (data == null || data.Length < 24 || data[0] != 0x89 || data[1] != (byte)'P') return false;
            int w = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
            int h = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            tex.Resize(w, h);
            return true;
        }
    }

    public class Camera : Behaviour {
        /// <summary>
        /// The default here is 20, where a new Unity camera starts at 5.
        /// </summary>
        public float orthographicSize = 20f;
    }

    public struct GradientColorKey {
        public Color color; public float time;
        public GradientColorKey(Color color, float time) { this.color = color; this.time = time; }
    }
    public struct GradientAlphaKey {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }
    public class Gradient {
        public GradientColorKey[] colorKeys = new GradientColorKey[0];
        public GradientAlphaKey[] alphaKeys = new GradientAlphaKey[0];
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { this.colorKeys = colorKeys; this.alphaKeys = alphaKeys; }
    }
    public class AnimationCurve {
        private readonly float t0, v0, t1, v1;
        private AnimationCurve(float t0, float v0, float t1, float v1) { this.t0 = t0; this.v0 = v0; this.t1 = t1; this.v1 = v1; }
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) => new AnimationCurve(timeStart, valueStart, timeEnd, valueEnd);
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemSimulationSpace { Local, World }
    public enum ParticleSystemScalingMode { Hierarchy, Local, Shape }
    public enum ParticleSystemShapeType { Sphere = 0, Cone = 4, Circle = 10 }
    public enum ParticleSystemRenderMode { Billboard }

    public class ParticleSystemRenderer : Renderer { public ParticleSystemRenderMode renderMode; }

    public class ParticleSystem : Component {
        // The modules are views onto the one system, as in the engine: setting a module's field
        // changes the system.
        internal readonly Settings settings = new Settings();
        internal class Settings {
            public MinMaxCurve startLifetime, startSpeed, startSize, rateOverTime, sizeOverLifetime;
            public MinMaxGradient startColor, colorOverLifetime;
            public ParticleSystemSimulationSpace simulationSpace;
            public ParticleSystemScalingMode scalingMode;
            public bool playOnAwake = true, loop = true, emissionEnabled = true, colorEnabled, sizeEnabled;
            public int maxParticles = 1000;
            public float duration = 5f, shapeRadius = 1f, shapeAngle = 25f;
            public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
        }
        public bool isPlaying { get; private set; }
        public int emitted { get; private set; }
        public void Play() => isPlaying = true;
        /// <summary>
        /// withChildren is ignored here; in Unity true also plays child particle systems.
        /// </summary>
        public void Play(bool withChildren) => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void Stop(bool withChildren, ParticleSystemStopBehavior behavior) => isPlaying = false;
        public void Clear() => emitted = 0;
        /// <summary>
        /// Playing starts on add whatever playOnAwake says, unlike Unity, which starts only when
        /// playOnAwake is set.
        /// </summary>
        internal override void OnAdded() { if (gameObject.GetComponent<ParticleSystemRenderer>() == null) gameObject.AddComponent<ParticleSystemRenderer>(); isPlaying = true; }

        public MainModule main => new MainModule(settings);
        public EmissionModule emission => new EmissionModule(settings);
        public ShapeModule shape => new ShapeModule(settings);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(settings);
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(settings);

        public struct MinMaxCurve {
            public float constantMin, constantMax; public AnimationCurve curve;
            public MinMaxCurve(float constant) { constantMin = constantMax = constant; curve = null; }
            public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; curve = null; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) { constantMin = constantMax = multiplier; this.curve = curve; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }
        public struct MinMaxGradient {
            public Color colorMin, colorMax; public Gradient gradient;
            public MinMaxGradient(Color color) { colorMin = colorMax = color; gradient = null; }
            public MinMaxGradient(Color min, Color max) { colorMin = min; colorMax = max; gradient = null; }
            public MinMaxGradient(Gradient gradient) { colorMin = colorMax = Color.white; this.gradient = gradient; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
        public struct MainModule {
            private readonly Settings s; internal MainModule(Settings s) { this.s = s; }
            public float duration { get => s.duration; set => s.duration = value; }
            public bool loop { get => s.loop; set => s.loop = value; }
            public bool playOnAwake { get => s.playOnAwake; set => s.playOnAwake = value; }
            public int maxParticles { get => s.maxParticles; set => s.maxParticles = value; }
            public MinMaxCurve startLifetime { get => s.startLifetime; set => s.startLifetime = value; }
            public MinMaxCurve startSpeed { get => s.startSpeed; set => s.startSpeed = value; }
            public MinMaxCurve startSize { get => s.startSize; set => s.startSize = value; }
            public MinMaxGradient startColor { get => s.startColor; set => s.startColor = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => s.simulationSpace; set => s.simulationSpace = value; }
            public ParticleSystemScalingMode scalingMode { get => s.scalingMode; set => s.scalingMode = value; }
        }
        public struct EmissionModule {
            private readonly Settings s; internal EmissionModule(Settings s) { this.s = s; }
            public bool enabled { get => s.emissionEnabled; set => s.emissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => s.rateOverTime; set => s.rateOverTime = value; }
        }
        public struct ShapeModule {
            private readonly Settings s; internal ShapeModule(Settings s) { this.s = s; }
            public ParticleSystemShapeType shapeType { get => s.shapeType; set => s.shapeType = value; }
            public float radius { get => s.shapeRadius; set => s.shapeRadius = value; }
            public float angle { get => s.shapeAngle; set => s.shapeAngle = value; }
        }
        public struct ColorOverLifetimeModule {
            private readonly Settings s; internal ColorOverLifetimeModule(Settings s) { this.s = s; }
            public bool enabled { get => s.colorEnabled; set => s.colorEnabled = value; }
            public MinMaxGradient color { get => s.colorOverLifetime; set => s.colorOverLifetime = value; }
        }
        public struct SizeOverLifetimeModule {
            private readonly Settings s; internal SizeOverLifetimeModule(Settings s) { this.s = s; }
            public bool enabled { get => s.sizeEnabled; set => s.sizeEnabled = value; }
            public MinMaxCurve size { get => s.sizeOverLifetime; set => s.sizeOverLifetime = value; }
        }
    }
}
