using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ProGrids;
using UnityEngine;
using Xunit;

public class ToolTests
{
    [Fact]
    public void F2MakesTheFolderAndSavesAPngTwiceTheScreen()
    {
        SceneHost.Reset();
        // The folder does not exist yet; pressing F2 is expected to create it.
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + "/";
        GameObject camera = new GameObject("MainCamera");
        camera.AddComponent<Camera>();
        camera.AddComponent<Screenshotter>().Path = folder;
        SceneHost.Frame(KeyCode.F2);

        byte[] png = File.ReadAllBytes(Assert.Single(Directory.GetFiles(folder, "*.png")));
        // The first four bytes are the PNG signature. Width and height are big-endian ints at
        // offsets 16 and 20: an 8-byte signature plus the IHDR chunk's 4-byte length and 4-byte
        // type come before them.
        Assert.Equal(new byte[] { 137, 80, 78, 71 }, png[..4]);
        Assert.Equal(Screen.width * 2, BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16)));
        Assert.Equal(Screen.height * 2, BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20)));
    }

    [Fact]
    public void BakeWritesTheTestPatternAndPositionalUVsTheWorldPositions()
    {
        SceneHost.Reset();
        GameObject owner = new GameObject("UVTest");
        owner.transform.localPosition = new Vector3(5, 1, 0);
        owner.transform.localScale = new Vector3(2, 2, 2);
        MeshFilter filter = owner.AddComponent<MeshFilter>();
        filter.sharedMesh = Scenes.Triangle();
        owner.AddComponent<TestUVWriting>().bake = true;
        SceneHost.Frame();
        List<Vector4> uvs = new List<Vector4>();
        for (int channel = 0; channel < 4; channel++)
        {
            filter.mesh.GetUVs(channel, uvs);
            Assert.Equal(3, uvs.Count);
            // Channel c must have its c-th component set to 1, so uv0.x, uv1.y, uv2.z and uv3.w
            // form the test pattern.
            Assert.All(uvs, uv => Assert.Equal(1f, new[] { uv.x, uv.y, uv.z, uv.w }[channel]));
        }

        TestUVWriting.BakePositionalUVs(filter);
        filter.mesh.GetUVs(1, uvs);
        // Triangle vertex 1 at (1,0,0), scaled by 2 and moved by (5,1,0), gives world (7,1,0) in
        // uv1. uv2 must hold the object's position (5,1,0) on every vertex.
        Assert.Equal(new Vector4(7, 1, 0, 0), uvs[1]);
        filter.mesh.GetUVs(2, uvs);
        Assert.All(uvs, uv => Assert.Equal(new Vector4(5, 1, 0, 0), uv));
    }

    [Fact]
    public void ClickOnTheGroundAddsARayTowardsTheSunAndOnTheSkyNone()
    {
        SceneHost.Reset();
        GameObject camera = new GameObject("MainCamera");
        // The camera is 10 units up and pitched 90 degrees, looking straight down, so a click at
        // the centre of the screen should hit the ground at the origin. The sun is pitched the
        // same way.
        camera.transform.localPosition = new Vector3(0, 10, 0);
        camera.transform.localEulerAngles = new Vector3(90, 0, 0);
        camera.AddComponent<Camera>();
        GameObject sun = new GameObject("Sun");
        sun.transform.localEulerAngles = new Vector3(90, 0, 0);
        ShadowFinder finder = new GameObject("ShadowFinder").AddComponent<ShadowFinder>();
        finder.sun = sun.AddComponent<Light>();
        SceneHost.mousePosition = new Vector3(Screen.width / 2, Screen.height / 2, 0);
        SceneHost.Frame(KeyCode.Mouse0);
        // Pitched -90 degrees, the camera looks at the sky, and this click must add nothing.
        camera.transform.localEulerAngles = new Vector3(-90, 0, 0);
        SceneHost.Frame(KeyCode.Mouse0);
        SceneHost.Frame();

        // The third frame has no click, yet the one ray from the first click is drawn again: it
        // runs from the origin straight up for rayLength, compared to 2 decimals.
        Vector3[] segment = Assert.Single(SceneHost.segments);
        float[] expected = { 0, 0, 0, 0, finder.rayLength, 0 };
        float[] actual = { segment[0].x, segment[0].y, segment[0].z, segment[1].x, segment[1].y, segment[1].z };
        Assert.All(expected.Zip(actual), pair => Assert.Equal(pair.First, pair.Second, 2));
    }

    [Fact]
    public void MiddleButtonLocksTheCursorAndSwitchesTheFlycam()
    {
        SceneHost.Reset();
        GameObject camera = new GameObject("MainCamera");
        LockCursor lockCursor = camera.AddComponent<LockCursor>();
        ExtendedFlycam flycam = camera.AddComponent<ExtendedFlycam>();
        // The flycam starts disabled. The first frame must find it as the controller; each Mouse2
        // press then switches both the cursor lock and the flycam.
        flycam.enabled = false;
        SceneHost.Frame();
        Assert.Same(flycam, lockCursor.controller);
        SceneHost.Frame(KeyCode.Mouse2);
        Assert.Equal((CursorLockMode.Locked, true), (Cursor.lockState, flycam.enabled));
        SceneHost.Frame(KeyCode.Mouse2);
        Assert.Equal((CursorLockMode.None, false), (Cursor.lockState, flycam.enabled));
    }

    [Fact]
    public void HideKeyShowsWhileHeldAndTogglesOnEachPress()
    {
        SceneHost.Reset();
        HideKey hold = new GameObject("Keys").AddComponent<HideKey>();
        GameObject help = new GameObject("Help"), hud = new GameObject("HUD");
        hold.ShowWhenPressed.Add(help);
        hold.HideWhenPressed.Add(hud);
        HideKey toggle = new GameObject("ToggleKeys").AddComponent<HideKey>();
        toggle.ToggleMode = toggle.ToggleState = true;
        toggle.Key = KeyCode.F1;
        GameObject menu = new GameObject("Menu");
        toggle.ShowWhenPressed.Add(menu);

        // Tab is the key the holding HideKey is expected to use by default. The toggle starts in
        // its shown state, so the menu is visible in this frame as well.
        SceneHost.Frame(KeyCode.Tab);
        Assert.Equal((true, false, true), (help.activeSelf, hud.activeSelf, menu.activeSelf));
        SceneHost.Frame(KeyCode.F1);
        // Releasing Tab restores help and HUD, and pressing F1 flips the toggle off.
        Assert.Equal((false, true, false), (help.activeSelf, hud.activeSelf, menu.activeSelf));
        SceneHost.Frame();
        // Releasing F1 must leave the toggle as it is; only a new press flips it again.
        Assert.False(menu.activeSelf);
        SceneHost.Frame(KeyCode.F1);
        Assert.True(menu.activeSelf);
    }

    [Fact]
    public void InstallPathJoinsDataPathDirectoryAndPackageName()
    {
        PackageData package = ScriptableObject.CreateInstance<PackageData>();
        package.InstallationDirectory = "/Tools";
        package.PackageName = "Foo";
        // The expected path is dataPath, then the directory, then a slash, the package name, "
        // Installer" and a closing slash.
        Assert.Equal(Application.dataPath + "/Tools/Foo Installer/", package.GetInstallPath());
    }

    [Fact]
    public void AxisMasksKeepOrDropTheAxisAndSnapUnitsHaveTheirValues()
    {
        Vector3 v = new Vector3(1, 2, 3);
        // AxisMask keeps only the named axis, and a negative axis keeps the same component as the
        // positive one. InverseAxisMask zeroes just that component.
        Assert.Equal(new Vector3(1, 0, 0), pg_Enum.AxisMask(v, ProGrids.Axis.NegX));
        Assert.Equal(new Vector3(0, 2, 0), pg_Enum.AxisMask(v, ProGrids.Axis.Y));
        Assert.Equal(new Vector3(1, 2, 0), pg_Enum.InverseAxisMask(v, ProGrids.Axis.NegZ));
        Assert.Equal(new Vector3(0, 2, 3), pg_Enum.InverseAxisMask(v, ProGrids.Axis.X));
        float[] values = { 1f, .01f, .001f, .025399987f, .3048f, .9144f, 5f };
        // The values are listed in the enum's declaration order.
        Assert.Equal(values, System.Enum.GetValues<SnapUnit>().Select(pg_Enum.SnapUnitValue));
    }
}
