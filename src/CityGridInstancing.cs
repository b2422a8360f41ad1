/*
 * Turns a CityGrid's cells into draw calls. Start gathers one matrix list per mesh, wall meshes
 * first and then pillar meshes, holding every wall the grid does not mark passable and every
 * pillar on the corner of an existing cell. It then builds, once per mesh, both the instanced
 * batches and the indirect-draw buffers. Update draws each mesh that has instances every frame, in
 * whichever InstancingMode is selected at that moment.
 */
using System.Collections.Generic;
using UnityEngine;

public enum InstancingMode { DISABLED, INSTANCED, INSTANCED_INDIRECT }

/// <summary>
/// Draws the CityGrid on the same GameObject each frame: its closed walls (y walls as floors and
/// ceilings) and the pillars around existing cells, in the chosen instancing mode.
/// </summary>
public class CityGridInstancing : MonoBehaviour
{
    // Graphics.DrawMeshInstanced() accepts at most 1023 instances a call
    private const int BATCH_SIZE = 1023;

    /// <summary>
    /// Read on every Update, and Start prepares the data for all three modes, so the mode can
    /// change between frames with no rebuild.
    /// </summary>
    public InstancingMode instancingMode = InstancingMode.INSTANCED;
    /// <summary>
    /// World units per cell: cell (x, y, z) is centred at (x, y, z) * cellSize.
    /// </summary>
    public float cellSize = 8;
    public List<Mesh> wallMeshes = new List<Mesh>();
    public List<Mesh> pillarMeshes = new List<Mesh>();
    public Material mat;

    // Wall meshes first, then pillar meshes; every list below is indexed the same way
    private List<Mesh> meshes = new List<Mesh>();
    private List<List<Matrix4x4>> transforms = new List<List<Matrix4x4>>();
    private List<List<Matrix4x4[]>> batches = new List<List<Matrix4x4[]>>();
    /// <summary>
    /// Null for meshes with no instances; Update skips those meshes before these lists are read.
    /// </summary>
    private List<ComputeBuffer> argsBuffers = new List<ComputeBuffer>();
    private List<MaterialPropertyBlock> matrixBlocks = new List<MaterialPropertyBlock>();
    private Bounds bounds;

    // CityGrid.Awake has generated the city by now
    void Start()
    {
        CityGrid grid = GetComponent<CityGrid>();
        meshes.AddRange(wallMeshes);
        meshes.AddRange(pillarMeshes);
        foreach (Mesh mesh in meshes)
        {
            transforms.Add(new List<Matrix4x4>());
        }

        for (int x = 0; x < grid.CITY_LENGTH; x++)
        {
            for (int y = 0; y < grid.CITY_HEIGHT; y++)
            {
                for (int z = 0; z < grid.CITY_WIDTH; z++)
                {
                    // Each cell adds its negative-side walls; the last cell on an axis adds the positive side too
                    Vector3Int cell = new Vector3Int(x, y, z);
                    // A wall shared by two cells is added once, as the negative side of the cell
                    // beyond it: the face between cells 2 and 3 on x comes from cell 3.
                    AddWall(grid, cell, Axis.X, false);
                    AddWall(grid, cell, Axis.Y, false);
                    AddWall(grid, cell, Axis.Z, false);
                    if (x == grid.CITY_LENGTH - 1) AddWall(grid, cell, Axis.X, true);
                    if (y == grid.CITY_HEIGHT - 1) AddWall(grid, cell, Axis.Y, true);
                    if (z == grid.CITY_WIDTH - 1) AddWall(grid, cell, Axis.Z, true);
                }
            }
        }

        // Pillar (x, z) stands on the corner of cells x - 1 and x, z - 1 and z
        for (int x = 0; x <= grid.CITY_LENGTH; x++)
        {
            for (int y = 0; y < grid.CITY_HEIGHT; y++)
            {
                for (int z = 0; z <= grid.CITY_WIDTH; z++)
                {
                    // x and z run up to the length and width themselves so the far edge gets
                    // pillars, which asks CellExists about cells at -1 and one past each end. A
                    // corner gets a pillar when any of its four cells exists.
                    if (grid.CellExists(new Vector3Int(x - 1, y, z - 1)) || grid.CellExists(new Vector3Int(x, y, z - 1)) ||
                        grid.CellExists(new Vector3Int(x - 1, y, z)) || grid.CellExists(new Vector3Int(x, y, z)))
                    {
                        // Pillar (0, y, 0) stands at (-4, 8y, -4) when cellSize is 8, half a cell
                        // before cell 0's centre on x and z.
                        Vector3 position = new Vector3((x - 0.5f) * cellSize, y * cellSize, (z - 0.5f) * cellSize);
                        // Pillar meshes follow the wall meshes in meshes, so the index from
                        // GetPillar is offset by the wall count.
                        int meshIndex = wallMeshes.Count + grid.GetPillar(new Vector3Int(x, y, z)).meshIndex;
                        transforms[meshIndex].Add(Matrix4x4.TRS(position, Quaternion.identity, Vector3.one));
                    }
                }
            }
        }

        Vector3 citySize = new Vector3(grid.CITY_LENGTH, grid.CITY_HEIGHT, grid.CITY_WIDTH) * cellSize;
        // Cell centres span 0 to (n - 1) * cellSize, so the box is centred halfway and grown by
        // one cell to reach the outer walls: 8 by 4 by 8 cells of size 8 give centre (28, 12, 28)
        // and size (72, 40, 72).
        bounds = new Bounds((citySize - Vector3.one * cellSize) * 0.5f, citySize + Vector3.one * cellSize);
        for (int i = 0; i < meshes.Count; i++)
        {
            BuildDrawData(meshes[i], transforms[i]);
        }
    }

