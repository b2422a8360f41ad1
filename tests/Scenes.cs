/*
 * Builders shared by the tests. City sets up a CityGrid's size and seed on a new object and leaves
 * generation to the first frame. Triangle makes a one-triangle mesh with normals, tangents and uv
 * filled in.
 */
using UnityEngine;
using Xunit;

// The scene is global in the stand-in, so tests run one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Scenes
{
    public static CityGrid City(int length, int height, int width, int seed = 777)
    {
        CityGrid city = new GameObject("City").AddComponent<CityGrid>();
        city.CITY_LENGTH = length;
        city.CITY_HEIGHT = height;
        city.CITY_WIDTH = width;
        city.seed = seed;
        return city;
    }

    public static Mesh Triangle()
    {
        Mesh mesh = new Mesh();
        mesh.vertices = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0) };
        mesh.normals = new[] { new Vector3(0, 0, 1), new Vector3(0, 0, 1), new Vector3(0, 0, 1) };
        // The tangent w of 1 is the value the plank and baker tests expect to still be there after
        // baking.
        mesh.tangents = new[] { new Vector4(1, 0, 0, 1), new Vector4(1, 0, 0, 1), new Vector4(1, 0, 0, 1) };
        mesh.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1) };
        mesh.triangles = new[] { 0, 1, 2 };
        return mesh;
    }
}
