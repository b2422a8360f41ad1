/*
 * Tests the instancing demos. The support indicator must remove its picture when the host supports
 * instancing. InstancingTest must draw its grid in fixed-size padded batches.
 * IndirectInstancingTest must fill its argument buffer and its matrix buffer. In both demos, the
 * generate flag must rebuild the content on the next frame.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class InstancingTests
{
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void NotSupportedPictureGoesOnlyWhenInstancingIsSupported(bool supported)
    {
        SceneHost.Reset();
        SceneHost.supportsInstancing = supported;
        GameObject picture = new GameObject("InstancingNotSupportedPic");
        picture.AddComponent<InstancingSupportIndicator>();
        SceneHost.Frame();
        // When instancing is supported, the "not supported" picture must be gone after the first
        // frame; otherwise it stays.
        Assert.Equal(!supported, SceneHost.scene.Contains(picture));
    }

    [Fact]
    public void TestGridDrawsPaddedBatchesAndGenerateRollsTheWallsAgain()
    {
        SceneHost.Reset();
        InstancingTest test = new GameObject("InstancingTest").AddComponent<InstancingTest>();
        test.arraySize = new Vector2(3, 2);
        test.floorMesh = new Mesh();
        test.pillarMesh = new Mesh();
        test.wallMeshes.Add(new Mesh());
        test.wallMeshes.Add(new Mesh());
        SceneHost.Frame();

        DrawCall floor = Assert.Single(SceneHost.draws, d => d.mesh == test.floorMesh);
        DrawCall pillars = Assert.Single(SceneHost.draws, d => d.mesh == test.pillarMesh);
        // The floor draw must pass a fixed 1000-matrix array with only 3 * 2 = 6 entries set; the
        // rest stay all-zero. The 12 pillar entries match (3 + 1) * (2 + 1).
        Assert.Equal(1000, floor.matrices.Length);
        Assert.Equal(6, floor.matrices.Count(m => !m.Equals(default(Matrix4x4))));
        Assert.Equal(12, pillars.matrices.Count(m => !m.Equals(default(Matrix4x4))));

        Matrix4x4[] walls = SceneHost.draws.Where(d => test.wallMeshes.Contains(d.mesh)).SelectMany(d => d.matrices).ToArray();
        test.generate = true;
        SceneHost.Frame();
        // generate works as a one-shot flag: it is cleared after the rebuild, and the rerolled
        // walls must differ from the first set.
        Assert.False(test.generate);
        Assert.NotEqual(walls, SceneHost.draws.Where(d => test.wallMeshes.Contains(d.mesh)).SelectMany(d => d.matrices).ToArray());
    }

    [Fact]
    public void IndirectTestFillsArgsAndInvertibleMatricesAndRebuildsOnGenerate()
    {
        SceneHost.Reset();
        IndirectInstancingTest test = new GameObject("IndirectInstancingTest").AddComponent<IndirectInstancingTest>();
        test.instanceCount = 20;
        test.mesh = Scenes.Triangle();
        test.mat = new Material();
        SceneHost.Frame();

        uint[] args = new uint[5];
        Assert.Single(SceneHost.draws).args.GetData(args);
        // The indirect argument layout is index count per instance (3 for the triangle), instance
        // count, start index, base vertex and start instance.
        Assert.Equal(new uint[] { 3, 20, 0, 0, 0 }, args);
        IndirectShaderData[] data = new IndirectShaderData[20];
        test.mat.buffers["matrixBuffer"].GetData(data);
        foreach (IndirectShaderData d in data)
        {
            // Each stored matrix multiplied by its stored inverse must give the point back, to 3
            // decimals.
            Vector3 point = (d.PositionMatrix * d.InversePositionMatrix).MultiplyPoint3x4(new Vector3(1, 2, 3));
            Assert.Equal(1f, point.x, 3);
            Assert.Equal(2f, point.y, 3);
            Assert.Equal(3f, point.z, 3);
        }

        test.instanceCount = 5;
        test.generate = true;
        SceneHost.Frame();
        Assert.Single(SceneHost.draws).args.GetData(args);
        // After regenerating with 5 instances, both the arguments and the size of the matrix
        // buffer must follow.
        Assert.Equal(5u, args[1]);
        Assert.Equal(5, test.mat.buffers["matrixBuffer"].count);
    }
}