    void Update()
    {
        for (int i = 0; i < meshes.Count; i++)
        {
            if (transforms[i].Count == 0)
            {
                continue;
            }

            switch (instancingMode)
            {
                case InstancingMode.DISABLED:
                    foreach (Matrix4x4 transform in transforms[i])
                    {
                        Graphics.DrawMesh(meshes[i], transform, mat, 0);
                    }
                    break;
                case InstancingMode.INSTANCED:
                    foreach (Matrix4x4[] batch in batches[i])
                    {
                        Graphics.DrawMeshInstanced(meshes[i], 0, mat, batch, batch.Length);
                    }
                    break;
                case InstancingMode.INSTANCED_INDIRECT:
                    // One call per mesh covers all of its instances; the mesh's own property block
                    // supplies its matrices.
                    Graphics.DrawMeshInstancedIndirect(meshes[i], 0, mat, bounds, argsBuffers[i], 0, matrixBlocks[i]);
                    break;
            }
        }
    }

    private void AddWall(CityGrid grid, Vector3Int cell, Axis axis, bool sign)
    {
        CellDirection direction = new CellDirection(axis, sign);
        if (grid.WallIsPassable(cell, direction))
        {
            return;
        }

        // Walls stand half a cell off the cell centre; x walls are turned like InstancingTest's, y walls lie flat
        float half = sign ? 0.5f : -0.5f;
        // Worked out in cell units and scaled at the end: the positive-x wall of cell (2, 0, 3)
        // becomes (2.5, 0, 3) * 8 = (20, 0, 24), turned 90 degrees about y.
        Vector3 position = new Vector3(cell.x, cell.y, cell.z);
        Quaternion rotation = Quaternion.identity;
        switch (axis)
        {
            case Axis.X:
                position.x += half;
                rotation = Quaternion.Euler(0, 90, 0);
                break;
            case Axis.Y:
                position.y += half;
                rotation = Quaternion.Euler(90, 0, 0);
                break;
            case Axis.Z:
                position.z += half;
                break;
        }

        // Walls come first in meshes, so the index from GetWall needs no offset.
        int meshIndex = grid.GetWall(cell, direction).meshIndex;
        transforms[meshIndex].Add(Matrix4x4.TRS(position * cellSize, rotation, Vector3.one));
    }

    // Instanced batches and the indirect buffers of one mesh, built once as the city does not change
    private void BuildDrawData(Mesh mesh, List<Matrix4x4> meshTransforms)
    {
        List<Matrix4x4[]> meshBatches = new List<Matrix4x4[]>();
        for (int i = 0; i < meshTransforms.Count; i += BATCH_SIZE)
        {
            // The last batch takes whatever is left: 2500 matrices give batches of 1023, 1023 and
            // 454.
            meshBatches.Add(meshTransforms.GetRange(i, System.Math.Min(BATCH_SIZE, meshTransforms.Count - i)).ToArray());
        }
        batches.Add(meshBatches);

        if (meshTransforms.Count == 0)
        {
            // The null entries keep argsBuffers and matrixBlocks aligned with meshes even when a
            // mesh has no instances.
            argsBuffers.Add(null);
            matrixBlocks.Add(null);
            return;
        }

        IndirectShaderData[] data = new IndirectShaderData[meshTransforms.Count];
        for (int i = 0; i < data.Length; i++)
        {
            data[i].PositionMatrix = meshTransforms[i];
            data[i].InversePositionMatrix = meshTransforms[i].inverse;
        }
        // The stride comes from IndirectInstancingTest, so both build the buffer with the same
        // element size.
        ComputeBuffer matrixBuffer = new ComputeBuffer(data.Length, IndirectInstancingTest.INDIRECT_SHADER_DATA_SIZE);
        matrixBuffer.SetData(data);
        MaterialPropertyBlock block = new MaterialPropertyBlock();
        // The buffer is bound to a property block rather than to mat, so each mesh's draw sees its
        // own matrices while every mesh shares one material.
        block.SetBuffer("matrixBuffer", matrixBuffer);
        matrixBlocks.Add(block);

        // Indirect arguments in order: index count, instance count, start index, base vertex and
        // start instance, all taken from submesh 0.
        uint[] args = new uint[5] { mesh.GetIndexCount(0), (uint)data.Length, mesh.GetIndexStart(0), mesh.GetBaseVertex(0), 0 };
        ComputeBuffer argsBuffer = new ComputeBuffer(1, args.Length * sizeof(uint), ComputeBufferType.IndirectArguments);
        argsBuffer.SetData(args);
        argsBuffers.Add(argsBuffer);
    }
}
