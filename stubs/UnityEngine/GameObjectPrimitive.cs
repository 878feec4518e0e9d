// Stand-in for the engine: built-in primitive objects (unit sphere and cube with mesh, renderer and collider).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>The built-in primitives the game creates.</summary>
    public enum PrimitiveType { Sphere = 0, Cube = 3 }

    public partial class GameObject
    {
        /// <summary>A new object named after the primitive with a unit mesh (MeshFilter), a MeshRenderer with
        /// the default material and a matching collider.</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject primitive = new GameObject(type.ToString());
            // Each call builds a new Mesh here, so no two primitives share a mesh; in Unity every
            // primitive of a type shares one built-in mesh.
            Mesh mesh = type == PrimitiveType.Sphere ? sphereMesh() : cubeMesh();
            primitive.AddComponent<MeshFilter>().sharedMesh = mesh;
            // This also creates a new Material per call, whereas Unity gives all primitives its
            // one shared default material.
            primitive.AddComponent<MeshRenderer>().sharedMaterial = new Material("Default-Material");
            if (type == PrimitiveType.Sphere) primitive.AddComponent<SphereCollider>();
            else primitive.AddComponent<BoxCollider>();
            return primitive;
        }

        // Cube of size 1: four vertices per face so each face has its own normal and uvs.
        private static Mesh cubeMesh()
        {
            List<Vector3> vertices = new List<Vector3>(), normals = new List<Vector3>();
            List<Vector2> uv = new List<Vector2>();
            List<int> triangles = new List<int>();
            Vector3[] axes = { Vector3.right, Vector3.up, Vector3.forward, -Vector3.right, -Vector3.up, -Vector3.forward };
            foreach (Vector3 n in axes)
            {
                Vector3 u = Math.Abs(n.y) > 0.5f ? Vector3.right : Vector3.up;
                Vector3 v = Vector3.Cross(n, u);
                int start = vertices.Count;
                for (int i = 0; i < 4; i++)
                {
                    float a = (i == 1 || i == 2) ? 0.5f : -0.5f, b = i >= 2 ? 0.5f : -0.5f;
                    vertices.Add(n * 0.5f + u * a + v * b);
                    normals.Add(n);
                    uv.Add(new Vector2(a + 0.5f, b + 0.5f));
                }
                triangles.AddRange(new[] { start, start + 1, start + 2, start, start + 2, start + 3 });
            }
            return primitiveMesh("Cube", vertices, normals, uv, triangles);
        }

        // Sphere of radius 0.5 from latitude rings.
        private static Mesh sphereMesh()
        {
            // 8 rings by 16 segments gives 9 × 17 = 153 vertices and 8 × 16 × 2 = 256 triangles,
            // much coarser than Unity's built-in sphere mesh.
            const int rings = 8, segments = 16;
            List<Vector3> vertices = new List<Vector3>(), normals = new List<Vector3>();
            List<Vector2> uv = new List<Vector2>();
            List<int> triangles = new List<int>();
            for (int r = 0; r <= rings; r++)
            {
                double lat = Math.PI * r / rings;
                for (int s = 0; s <= segments; s++)
                {
                    double lon = 2 * Math.PI * s / segments;
                    Vector3 n = new Vector3((float)(Math.Sin(lat) * Math.Cos(lon)), (float)Math.Cos(lat), (float)(Math.Sin(lat) * Math.Sin(lon)));
                    vertices.Add(n * 0.5f);
                    normals.Add(n);
                    uv.Add(new Vector2((float)s / segments, 1.0f - (float)r / rings));
                }
            }
            for (int r = 0; r < rings; r++)
            {
                for (int s = 0; s < segments; s++)
                {
                    int a = r * (segments + 1) + s, b = a + segments + 1;
                    triangles.AddRange(new[] { a, a + 1, b, a + 1, b + 1, b });
                }
            }
            return primitiveMesh("Sphere", vertices, normals, uv, triangles);
        }

        private static Mesh primitiveMesh(string name, List<Vector3> vertices, List<Vector3> normals, List<Vector2> uv, List<int> triangles)
        {
            Mesh mesh = new Mesh();
            mesh.name = name;
            mesh.vertices = vertices.ToArray();
            mesh.normals = normals.ToArray();
            mesh.uv = uv.ToArray();
            mesh.triangles = triangles.ToArray();
            return mesh;
        }
    }
}
