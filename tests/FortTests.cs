/*
 * Tests the fort baking scripts. FortPartBaker must combine its child FortPlanks into one mesh
 * that carries per-plank data in UV channels, save that mesh and randomize durations. FortPlank
 * must record its offsets from a resting pose, lerp between poses and bake its data into its own
 * copy of the mesh. Every step is triggered by setting a flag and then running a frame.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class FortTests
{
    /// <summary>
    /// Makes a plank child at a local position; each plank gets a fresh one-triangle mesh.
    /// </summary>
    static FortPlank Plank(string name, Transform parent, Vector3 position)
    {
        GameObject plank = new GameObject(name);
        plank.transform.parent = parent;
        plank.transform.localPosition = position;
        plank.AddComponent<MeshFilter>().sharedMesh = Scenes.Triangle();
        return plank.AddComponent<FortPlank>();
    }

    [Fact]
    public void BakerAwayFromOriginBakesSavesAndRandomizesItsPlanks()
    {
        SceneHost.Reset();
        GameObject fort = new GameObject("Fort");
        // The fort sits away from the origin, so the baked x in uv1.w must equal the plank's local
        // x (1 and 2), not its world x (11 and 12).
        fort.transform.localPosition = new Vector3(10, 0, 5);
        FortPartBaker baker = fort.AddComponent<FortPartBaker>();
        baker.previewObj = new GameObject("FortPreview");
        baker.previewObj.AddComponent<MeshFilter>();
        FortPlank[] planks = { Plank("Plank1", fort.transform, new Vector3(1, 2, 0)), Plank("Plank2", fort.transform, new Vector3(2, 2, 0)) };
        planks[0].startTime = 1;
        planks[0].duration = 3;
        planks[1].startTime = 2;
        planks[1].duration = 4;
        // The first frame runs Awake and Start; baking is only requested before the second frame.
        SceneHost.Frame();
        baker.bakeCombinedMesh = true;
        SceneHost.Frame();

        Mesh combined = baker.combinedMesh;
        Assert.Same(combined, baker.previewObj.GetComponent<MeshFilter>().sharedMesh);
        // Two three-vertex planks give 6 vertices, and the second triangle's indices are shifted
        // to 3, 4, 5.
        Assert.Equal(6, combined.vertexCount);
        Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, combined.triangles);
        List<Vector4>[] uvs = { new List<Vector4>(), new List<Vector4>(), new List<Vector4>(), new List<Vector4>() };
        for (int channel = 0; channel < 4; channel++) combined.GetUVs(channel, uvs[channel]);
        Assert.All(combined.tangents, t => Assert.Equal(1f, t.w));
        for (int v = 0; v < 6; v++)
        {
            // Vertex v belongs to plank v / 3, so vertices 0 to 2 belong to the first plank and 3
            // to 5 to the second.
            FortPlank plank = planks[v / 3];
            Assert.Equal(plank.startTime, uvs[0][v].z);
            Assert.Equal(plank.duration, uvs[0][v].w);
            Assert.Equal(plank.transform.localPosition.x, uvs[1][v].w, 4);
            // Both planks are at local y 2 and z 0, which is what uv2.w and uv3.w must hold.
            Assert.Equal(2f, uvs[2][v].w, 4);
            Assert.Equal(0f, uvs[3][v].w, 4);
        }

        // The asset is written relative to the current directory, so the test first moves into a
        // fresh temp folder. The first line, "6 6", is the vertex count and the index count.
        string project = Directory.CreateTempSubdirectory().FullName;
        Directory.SetCurrentDirectory(project);
        baker.saveMesh = true;
        SceneHost.Frame();
        Assert.Equal("6 6", File.ReadAllLines(Path.Combine(project, "Assets", "Fort Part.asset"))[0]);

        baker.durationRange = new Vector2(5, 6);
        baker.randomizeDuration = true;
        SceneHost.Frame();
        // Both durations must land within 5 to 6, bounds included.
        Assert.All(planks, p => Assert.InRange(p.duration, 5, 6));
    }
}

public class FortPlankTests
{
    [Fact]
    public void PlankPosesLerpsAndBakesIntoItsOwnMesh()
    {
        SceneHost.Reset();
        Mesh shared = Scenes.Triangle();
        GameObject plankObject = new GameObject("Plank");
        plankObject.transform.localPosition = new Vector3(1, 2, 3);
        plankObject.AddComponent<MeshFilter>().sharedMesh = shared;
        FortPlank plank = plankObject.AddComponent<FortPlank>();
        // The resting pose is taken at local position (1,2,3) with no rotation and scale 1.
        plank.setRestingTransform = true;
        SceneHost.Frame();
        Assert.All(plankObject.GetComponent<MeshFilter>().mesh.tangents, t => Assert.Equal(1f, t.w));
        Transform transform = plankObject.transform;
        transform.localPosition = new Vector3(0, 5, 0);
        transform.localEulerAngles = new Vector3(0, 90, 0);
        transform.localScale = new Vector3(2, 2, 2);
        plank.setSpawnTransform = true;
        SceneHost.Frame();
        // Lerp 1 must bring the plank back to zero position and rotation, so the offsets are the
        // spawn pose negated, and the scale offset is 1 - 2 = -1 on each axis.
        Assert.Equal(new Vector3(0, -5, 0), plank.offsetPosition);
        Assert.Equal(new Vector3(0, -90, 0), plank.offsetRotation);
        Assert.Equal(new Vector3(-1, -1, -1), plank.offsetScale);

        plank.lerpMode = true;
        plank.Lerp = 0;
        SceneHost.Frame();
        Assert.Equal(new Vector3(0, 5, 0), transform.localPosition);
        Assert.Equal(new Vector3(2, 2, 2), transform.localScale);
        plank.Lerp = 1;
        SceneHost.Frame();
        Assert.Equal(Vector3.zero, transform.localPosition);
        Assert.Equal(Vector3.zero, transform.localEulerAngles);

        plank.startTime = 2;
        plank.duration = 3;
        plank.bakeUVs = true;
        SceneHost.Frame();
        Mesh own = plankObject.GetComponent<MeshFilter>().sharedMesh;
        // Baking UVs must give the plank its own mesh with the resting position (1,2,3) built into
        // its vertices. The shared triangle must keep vertex (0,0,0) and have no uv1, which the
        // last lines check.
        Assert.NotSame(shared, own);
        Assert.Equal(new Vector3(1, 2, 3), own.vertices[0]);
        List<Vector4>[] uvs = { new List<Vector4>(), new List<Vector4>(), new List<Vector4>(), new List<Vector4>() };
        for (int channel = 0; channel < 4; channel++) own.GetUVs(channel, uvs[channel]);
        // uv0.zw must hold the start time and duration. uv1, uv2 and uv3 must hold the position,
        // rotation and scale offsets in xyz.
        Assert.All(uvs[0], uv => Assert.Equal((2f, 3f), (uv.z, uv.w)));
        Assert.All(uvs[1], uv => Assert.Equal(new Vector4(0, -5, 0, 0), uv));
        Assert.All(uvs[2], uv => Assert.Equal(new Vector4(0, -90, 0, 0), uv));
        Assert.All(uvs[3], uv => Assert.Equal(new Vector4(-1, -1, -1, 0), uv));
        Assert.Equal(Vector3.zero, shared.vertices[0]);
        shared.GetUVs(1, uvs[1]);
        Assert.Empty(uvs[1]);
    }
}
