// Stand-in for the Unity editor members that the scripts in src/ call. The project folder is the current directory.
using System.IO;
using System.Linq;
using UnityEngine;

namespace UnityEditor
{
    public static class AssetDatabase
    {
        // Writes the asset at once, as text: the mesh's vertex and index counts, then positions and indices
        public static void CreateAsset(Object asset, string path)
        {
            Mesh mesh = (Mesh)asset;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllLines(path, new[] { mesh.vertexCount + " " + mesh.triangles.Length }
                .Concat(mesh.vertices.Select(v => v.ToString()))
                .Append(string.Join(" ", mesh.triangles)));
        }

        // CreateAsset has written everything already
        public static void SaveAssets() { }
    }

    public static class MeshUtility
    {
        // A vertex-cache reorder for the GPU: the stand-in has no GPU, so the mesh stays as it is
        public static void Optimize(Mesh mesh) { }
    }
}

namespace UnityEditor.SceneManagement { }
namespace UnityEditorInternal { }
