/*
 * Builds a decal mesh by clipping nearby geometry to a unit box in the decal's local space.
 * Update, or spawnDecal for a new object, finds colliders in a sphere around the box whose
 * GameObjects carry DecalTarget. constructDecal then moves each triangle of their meshes into box
 * space, keeps triangles wholly inside, clips crossing ones to the box's x-z square and writes the
 * result into the container's MeshFilter. UVs come from box x and z, so the image is projected
 * along local y, and every build shares the static buffers.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public partial class GeometryDecal : MonoBehaviour {

    /// <summary>
    /// Tests P against triangle ABC in x-z using three edge cross products; all must be
    /// non-negative, so only counter-clockwise order in (x, z) passes, and points on an edge count
    /// as inside.
    /// </summary>
    private static bool InsideTriangleIgnoreY(Vector3 A, Vector3 B, Vector3 C, Vector3 P) {
        float axP, ayP, bxP, byP, cxP, cyP;

        axP = C.x - B.x; ayP = C.z - B.z;
        bxP = A.x - C.x; byP = A.z - C.z;
        cxP = B.x - A.x; cyP = B.z - A.z;

        float apx = P.x - A.x; float apy = P.z - A.z;
        float bpx = P.x - B.x; float bpy = P.z - B.z;
        float cpx = P.x - C.x; float cpy = P.z - C.z;

        float aCROSSbp, cCROSSap, bCROSScp;

        aCROSSbp = axP * bpy - ayP * bpx;
        cCROSSap = cxP * apy - cyP * apx;
        bCROSScp = bxP * cpy - byP * cpx;

        return ((aCROSSbp >= 0.0f) && (bCROSScp >= 0.0f) && (cCROSSap >= 0.0f));

    }
    /// <summary>
    /// Dot product of the x and z parts, used to order crossings along a triangle edge.
    /// </summary>
    private static float DotIgnoreY(Vector3 A, Vector3 B) {
        return A.x * B.x + A.z * B.z;
    }

    /// <summary>
    /// Solves normal·p + distance = 0 for y; for plane y = 0.2 the normal is (0,1,0) and distance
    /// -0.2, giving y = 0.2.
    /// </summary>
    private static Vector3 pointOnAPlaneWithSampledY(Vector3 point, Plane plane) {
        float sampledY = -(plane.normal.z * point.z + plane.distance + plane.normal.x * point.x) / plane.normal.y;
        return new Vector3(point.x, sampledY, point.z);
    }

    /// <summary>
    /// Shared static buffers avoid allocation per rebuild; they double when a triangle's clip could
    /// pass their end.
    /// </summary>
    private static Vector3[] decalVertices = new Vector3[MAXIMUM_DECAL_BASE];
    private static Vector2[] decalUvs = new Vector2[MAXIMUM_DECAL_BASE];
    private static int[] decalTriangles = new int[MAXIMUM_DECAL_BASE * 3];

    /// <summary>
    /// Scratch polygon holding the corners, vertices and edge crossings gathered for one triangle;
    /// its length also drives the buffer growth check.
    /// </summary>
    private static Vector3[] cropped = new Vector3[32];
    /// <summary>
    /// Angle of each scratch point around their centroid, sorted along with it.
    /// </summary>
    private static float[] scores = new float[32];

    /// <summary>
    /// Box space is the container's local space, where the box spans -0.5 to 0.5 on each axis.
    /// </summary>
    private static void constructDecal(GameObject decalContainer, GameObject[] objects) {
        Bounds boundsCube = new Bounds(Vector3.zero, Vector3.one);
        int count = 0;
        // Corners of the box's bottom face; only x and z matter, since inside tests ignore y and
        // corner heights are resampled from the triangle's plane.
        Vector3[] quadVertices = new Vector3[]{
            new Vector3(-0.5f, -0.5f, -0.5f),
            new Vector3(-0.5f, -0.5f, +0.5f),
            new Vector3(+0.5f, -0.5f, +0.5f),
            new Vector3(+0.5f, -0.5f, -0.5f)
        };
        foreach (GameObject obj in objects) {
            // The first MeshFilter in the children is used, but with the object's own transform.
            if (!obj.GetComponentInChildren<MeshFilter>()) continue;
            Mesh mesh = obj.GetComponentInChildren<MeshFilter>().sharedMesh;
            Vector3[] vertices = mesh.vertices;
            Vector3[] normals = mesh.normals;
            int[] triangles = mesh.triangles;
            // Mesh-local to world through the object, then world to the container's local space.
            Matrix4x4 worldToLocalMatrix = decalContainer.transform.worldToLocalMatrix * obj.transform.localToWorldMatrix;
            for (int i = 0; i < triangles.Length; i += 3) {
                // Grows all three buffers before a triangle could overrun them: a polygon of at
                // most 32 points fans into at most 30 triangles, 90 entries, under the 96
                // reserved. At 32000 entries, doubling happens once count passes 31904.
                if (count + cropped.Length * 3 > decalVertices.Length) {
                    System.Array.Resize(ref decalVertices, decalVertices.Length * 2);
                    System.Array.Resize(ref decalUvs, decalUvs.Length * 2);
                    System.Array.Resize(ref decalTriangles, decalTriangles.Length * 2);
                }
                Vector3[] triangleVertices = new Vector3[]{
                worldToLocalMatrix.MultiplyPoint3x4(vertices[triangles[i + 0]]),
                worldToLocalMatrix.MultiplyPoint3x4(vertices[triangles[i + 1]]),
                worldToLocalMatrix.MultiplyPoint3x4(vertices[triangles[i + 2]]),
            };
                Vector3[] triangleNormals = new Vector3[]{
                worldToLocalMatrix.MultiplyVector(normals[triangles[i + 0]]),
                worldToLocalMatrix.MultiplyVector(normals[triangles[i + 1]]),
                worldToLocalMatrix.MultiplyVector(normals[triangles[i + 2]]),
            };
                // Triangles wholly inside are copied; u = x + 0.5 and v = z + 0.5 map the box's
                // -0.5..0.5 square to 0..1, so x = -0.25 gives u = 0.25.
                if (boundsCube.Contains(triangleVertices[0]) && boundsCube.Contains(triangleVertices[1]) && boundsCube.Contains(triangleVertices[2])) {
                    // The normal offset is scaled by zero, so vertices stay on the surface.
                    decalVertices[count + 0] = triangleVertices[0] + triangleNormals[0] * 0.0f;
                    decalVertices[count + 1] = triangleVertices[1] + triangleNormals[1] * 0.0f;
                    decalVertices[count + 2] = triangleVertices[2] + triangleNormals[2] * 0.0f;
                    decalUvs[count + 0].x = triangleVertices[0].x + 0.5f;
                    decalUvs[count + 0].y = triangleVertices[0].z + 0.5f;
                    decalUvs[count + 1].x = triangleVertices[1].x + 0.5f;
                    decalUvs[count + 1].y = triangleVertices[1].z + 0.5f;
                    decalUvs[count + 2].x = triangleVertices[2].x + 0.5f;
                    decalUvs[count + 2].y = triangleVertices[2].z + 0.5f;
                    decalTriangles[count + 0] = count + 0;
                    decalTriangles[count + 1] = count + 1;
                    decalTriangles[count + 2] = count + 2;
                    count += 3;
                } else {
                    // A triangle with any vertex above or below the box is dropped, not clipped in
                    // y.
                    if (triangleVertices[0].y < -0.5f || triangleVertices[1].y < -0.5f || triangleVertices[2].y < -0.5f)
                        continue;
                    if (triangleVertices[0].y > +0.5f || triangleVertices[1].y > +0.5f || triangleVertices[2].y > +0.5f)
                        continue;
                    int triangleMeshLocalCount = 0;
                    // This plane gives heights to box corners that fall inside the triangle.
                    Plane plane = new Plane(
                    triangleVertices[0],
                    triangleVertices[1],
                    triangleVertices[2]
                );
                    // Box corners inside the triangle in x-z become polygon points; vertices go in
                    // as 0, 2, 1, so a triangle that is counter-clockwise in (x, z) in 0, 1, 2
                    // order contributes no corners here.
                    for (int j = 0; j < 4; j++) {
                        if (InsideTriangleIgnoreY(triangleVertices[0], triangleVertices[2], triangleVertices[1], quadVertices[j])) {
                            cropped[triangleMeshLocalCount++] = pointOnAPlaneWithSampledY(quadVertices[j], plane);
                        }
                    }
                    // All four corners inside means the square lies within the triangle and is the
                    // whole polygon; otherwise each edge adds its start vertex if inside the box,
                    // then its crossings with the square's edges.
                    if (triangleMeshLocalCount < 4) {
                        for (int j = 0; j < 3; j++) {
                            int intersections = 0;
                            Vector3 vertex = triangleVertices[j];
                            Vector3 vertexNext = triangleVertices[(j + 1) % 3];
                            Vector3 vertexToNext = vertexNext - vertex;
                            if (boundsCube.Contains(vertex)) {
                                cropped[triangleMeshLocalCount++] = vertex;
                            }
                            Vector3 intersection = Vector3.zero;
                            for (int k = 0; k < 4; k++) {
                                Vector3 quadVertexLocal = quadVertices[k];
                                Vector3 quadVertexLocalNext = quadVertices[(k + 1) % 4];
                                if (LineIntersectionIgnoreY(
                                    vertex, vertexNext,
                                    quadVertexLocal, quadVertexLocalNext,
                                    out intersection)) {
                                    // A later crossing on the same edge is placed relative to the
                                    // previous one by projection on the edge direction: for edge
                                    // (0,0) to (1,0) with a stored crossing at x 0.8 and a new one
                                    // at x 0.2, the new one moves in front.
                                    if (intersections == 0) {
                                        cropped[triangleMeshLocalCount++] = intersection;
                                        intersections++;
                                    } else {
                                        Vector3 vertexToPrevious = cropped[triangleMeshLocalCount - 1] - vertex;
                                        Vector3 vertexToIntersection = intersection - vertex;
                                        if (DotIgnoreY(vertexToNext, vertexToPrevious) < DotIgnoreY(vertexToNext, vertexToIntersection)) {
                                            cropped[triangleMeshLocalCount++] = intersection;
                                        } else {
                                            Vector3 pastMovedToBack = cropped[triangleMeshLocalCount - 1];
                                            cropped[triangleMeshLocalCount - 1] = intersection;
                                            cropped[triangleMeshLocalCount++] = pastMovedToBack;
                                        }
                                        intersections++;
                                    }
                                }
                            }
                        }
                    }

                    // Centroid of the gathered points, the pivot for the angle sort below.
                    Vector3 middle = Vector3.zero;
                    for (int j = 0; j < triangleMeshLocalCount; ++j) {
                        middle += cropped[j];
                    }
                    middle /= triangleMeshLocalCount;
                    for (int j = 0; j < triangleMeshLocalCount; ++j) {
                        // Atan2 of x then z offsets measures each point's angle around the
                        // centroid; the insertion sort below orders points by it, swapping scores
                        // and points together.
                        scores[j] = Mathf.Atan2(cropped[j].x - middle.x, cropped[j].z - middle.z);
                    }
                    for (int j = 1; j < triangleMeshLocalCount; j++) {
                        for (int k = j; k > 0 && scores[k] < scores[k - 1]; k--) {
                            float score = scores[k - 1];
                            scores[k - 1] = scores[k];
                            scores[k] = score;
                            Vector3 vertex = cropped[k - 1];
                            cropped[k - 1] = cropped[k];
                            cropped[k] = vertex;
                        }
                    }

                    // Fans from the last sorted point: triangles (j, j+1, last) for j up to n-3,
                    // so five points give three triangles and fewer than three add none.
                    if (triangleMeshLocalCount >= 3) {
                        for (int j = 0; j < triangleMeshLocalCount - 2; j++) {
                            decalVertices[count + 0] = cropped[j + 0] + plane.normal * 0.0f;
                            decalVertices[count + 1] = cropped[j + 1] + plane.normal * 0.0f;
                            decalVertices[count + 2] = cropped[triangleMeshLocalCount - 1] + plane.normal * 0.0f;
                            decalUvs[count + 0].x = decalVertices[count + 0].x + 0.5f;
                            decalUvs[count + 0].y = decalVertices[count + 0].z + 0.5f;
                            decalUvs[count + 1].x = decalVertices[count + 1].x + 0.5f;
                            decalUvs[count + 1].y = decalVertices[count + 1].z + 0.5f;
                            decalUvs[count + 2].x = decalVertices[count + 2].x + 0.5f;
                            decalUvs[count + 2].y = decalVertices[count + 2].z + 0.5f;
                            decalTriangles[count + 0] = count + 0;
                            decalTriangles[count + 1] = count + 1;
                            decalTriangles[count + 2] = count + 2;
                            count += 3;
                        }
                    }

                }
            }
        }

        // Trims the buffers to count; the index array also has count entries, since each vertex is
        // indexed once, in order.
        Vector3[] finalDecalVertices = new Vector3[count];
        System.Array.Copy(decalVertices, finalDecalVertices, count);
        Vector2[] finalDecalUvs = new Vector2[count];
        System.Array.Copy(decalUvs, finalDecalUvs, count);
        int[] finalDecalTriangles = new int[count];
        System.Array.Copy(decalTriangles, finalDecalTriangles, count);

        Mesh decalMesh = decalContainer.GetComponent<MeshFilter>().mesh;
        // Clearing first stops the old triangle list from indexing past the new vertices; normals
        // are recomputed because none are copied.
        decalMesh.Clear();
        decalMesh.vertices = finalDecalVertices;
        decalMesh.uv = finalDecalUvs;
        decalMesh.triangles = finalDecalTriangles;
        decalMesh.RecalculateNormals();
    }

    public GameObject output;
    /// <summary>
    /// Transform at the last build. The default all-zero lastRotation never equals a real rotation
    /// under Quaternion ==, so the first Update always builds.
    /// </summary>
    private Vector3 lastPosition;
    private Quaternion lastRotation;
    private Vector3 lastLocalScale;

    private const int MAXIMUM_DECAL_BASE = 32000;

    /// <summary>
    /// Raised by each collectObjects call; a DecalTarget already stamped with the current value was
    /// taken in that call.
    /// </summary>
    private static uint collectionMarker = 0;

    void Update() {
        // With ExecuteInEditMode this also runs in the editor, so moving, turning or scaling the
        // decal there rebuilds it.
        if (lastPosition == transform.position && lastRotation == transform.rotation && lastLocalScale == transform.localScale)
            return;
        // Half the length of lossyScale is the half-diagonal of the scaled box: scale (2, 2, 2)
        // gives about 1.73, reaching its corners in any rotation.
        GameObject[] objects = collectObjects(transform.position, transform.lossyScale.magnitude * 0.5f);
        constructDecal(gameObject, objects);
        lastPosition = transform.position;
        lastRotation = transform.rotation;
        lastLocalScale = transform.localScale;
    }

    private static GameObject[] collectObjects(Vector3 position, float radius) {
        // Only colliders whose own GameObject has DecalTarget count; the marker keeps an object
        // with several colliders from being listed twice.
        Collider[] colliders = Physics.OverlapSphere(position, radius);
        collectionMarker++;
        List<GameObject> objects = new List<GameObject>();
        for (int i = 0; i < colliders.Length; i++) {
            DecalTarget decalTarget = colliders[i].gameObject.GetComponent<DecalTarget>();
            if (decalTarget != null && decalTarget.collectionAlgorithmMarker != collectionMarker) {
                decalTarget.collectionAlgorithmMarker = collectionMarker;
                objects.Add(colliders[i].gameObject);
            }
        }

        return objects.ToArray();
    }

    public static GameObject spawnDecal(Vector3 position, Quaternion rotation, Vector3 scale, Material material, Transform parent)
    {

        GameObject decalObject = new GameObject();
        decalObject.transform.position = position;
        // The extra -90 degree turn about x changes which axis of the given rotation becomes the
        // box's local y, the depth the decal is clipped along.
        decalObject.transform.rotation = rotation * Quaternion.Euler(-90, 0, 0);
        decalObject.transform.localScale = scale;
        // constructDecal writes into this MeshFilter, so it must exist first.
        decalObject.AddComponent<MeshFilter>();
        MeshRenderer renderer = decalObject.AddComponent<MeshRenderer>();
        renderer.material = material;
                
        // The given scale equals the world scale here, since the object has no parent yet.
        GameObject[] objects = collectObjects(position, scale.magnitude * 0.5f);
        constructDecal(decalObject, objects);

        // Parented after building; assigning transform.parent keeps the world pose, so the mesh
        // stays aligned. No GeometryDecal is added, so this mesh is never rebuilt when the object
        // moves.
        decalObject.transform.parent = parent;

        return decalObject;
    }

}
