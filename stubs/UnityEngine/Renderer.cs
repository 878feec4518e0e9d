// Stand-in for the engine: renderers, materials and render settings (no drawing; state only).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Named shader property values.</summary>
    public class Material : Object
    {
        private Dictionary<string, float> floats = new Dictionary<string, float>();
        private Dictionary<string, Color> colors = new Dictionary<string, Color>();

        /// <summary>A copy of source, with its name and property values.</summary>
        public Material(Material source)
        {
            name = source.name;
            floats = new Dictionary<string, float>(source.floats);
            colors = new Dictionary<string, Color>(source.colors);
        }

        internal Material(string name)
        {
            this.name = name;
        }

        public float GetFloat(string name) { return floats.TryGetValue(name, out float value) ? value : 0.0f; }
        public void SetFloat(string name, float value) { floats[name] = value; }
        public void SetColor(string name, Color value) { colors[name] = value; }
    }

    /// <summary>Shows the object's mesh with a material.</summary>
    public class Renderer : Component
    {
        private Material ownMaterial;

        public Material sharedMaterial { get; set; }

        /// <summary>This renderer's own material: a copy of sharedMaterial on first read, which then becomes
        /// the shared material. Setting it uses the given material.</summary>
        public Material material
        {
            get
            {
                if (sharedMaterial != null && (ownMaterial == null || ownMaterial != sharedMaterial))
                {
                    ownMaterial = new Material(sharedMaterial);
                    ownMaterial.name = sharedMaterial.name + " (Instance)";
                    sharedMaterial = ownMaterial;
                }
                return sharedMaterial;
            }
            set { ownMaterial = value; sharedMaterial = value; }
        }

        /// <summary>World-space axis-aligned box around the MeshFilter's mesh bounds.</summary>
        public Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                if (filter == null || filter.sharedMesh == null) return new Bounds(transform.position, Vector3.zero);
                Bounds local = filter.sharedMesh.bounds;
                Vector3 c = local.center, e = local.extents;
                Matrix4x4 m = transform.localToWorldMatrix;
                Vector3[] corners = new Vector3[8];
                for (int i = 0; i < 8; i++)
                {
                    corners[i] = m.MultiplyPoint3x4(c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z));
                }
                return Mesh.boundsOf(corners);
            }
        }
    }

    /// <summary>Renders the MeshFilter's mesh.</summary>
    public class MeshRenderer : Renderer
    {
    }

    /// <summary>Scene-wide render settings.</summary>
    public static class RenderSettings
    {
        public static Material skybox { get; set; } = new Material("Skybox");
    }
}
