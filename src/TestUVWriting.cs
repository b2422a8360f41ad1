/*
 * Writes per-vertex data into a mesh's extra UV channels and colours. BakePositionalUVs stores
 * each vertex's world position in channel 1 and the owner's world position in channel 2.
 * BakeRandomUVs fills channels 0 to 3 and the vertex colours with random values, and setting bake
 * runs it once on this object's mesh.
 */
using System.Collections.Generic;
using UnityEngine;

public class TestUVWriting : MonoBehaviour
{
    public bool bake;

    void Update()
    {
        if (bake)
        {
            bake = false;
            BakeRandomUVs(GetComponent<MeshFilter>().mesh);
        }
    }

    public static void BakePositionalUVs(MeshFilter meshFilter)
    {
        BakePositionalUVs(meshFilter.mesh, meshFilter.transform);
    }

    public static void BakePositionalUVs(Mesh mesh, Transform owner)
    {
        List<Vector3> uv1 = new List<Vector3>();
        List<Vector3> uv2 = new List<Vector3>();
        for (int i = 0; i < mesh.vertices.Length; i++)
        {
            uv1.Add(GetVertexWorldPosition(mesh.vertices[i], owner));
            // Every vertex gets the same value, the owner's world position.
            uv2.Add(owner.transform.position);
        }

        mesh.SetUVs(1, uv1);
        mesh.SetUVs(2, uv2);
    }

    public static void BakeRandomUVs(Mesh mesh)
    {
        List<Vector4> r = new List<Vector4>();
        List<Vector4> g = new List<Vector4>();
        List<Vector4> b = new List<Vector4>();
        List<Vector4> a = new List<Vector4>();

        List<Color> c = new List<Color>();

        for (int i = 0; i < mesh.vertices.Length; i++)
        {
            // Each channel pins a different component to 1: x in channel 0, y in 1, z in 2 and w
            // in 3; the rest are random in 0..1.
            Vector4 randomUVStart = new Vector4(1, Random.Range(0f,1f), Random.Range(0f, 1f), Random.Range(0f, 1));
            Vector4 randomUVMid = new Vector4(Random.Range(0f, 1f), 1, Random.Range(0f, 1f), Random.Range(0f, 1));
            Vector4 randomUVEnd = new Vector4(Random.Range(0f, 1f), Random.Range(0f, 1f), 1, Random.Range(0f, 1));
            Vector4 randomUVStray = new Vector4(Random.Range(0f, 1f), Random.Range(0f, 1f), Random.Range(0f, 1f), 1f);
            r.Add(randomUVStart);
            g.Add(randomUVMid);
            b.Add(randomUVEnd);
            a.Add(randomUVStray);

            Color randomColor = new Color(100, -20, Random.Range(0f, 1f), 0);
            c.Add(randomColor);
        }

        mesh.SetUVs(0, r);
        mesh.SetUVs(1, g);
        mesh.SetUVs(2, b);
        mesh.SetUVs(3, a);

        mesh.SetColors(c);
    }

    // mesh.vertex to worldspace
    public static Vector3 GetVertexWorldPosition(Vector3 vertex, Transform owner)
    {
        // MultiplyPoint3x4 applies the affine part of the matrix, e.g. vertex (1,0,0) under an
        // owner at (5,0,0) with no rotation or scale gives (6,0,0).
        return owner.localToWorldMatrix.MultiplyPoint3x4(vertex);
    }
}
