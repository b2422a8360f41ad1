// Stand-in for Unity's meshes, buffers and draw calls, written from what the scripts in src/ call.
// No renderer: each draw call is recorded in SceneHost.draws for the frame.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class Mesh : Object
    {
        Vector3[] vertexArray = new Vector3[0], normalArray = new Vector3[0];
        Vector4[] tangentArray = new Vector4[0];
        Color[] colorArray = new Color[0];
        int[] indices = new int[0];
        internal Vector4[][] uvs = { new Vector4[0], new Vector4[0], new Vector4[0], new Vector4[0] };

        // Arrays come and go as copies, as Unity's do
        public Vector3[] vertices { get => (Vector3[])vertexArray.Clone(); set => vertexArray = (Vector3[])value.Clone(); }
        public Vector3[] normals { get => (Vector3[])normalArray.Clone(); set => normalArray = (Vector3[])value.Clone(); }
        public Vector4[] tangents { get => (Vector4[])tangentArray.Clone(); set => tangentArray = (Vector4[])value.Clone(); }
        public Color[] colors { get => (Color[])colorArray.Clone(); set => colorArray = (Color[])value.Clone(); }
        public int[] triangles { get => (int[])indices.Clone(); set => indices = (int[])value.Clone(); }
        public Vector2[] uv
        {
            get => uvs[0].Select(u => new Vector2(u.x, u.y)).ToArray();
            set => uvs[0] = value.Select(u => new Vector4(u.x, u.y, 0, 0)).ToArray();
        }
        public int vertexCount => vertexArray.Length;

        public void GetVertices(List<Vector3> list) { list.Clear(); list.AddRange(vertexArray); }
        public void GetNormals(List<Vector3> list) { list.Clear(); list.AddRange(normalArray); }
        public void GetTangents(List<Vector4> list) { list.Clear(); list.AddRange(tangentArray); }
        public void GetUVs(int channel, List<Vector2> list) { list.Clear(); list.AddRange(uvs[channel].Select(u => new Vector2(u.x, u.y))); }
        public void GetUVs(int channel, List<Vector4> list) { list.Clear(); list.AddRange(uvs[channel]); }

        public void SetVertices(List<Vector3> list) => vertexArray = list.ToArray();
        public void SetNormals(List<Vector3> list) => normalArray = list.ToArray();
        public void SetTangents(List<Vector4> list) => tangentArray = list.ToArray();
        public void SetColors(List<Color> list) => colorArray = list.ToArray();
        public void SetUVs(int channel, List<Vector3> list) => uvs[channel] = list.Select(u => (Vector4)u).ToArray();
        public void SetUVs(int channel, List<Vector4> list) => uvs[channel] = list.ToArray();
        /// <summary>
        /// The submesh argument is ignored here and every call replaces the single index list;
        /// Unity sets only the given submesh's triangles.
        /// </summary>
        public void SetTriangles(List<int> list, int submesh) => indices = list.ToArray();

        // Nothing reads bounds without a renderer
        public void RecalculateBounds() { }

        // One submesh holding every index
        public uint GetIndexCount(int submesh) => (uint)indices.Length;
        public uint GetIndexStart(int submesh) => 0;
        public uint GetBaseVertex(int submesh) => 0;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        bool ownsMesh;

        // The first read gives this object its own copy of the shared mesh, as Unity does
        public Mesh mesh
        {
            get
            {
                if (!ownsMesh && sharedMesh != null)
                {
                    sharedMesh = Instantiate(sharedMesh);
                    ownsMesh = true;
                }
                return sharedMesh;
            }
            set { sharedMesh = value; ownsMesh = true; }
        }
    }

    public class Material : Object
    {
        public Dictionary<string, ComputeBuffer> buffers = new Dictionary<string, ComputeBuffer>();
        public void SetBuffer(string bufferName, ComputeBuffer buffer) => buffers[bufferName] = buffer;
    }

    public class MaterialPropertyBlock
    {
        public Dictionary<string, ComputeBuffer> buffers = new Dictionary<string, ComputeBuffer>();
        public void SetBuffer(string bufferName, ComputeBuffer buffer) => buffers[bufferName] = buffer;
    }

    public enum ComputeBufferType { Default, IndirectArguments }

    public class ComputeBuffer
    {
        public int count { get; }
        Array data;

        // The stride and type only tell the GPU how to read the data
        public ComputeBuffer(int count, int stride, ComputeBufferType type = ComputeBufferType.Default) => this.count = count;

        public void SetData(Array array) => data = (Array)array.Clone();
        public void GetData(Array array) => Array.Copy(data, array, Math.Min(data.Length, array.Length));
        public void Release() => data = null;
    }

    public static class Graphics
    {
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) =>
            SceneHost.draws.Add(new DrawCall { kind = "DrawMesh", mesh = mesh, material = material, matrices = new[] { matrix }, count = 1 });

        /// <summary>
        /// This stub records the call without checks, while Unity throws when instancing is
        /// unsupported, when mesh or material is null, or when the material does not enable
        /// instancing.
        /// </summary>
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices, int count = -1)
        {
            if (count < 0) count = matrices.Length;
            if (count > 1023) throw new ArgumentOutOfRangeException(nameof(count), "Graphics.DrawMeshInstanced draws at most 1023 instances");
            SceneHost.draws.Add(new DrawCall { kind = "DrawMeshInstanced", mesh = mesh, material = material, matrices = matrices, count = count });
        }

        // The instance count is read from the args buffer as the GPU would
        public static void DrawMeshInstancedIndirect(Mesh mesh, int submeshIndex, Material material, Bounds bounds, ComputeBuffer bufferWithArgs,
            int argsOffset = 0, MaterialPropertyBlock properties = null)
        {
            uint[] args = new uint[5];
            bufferWithArgs.GetData(args);
            SceneHost.draws.Add(new DrawCall { kind = "DrawMeshInstancedIndirect", mesh = mesh, material = material, count = (int)args[argsOffset / 4 + 1],
                args = bufferWithArgs, properties = properties });
        }
    }

    // Holds only a size: captures are blank
    public class Texture2D : Object
    {
        public int width, height;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        // A valid RGBA PNG of blank pixels; rows are streamed so a large capture never sits in memory
        public byte[] EncodeToPNG()
        {
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            byte[] header = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(header, width);
            BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
            header[8] = 8;
            header[9] = 6;
            WriteChunk(png, "IHDR", header);
            MemoryStream pixels = new MemoryStream();
            using (ZLibStream zlib = new ZLibStream(pixels, CompressionLevel.Fastest))
            {
                byte[] row = new byte[1 + width * 4];
                for (int y = 0; y < height; y++) zlib.Write(row);
            }
            WriteChunk(png, "IDAT", pixels.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void WriteChunk(Stream png, string type, byte[] body)
        {
            byte[] typed = Encoding.ASCII.GetBytes(type).Concat(body).ToArray();
            byte[] number = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(number, body.Length);
            png.Write(number);
            png.Write(typed);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in typed)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            BinaryPrimitives.WriteUInt32BigEndian(number, ~crc);
            png.Write(number);
        }
    }

    public static class ScreenCapture
    {
        public static Texture2D CaptureScreenshotAsTexture(int superSize) => new Texture2D(Screen.width * superSize, Screen.height * superSize);
    }
}
