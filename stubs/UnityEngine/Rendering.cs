// Stand-in for Unity's renderers, meshes, materials, sprites, lights, CanvasGroup, RenderSettings, Gizmos and GUI: nothing is drawn; they hold the values set on them.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Mesh : Object
    {
    }

    public class Sprite : Object
    {
        internal Sprite() { }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        internal Material() { }

        /// <summary>A colour never set reads as (0, 0, 0, 0): the shaders are missing art.</summary>
        public Color GetColor(string name) => colors.TryGetValue(name, out Color c) ? c : new Color(0, 0, 0, 0);

        public void SetColor(string name, Color value) => colors[name] = value;

        public void SetFloat(string name, float value) => floats[name] = value;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        Material[] mats;

        public bool enabled { get; set; } = true;

        /// <summary>Its own copies of the materials: one blank material until others are set.</summary>
        public Material[] materials
        {
            get
            {
                if (mats == null) mats = new[] { new Material { name = "Default-Material (Instance)" } };
                return (Material[])mats.Clone();
            }
            set { mats = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        /// <summary>The drawn shape in local space. The meshes are missing art, so a unit cube, as Unity's default cube.</summary>
        internal virtual Bounds LocalBounds => new Bounds(Vector3.zero, Vector3.one);

        /// <summary>The world-space box around the local bounds at the transform's position, rotation and scale.</summary>
        public Bounds bounds
        {
            get
            {
                Bounds local = LocalBounds;
                Vector3 e = local.extents;
                var b = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    b.Encapsulate(transform.TransformPoint(local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
                }
                return b;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        readonly Dictionary<int, float> blendShapeWeights = new Dictionary<int, float>();

        public bool updateWhenOffscreen { get; set; }

        public void SetBlendShapeWeight(int index, float value) => blendShapeWeights[index] = value;
    }

    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
        public Vector2 size { get; set; } = Vector2.one;

        internal override Bounds LocalBounds => new Bounds(Vector3.zero, new Vector3(size.x, size.y, 0));
    }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public static class RenderSettings
    {
        static RenderSettings() => StandInPlayerLoop.OnReset += () => { fogColor = Color.gray; fogEndDistance = 300; };

        public static Color fogColor { get; set; } = Color.gray;
        public static float fogEndDistance { get; set; } = 300;
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    public static class GUI
    {
        public static int depth { get; set; }

        public static void Label(Rect position, string text) { }
    }
}
