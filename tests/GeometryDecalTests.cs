using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Decal meshes clipped to a flat 2 x 2 target at the origin.</summary>
public class GeometryDecalTests
{
    // Loads a scene holding the target (with DecalTarget or not) and, when asked, an Update-driven decal.
    static GeometryDecal load(bool decalTarget, bool withDecal = false)
    {
        GeometryDecal decal = null;
        EngineLoop.reset();
        EngineLoop.registerScene("Decal", () =>
        {
            GameObject target = new GameObject("Target");
            Mesh mesh = new Mesh();
            mesh.vertices = new[] { new Vector3(-1, 0, -1), new Vector3(-1, 0, 1), new Vector3(1, 0, 1), new Vector3(1, 0, -1) };
            mesh.normals = new[] { Vector3.up, Vector3.up, Vector3.up, Vector3.up };
            mesh.triangles = new[] { 0, 1, 2, 0, 2, 3 };
            target.AddComponent<MeshFilter>().sharedMesh = mesh;
            target.AddComponent<BoxCollider>().size = new Vector3(2, 0.1f, 2);
            if (decalTarget) target.AddComponent<DecalTarget>();
            if (withDecal)
            {
                GameObject decalObject = new GameObject("Decal");
                decalObject.AddComponent<MeshFilter>();
                decal = decalObject.AddComponent<GeometryDecal>();
            }
        });
        SceneManager.LoadScene("Decal");
        EngineLoop.frame(0.02f);
        return decal;
    }

    // Spawns a unit decal at (x, 0, 0) projecting down onto the target (its local axes match the world's).
    static Mesh spawn(float x)
    {
        return GeometryDecal.spawnDecal(new Vector3(x, 0, 0), Quaternion.Euler(90, 0, 0), Vector3.one, null, null).GetComponent<MeshFilter>().sharedMesh;
    }

    static void near(Vector3 expected, Vector3 actual) { Assert.True(expected == actual, expected + " != " + actual); }

    [Fact]
    public void DecalOverTargetIsTheClippedQuadWithFullUvs()
    {
        load(true);
        Mesh mesh = spawn(0);
        Assert.Equal(6, mesh.triangles.Length);
        near(new Vector3(-0.5f, 0, -0.5f), mesh.bounds.min);
        near(new Vector3(0.5f, 0, 0.5f), mesh.bounds.max);
        Assert.All(mesh.uv, uv => Assert.True((uv.x == 0 || uv.x == 1) && (uv.y == 0 || uv.y == 1), uv.ToString()));
    }

    [Fact]
    public void TargetWithoutDecalTargetIsIgnored()
    {
        load(false);
        Assert.Empty(spawn(0).vertices);
    }

    [Fact]
    public void UpdateRebuildsOnlyAfterTheDecalMoves()
    {
        GeometryDecal decal = load(true, true);
        MeshFilter filter = decal.GetComponent<MeshFilter>();
        Assert.Equal(6, filter.sharedMesh.triangles.Length);
        filter.sharedMesh = null;
        EngineLoop.frame(0.02f);
        Assert.Null(filter.sharedMesh);
        decal.transform.position = new Vector3(1, 0, 0);
        EngineLoop.frame(0.02f);
        near(new Vector3(0, 0, 0.5f), filter.sharedMesh.bounds.max);
    }

    // The example level: a scaled decal spawned under a parent over a target away from the origin.
    [Fact]
    public void SolvingTheExampleMineMarksThePartOfTheFloorItCovers()
    {
        Play.start();
        Assert.DoesNotContain("mine mark", GameConsole.state());
        Play.run("tap areaMine", "wait 2", "tap button2", "tap button3", "wait 1");
        Assert.Contains("mine mark: 2 triangles, world vertices (-19, 0, 8.5) (-19, 0, 10.5) (-18, 0, 8.5) (-18, 0, 10.5)", GameConsole.state());
        // The kept half keeps its half of the texture.
        Assert.All(StandInLevel.mineMark.GetComponent<MeshFilter>().sharedMesh.uv, uv => Assert.InRange(uv.x, 0f, 0.5f));
    }
}
