// Stand-in for the engine: triangle meshes and the MeshFilter that holds one.
using System;

namespace UnityEngine
{
    /// <summary>Vertex arrays and triangle indices; the arrays read are copies, as in the engine.</summary>
    public class Mesh : Object
    {
        private Vector3[] vertexArray = new Vector3[0];
        private Vector3[] normalArray = new Vector3[0];
        private Vector2[] uvArray = new Vector2[0];
        private int[] triangleArray = new int[0];

        public Vector3[] vertices { get { return (Vector3[])vertexArray.Clone(); } set { vertexArray = (Vector3[])value.Clone(); RecalculateBounds(); } }
        public Vector3[] normals { get { return (Vector3[])normalArray.Clone(); } set { normalArray = (Vector3[])value.Clone(); } }
        public Vector2[] uv { get { return (Vector2[])uvArray.Clone(); } set { uvArray = (Vector2[])value.Clone(); } }
        /// <summary>Setting the triangles recalculates the bounds, as in the engine.</summary>
        public int[] triangles { get { return (int[])triangleArray.Clone(); } set { triangleArray = (int[])value.Clone(); RecalculateBounds(); } }
        /// <summary>Local-space box around the vertices.</summary>
        public Bounds bounds { get; private set; }

        public void Clear()
        {
            vertexArray = new Vector3[0];
            normalArray = new Vector3[0];
            uvArray = new Vector2[0];
            triangleArray = new int[0];
            bounds = new Bounds(Vector3.zero, Vector3.zero);
        }

        /// <summary>Each vertex normal is the normalised sum of the (area-weighted) normals of its triangles.</summary>
        public void RecalculateNormals()
        {
            Vector3[] sums = new Vector3[vertexArray.Length];
            for (int i = 0; i + 2 < triangleArray.Length; i += 3)
            {
                int a = triangleArray[i], b = triangleArray[i + 1], c = triangleArray[i + 2];
                Vector3 n = Vector3.Cross(vertexArray[b] - vertexArray[a], vertexArray[c] - vertexArray[a]);
                sums[a] += n;
                sums[b] += n;
                sums[c] += n;
            }
            for (int i = 0; i < sums.Length; i++) sums[i] = sums[i].normalized;
            normalArray = sums;
        }

        public void RecalculateBounds()
        {
            bounds = boundsOf(vertexArray);
        }

        /// <summary>Axis-aligned box around the points (empty at the origin for none).</summary>
        internal static Bounds boundsOf(Vector3[] points)
        {
            if (points.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
            Vector3 min = points[0], max = points[0];
            foreach (Vector3 p in points)
            {
                min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
                max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }

        internal Mesh copy()
        {
            Mesh mesh = new Mesh();
            mesh.name = name + " Instance";
            mesh.vertexArray = vertexArray;
            mesh.normalArray = normalArray;
            mesh.uvArray = uvArray;
            mesh.triangleArray = triangleArray;
            mesh.bounds = bounds;
            return mesh;
        }
    }

    /// <summary>Holds the mesh an object shows.</summary>
    public class MeshFilter : Component
    {
        private Mesh ownMesh;

        public Mesh sharedMesh { get; set; }

        /// <summary>This filter's own mesh: a copy of sharedMesh on first read (a new mesh when none),
        /// which then becomes the shared mesh.</summary>
        public Mesh mesh
        {
            get
            {
                if (ownMesh == null || ownMesh != sharedMesh)
                {
                    ownMesh = sharedMesh == null ? new Mesh() : sharedMesh.copy();
                    sharedMesh = ownMesh;
                }
                return ownMesh;
            }
        }
    }
}
