using System;
using System.Buffers.Binary;
using System.IO;
using UnityEngine;
using Xunit;

public class ToolTests
{
    [Fact]
    public void F2MakesTheFolderAndSavesAPngTwiceTheScreen()
    {
        SceneHost.Reset();
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + "/";
        GameObject camera = new GameObject("MainCamera");
        camera.AddComponent<Camera>();
        camera.AddComponent<Screenshotter>().Path = folder;
        SceneHost.Frame(KeyCode.F2);

        byte[] png = File.ReadAllBytes(Assert.Single(Directory.GetFiles(folder, "*.png")));
        Assert.Equal(new byte[] { 137, 80, 78, 71 }, png[..4]);
        Assert.Equal(Screen.width * 2, BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16)));
        Assert.Equal(Screen.height * 2, BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20)));
    }
}
