/*
 * Lays out a grid of floor tiles, walls and pillars and redraws it every frame with instanced draw
 * calls. Each Generate method builds the TRS matrices for its part, then BatchTransformArray cuts
 * them into fixed-size arrays that DrawBatches hands to Graphics.DrawMeshInstanced one by one.
 * Start builds the grids once, and setting generate rebuilds them, which also re-rolls the random
 * walls. Every part is drawn with the one material mat.
 */
using System.Collections.Generic;
using UnityEngine;

public class InstancingTest : MonoBehaviour
{
    // Instancing Graphics.DrawMeshInstanced() only accepts batches of 1023 objects
    // However, apparently we can pass an array of all 1023 objects exactly
    // https://forum.unity.com/threads/drawmeshinstanced-error.487446/
    private const int BATCH_SIZE = 1000;

    public Vector2 cellSize = new Vector2(8, 8);
    public Vector2 arraySize = new Vector2(20, 20);
    public Mesh floorMesh;
    public Mesh pillarMesh;
    public List<Mesh> wallMeshes = new List<Mesh>();

    public Material mat;
    public Vector2 jog;

    public bool generate = false;

    private List<Matrix4x4[]> floorTransforms = new List<Matrix4x4[]>();
    /// <summary>
    /// One batch list per entry of wallMeshes, in the same order; Update indexes it by wall mesh
    /// index, so both must have the same count.
    /// </summary>
    private List<List<Matrix4x4[]>> wallTransforms = new List<List<Matrix4x4[]>>();
    private List<Matrix4x4[]> pillarTransforms = new List<Matrix4x4[]>();


    // Use this for initialization
    void Start()
    {
        floorTransforms = GenerateFloorGrid();
        wallTransforms = GenerateWallGrid();
        pillarTransforms = GeneratePillarGrid();
    }
	
	// Update is called once per frame
	void Update ()
    {
		if (generate)
        {
            generate = false;
            floorTransforms = GenerateFloorGrid();
            wallTransforms = GenerateWallGrid();
            pillarTransforms = GeneratePillarGrid();
        }

        DrawBatches(floorMesh, mat, floorTransforms);
        DrawBatches(pillarMesh, mat, pillarTransforms);

        for (int i = 0;i < wallMeshes.Count;i++)
        {
            DrawBatches(wallMeshes[i], mat, wallTransforms[i]);
        }
    }

    private List<Matrix4x4[]> GenerateFloorGrid()
    {
        // One floor tile per cell, e.g. the default 20 x 20 array gives 400 tiles at x and z steps
        // of 8.
        Matrix4x4[] transformArray = new Matrix4x4[(int)arraySize.x * (int)arraySize.y];
        int i = 0;
        for (int x = 0;x < arraySize.x; x++)
        {
            for (int y = 0; y < arraySize.y; y++)
            {
                // Floor tiles sit on cell corners with no jog offset, unlike walls and pillars.
                Vector3 position = new Vector3(x * cellSize.x, 0, y * cellSize.y);
                Quaternion rotation = Quaternion.identity;
                Vector3 scale = Vector3.one;
                Matrix4x4 transform = Matrix4x4.TRS(position, rotation, scale);
                transformArray[i] = transform;
                i++;
            }
        }

        return BatchTransformArray(transformArray);
    }

    private List<List<Matrix4x4[]>> GenerateWallGrid()
    {
        List<List<Matrix4x4>> finalTransforms = new List<List<Matrix4x4>>();
        for (int i = 0;i  < wallMeshes.Count;i++)
        {
            finalTransforms.Add(new List<Matrix4x4>());
        }

        for (int x = 0; x < arraySize.x; x++)
        {
            // Walls along x: arraySize.y + 1 rows close both ends, giving 20 x 21 = 420 candidate
            // slots by default, each shifted by jog.y in z.
            for (int y = 0; y < arraySize.y+1; y++)
            {
                Vector3 position = new Vector3(x * cellSize.x, 0, y * cellSize.y + jog.y);
                Quaternion rotation = Quaternion.identity;
                Vector3 scale = Vector3.one;
                Matrix4x4 transform = Matrix4x4.TRS(position, rotation, scale);

                float r = Random.Range(0, 1f);
                // Each slot is kept with chance one half and given to a random wall mesh; the int
                // Range excludes Count, so the index stays in range. With no wall meshes nothing
                // is kept.
                if (r < 0.5f && finalTransforms.Count > 0)
                {
                    finalTransforms[Random.Range(0,finalTransforms.Count)].Add(transform);
                }
            }
        }

        for (int x = 0; x < arraySize.x + 1; x++)
        {
            for (int y = 0; y < arraySize.y; y++)
            {
                Vector3 position = new Vector3(x * cellSize.x + jog.x, 0, y * cellSize.y);
                // Walls along z are turned 90 degrees about y and shifted by jog.x instead.
                Quaternion rotation = Quaternion.Euler(0,90,0);
                Vector3 scale = Vector3.one;
                Matrix4x4 transform = Matrix4x4.TRS(position, rotation, scale);

                float r = Random.Range(0, 1f);
                if (r < 0.5f && finalTransforms.Count > 0)
                {
                    finalTransforms[Random.Range(0, finalTransforms.Count)].Add(transform);
                }
            }
        }

        List<List<Matrix4x4[]>> result = new List<List<Matrix4x4[]>>();
        for (int i = 0;i < finalTransforms.Count;i++)
        {
            result.Add(BatchTransformArray(finalTransforms[i].ToArray()));
        }
        return result;
    }

    private List<Matrix4x4[]> GeneratePillarGrid()
    {
        // Pillars stand on every grid corner, (20 + 1) x (20 + 1) = 441 by default.
        Matrix4x4[] transformArray = new Matrix4x4[((int)arraySize.x + 1) * ((int)arraySize.y  + 1)];
        int i = 0;
        for (int x = 0; x < arraySize.x + 1; x++)
        {
            for (int y = 0; y < arraySize.y + 1; y++)
            {
                Vector3 position = new Vector3(x * cellSize.x + jog.x, 0, y * cellSize.y + jog.y);
                Quaternion rotation = Quaternion.identity;
                Vector3 scale = Vector3.one;
                Matrix4x4 transform = Matrix4x4.TRS(position, rotation, scale);
                transformArray[i] = transform;
                i++;
            }
        }

        return BatchTransformArray(transformArray);
    }

    List<Matrix4x4[]> BatchTransformArray(Matrix4x4[] transformArray)
    {
        List<Matrix4x4[]> result = new List<Matrix4x4[]>();

        // E.g. 2500 matrices give batches starting at 0, 1000 and 2000; the last copies only 500,
        // and its other 500 slots stay as default all-zero matrices.
        for(int i = 0;i < transformArray.Length;i += BATCH_SIZE)
        {
            Matrix4x4[] batch = new Matrix4x4[BATCH_SIZE];
            System.Array.Copy(transformArray, i, batch, 0, System.Math.Min(BATCH_SIZE, transformArray.Length-i));

            result.Add(batch);
        }

        return result;
    }

    void DrawBatches(Mesh mesh, Material mat, List<Matrix4x4[]> transformBatches)
    {
        foreach (var batch in transformBatches)
        {
            // Every batch array is BATCH_SIZE long, so each call draws BATCH_SIZE instances of
            // submesh 0, including any zero matrices at the end of the last batch.
            Graphics.DrawMeshInstanced(mesh, 0, mat, batch);
        }
    }
}
