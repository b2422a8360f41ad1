/*
 * Draws instanceCount copies of one mesh at random positions with a single indirect instanced call
 * each frame. UpdateBuffers fills a GPU buffer of per-instance matrices, binds it to the material
 * as matrixBuffer and writes the draw arguments; Draw then only replays argsBuffer. Start must
 * create argsBuffer before the first UpdateBuffers, setting generate rebuilds everything on the
 * next Update, and OnDestroy releases both buffers.
 */
using System.Runtime.InteropServices;
using UnityEngine;

// Per-instance data of the indirect shaders, padded to the buffer stride INDIRECT_SHADER_DATA_SIZE
[StructLayout(LayoutKind.Sequential, Size = IndirectInstancingTest.INDIRECT_SHADER_DATA_SIZE)]
public struct IndirectShaderData
{
    public Matrix4x4 PositionMatrix;
    public Matrix4x4 InversePositionMatrix;
}

public class IndirectInstancingTest : MonoBehaviour
{
    /// <summary>
    /// The two 4x4 float matrices take 128 of these bytes.
    /// </summary>
    public const int INDIRECT_SHADER_DATA_SIZE = 144;

    public Vector3 center;
    public Vector3 size;
    public Mesh mesh;
    public Material mat;
    private Bounds bounds;
    private int subMeshIndex = 0;
    public int instanceCount = 100000;

    public bool generate = false;

    /// <summary>
    /// Indirect draw arguments in order: index count per instance, instance count, start index,
    /// base vertex and start instance, which stays 0.
    /// </summary>
    private uint[] args = new uint[5] { 0, 0, 0, 0, 0 };

    private ComputeBuffer argsBuffer;
    private ComputeBuffer matrixBuffer;

    private void Start()
    {
        argsBuffer = new ComputeBuffer(1, args.Length * sizeof(uint), ComputeBufferType.IndirectArguments);

        UpdateBuffers();
    }

    private void Update()
    {
        if (generate)
        {
            generate = false;
            UpdateBuffers();
        }

        Draw();
    }

    private void OnDestroy()
    {
        if (argsBuffer != null)
            argsBuffer.Release();
        if (matrixBuffer != null)
            matrixBuffer.Release();
    }

    /// <summary>
    /// One draw-call to rule them all.
    /// </summary>
    private void Draw()
    {
        // bounds only tells Unity where the instances lie for culling; the actual positions come
        // from matrixBuffer in the shader.
        Graphics.DrawMeshInstancedIndirect(mesh, subMeshIndex, mat, bounds, argsBuffer);
    }

    /// <summary>
    /// Regenerate our transforms using new matrixBuffer (required when updating instancecount and bounds)
    /// </summary>
    private void UpdateBuffers()
    {
        bounds = new Bounds(center, size);

        if (matrixBuffer != null)
            matrixBuffer.Release();

        // Recreated on each rebuild so its length follows a changed instanceCount.
        matrixBuffer = new ComputeBuffer(instanceCount, INDIRECT_SHADER_DATA_SIZE);

        IndirectShaderData[] transforms = new IndirectShaderData[instanceCount];
        //Generate our transforms with pre-computed inverse matrices
        for (int i = 0; i < instanceCount; i++)
        {
            IndirectShaderData data = new IndirectShaderData();
            // Integer Range overload with exclusive max, so x is a whole number in -100..99, y in
            // -50..49 and z in -75..74.
            Vector3 position = new Vector3(Random.Range(-100, 100), Random.Range(-50, 50), Random.Range(-75, 75));
            Quaternion rotation = Quaternion.identity;
            Vector3 scale = Vector3.one;
            data.PositionMatrix = Matrix4x4.TRS(position, rotation, scale);
            // With identity rotation and unit scale the inverse is just the negated translation,
            // e.g. (3,0,-2) becomes (-3,0,2).
            data.InversePositionMatrix = data.PositionMatrix.inverse;

            transforms[i] = data;
        }

        matrixBuffer.SetData(transforms);
        mat.SetBuffer("matrixBuffer", matrixBuffer);

        if (mesh != null)
        {
            args[0] = mesh.GetIndexCount(subMeshIndex);
            args[1] = (uint)instanceCount;
            args[2] = mesh.GetIndexStart(subMeshIndex);
            args[3] = mesh.GetBaseVertex(subMeshIndex);
        }
        else
        {
            // Zero index and instance counts make the indirect draw render nothing.
            args[0] = args[1] = args[2] = args[3] = 0;
        }

        argsBuffer.SetData(args);
    }
}
