// Example host: builds the scene a user would set up in the Unity editor, with blank placeholder
// art, and runs frames on the commands read from standard input (see README.md).
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds a fixed scene once, then reads standard input line by line and hands each line's words to
/// Run, whose commands step frames with given keys, move the mouse, assign or print members reached
/// by dotted paths, and list the recorded draw calls. Walk resolves the head of a path to a scene
/// GameObject, the Package asset that BuildScene keeps in package, or a type in the scripts'
/// assembly. Get then steps through components, fields, properties and methods. Parse turns command
/// text into typed values, and Format turns results back into text. Any exception a command throws
/// is printed as its type and message, and reading goes on.
/// </summary>
public static class Program
{
    /// <summary>
    /// Filled by BuildScene and read only by Walk, for paths whose first word is Package; the asset
    /// is not a scene GameObject, so the scene search would not find it.
    /// </summary>
    static PackageData package;

    public static void Main(string[] args)
    {
        SceneHost.Reset();
        // Set before BuildScene, so the value SystemInfo.supportsInstancing returns is chosen
        // before the first component is added.
        SceneHost.supportsInstancing = !args.Contains("--no-instancing");
        BuildScene();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // RemoveEmptyEntries drops doubled and leading spaces, so a blank line gives no words
            // and is skipped rather than reaching Run.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            try
            {
                if (words.Length > 0) Run(words);
            }
            catch (Exception e)
            {
                // One bad command does not end the session: "frame Foo" fails in Enum.Parse,
                // prints an ArgumentException line, and the next line is read.
                Console.WriteLine(e.GetType().Name + ": " + e.Message);
            }
        }
    }

    static void Run(string[] words)
    {
        switch (words[0])
        {
            case "frame":
                // Every word after "frame" is parsed into a KeyCode, so "frame Space F1" presses
                // two keys in one frame; a bare "frame" runs a frame with no keys.
                SceneHost.Frame(words.Skip(1).Select(Enum.Parse<KeyCode>).ToArray());
                break;
            case "mouse":
                SceneHost.mousePosition = new Vector3(Number(words[1]), Number(words[2]), 0);
                break;
            case "set":
                // The last dotted word names the member to assign, and the words before it are
                // walked to its owner: "set City.CityGridInstancing.instancingMode DISABLED"
                // reaches the City object's CityGridInstancing component and sets the field there.
                string[] path = words[1].Split('.');
                object owner = Walk(path[..^1]);
                MemberInfo member = owner.GetType().GetMember(path[^1]).FirstOrDefault() ?? throw new ArgumentException("unknown member " + path[^1]);
                // The value is everything after the path, joined by single spaces, so a string
                // value may contain spaces.
                string text = string.Join(" ", words.Skip(2));
                if (member is FieldInfo field) field.SetValue(owner, Parse(text, field.FieldType));
                else ((PropertyInfo)member).SetValue(owner, Parse(text, ((PropertyInfo)member).PropertyType));
                break;
            case "show":
                string[] parts = words[1].Split('.');
                // A one-word path prints the object it names. A longer path reads its last word
                // through Get and passes any further words as method arguments, so "show
                // City.CityGrid.CellExists 1,0,2" parses a Vector3Int and prints the result of the
                // call.
                Console.WriteLine(Format(parts.Length == 1 ? Walk(parts) : Get(Walk(parts[..^1]), parts[^1], words[2..])));
                break;
            case "draws":
                // Calls are grouped by kind and mesh name, and the instance counts are summed, so
                // a mesh drawn in batches of 1023 and 500 prints "2 calls, 1523 instances".
                foreach (var group in SceneHost.draws.GroupBy(d => d.kind + " " + d.mesh?.name))
                    Console.WriteLine($"{group.Key}: {group.Count()} calls, {group.Sum(d => d.count)} instances");
                foreach (Vector3[] segment in SceneHost.segments)
                    Console.WriteLine($"segment {segment[0]} -> {segment[1]}");
                break;
            default:
                Console.WriteLine("unknown command " + words[0]);
                break;
        }
    }

    // A GameObject by name, the Package asset or a script class (for static members), then components and members
    static object Walk(string[] path)
    {
        object root = path[0] == "Package" ? package : SceneHost.scene.FirstOrDefault(g => g.name == path[0]);
        int used = 1;
        // Tries ever longer dotted prefixes as type names: for "A.B.c" it tries "A", then "A.B",
        // and used ends as the number of words the type took. If no prefix matches, used runs past
        // the path length and the throw below names the first word.
        while (root == null && used <= path.Length)
        {
            root = typeof(CityGrid).Assembly.GetType(string.Join(".", path[..used]));
            if (root == null) used++;
        }
        // Each remaining word goes through Get with no arguments, so a method in the middle of a
        // path can only be one whose parameters are all Lists.
        return path.Skip(used).Aggregate(root ?? throw new ArgumentException("unknown object " + path[0]), (target, name) => Get(target, name, new string[0]));
    }

    // A component, field, property or method; a method's trailing List parameter is made here and is what comes back
    static object Get(object target, string name, string[] args)
    {
        // A component whose type name matches the word wins over any GameObject member of that
        // name.
        if (target is GameObject gameObject && gameObject.GetComponent(name) is Component component) return component;
        Type type = target as Type ?? target.GetType();
        // A Type target means static access: members are looked up on the type and then read or
        // invoked with a null instance.
        if (target is Type) target = null;
        if (type.GetField(name) is FieldInfo field) return field.GetValue(target);
        if (type.GetProperty(name) is PropertyInfo property) return property.GetValue(target);
        // Of the overloads taking that many words, the last whose parameters the words parse as
        foreach (MethodInfo method in type.GetMethods().Reverse().Where(m => m.Name == name && m.GetParameters().Count(p => !IsList(p.ParameterType)) == args.Length))
        {
            ParameterInfo[] parameters = method.GetParameters();
            object[] values;
            try
            {
                // List parameters are not matched to words; each one is made empty here, which
                // relies on them coming after the parsed parameters. A word that fails to parse
                // moves on to the next overload instead of failing the command.
                values = parameters.Select((p, i) => i < args.Length ? Parse(args[i], p.ParameterType) : Activator.CreateInstance(p.ParameterType)).ToArray();
            }
            catch (Exception)
            {
                continue;
            }
            object result = method.Invoke(target, values);
            // When a List was made, that list is the answer: "show
            // UVTest.MeshFilter.sharedMesh.GetVertices" calls GetVertices on an empty list and
            // prints the eight corners it receives.
            return parameters.Length > args.Length ? values[^1] : result;
        }
        throw new ArgumentException("unknown member " + name);
    }

    static bool IsList(Type type) => type.IsGenericType && type.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>);

    // Enum names, numbers, "x,y,z" for vectors and colours, a path for an object
    static object Parse(string text, Type type)
    {
        if (type.IsEnum) return Enum.Parse(type, text);
        if (type == typeof(string) || type.IsPrimitive) return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        // Any other reference type is read as a path, so "set Fort.FortPartBaker.previewObj
        // UVTest" hands the baker the UVTest GameObject.
        if (!type.IsValueType) return Walk(text.Split('.'));
        string[] numbers = text.Split(',');
        // Other structs are split on commas and built with the first public constructor that takes
        // that many values, each value parsed by its parameter type: "1,0,0,1" builds a Color from
        // four floats, and "1,0,2" a Vector3Int from three ints.
        ParameterInfo[] parameters = type.GetConstructors().Select(c => c.GetParameters()).First(p => p.Length == numbers.Length);
        return Activator.CreateInstance(type, numbers.Select((n, i) => Parse(n, parameters[i].ParameterType)).ToArray());
    }

    static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    static string Format(object value)
    {
        // Strings are enumerable chars, so they are kept out of the list case; lists and arrays
        // print in brackets, with each item formatted the same way.
        if (value is IEnumerable items && !(value is string)) return "[" + string.Join(", ", items.Cast<object>().Select(Format)) + "]";
        if (value is IFormattable number) return number.ToString(null, CultureInfo.InvariantCulture);
        // Plain types from the scripts' assembly print their public fields as (name=value, ...);
        // Unity objects fall through to ToString.
        if (value != null && value.GetType().Assembly == typeof(CityGrid).Assembly && !(value is UnityEngine.Object))
            return "(" + string.Join(", ", value.GetType().GetFields().Select(f => f.Name + "=" + Format(f.GetValue(value)))) + ")";
        return value?.ToString() ?? "null";
    }

    static void BuildScene()
    {
        Material mat = new Material { name = "Blank" };

        GameObject city = new GameObject("City");
        CityGrid grid = city.AddComponent<CityGrid>();
        grid.CITY_LENGTH = 8;
        grid.CITY_HEIGHT = 4;
        grid.CITY_WIDTH = 8;
        CityGridInstancing instancing = city.AddComponent<CityGridInstancing>();
        // With one mesh in each list, CityGridInstancing ends up with two transform lists: walls
        // at index 0 and pillars at index 1.
        instancing.wallMeshes.Add(Cube("CityWall"));
        instancing.pillarMeshes.Add(Cube("CityPillar"));
        instancing.mat = mat;

        GameObject settings = new GameObject("Settings");
        InstancingSettingsUI ui = settings.AddComponent<InstancingSettingsUI>();
        ui.InstanceType = settings.AddComponent<Dropdown>();
        ui.InstanceType.onValueChanged.AddListener(value => ui.UpdateInstanceType());

        new GameObject("InstancingNotSupportedPic").AddComponent<InstancingSupportIndicator>();

        // Above the city's near edge, looking down at it; the top of the screen shows sky
        GameObject camera = new GameObject("MainCamera");
        // x = 28 is the middle of the city, whose cell centres run from 0 to 56 at
        // CityGridInstancing's default cellSize of 8.
        camera.transform.localPosition = new Vector3(28, 30, -30);
        camera.transform.localEulerAngles = new Vector3(20, 0, 0);
        camera.AddComponent<Camera>();
        camera.AddComponent<Screenshotter>();
        camera.AddComponent<LockCursor>();
        // The flycam is added disabled, so the camera keeps its pose until a set command enables
        // it.
        camera.AddComponent<ExtendedFlycam>().enabled = false;

        GameObject sun = new GameObject("Sun");
        sun.transform.localEulerAngles = new Vector3(50, -30, 0);
        ShadowFinder shadowFinder = new GameObject("ShadowFinder").AddComponent<ShadowFinder>();
        shadowFinder.sun = sun.AddComponent<Light>();
        shadowFinder.mat = mat;

        HideKey keys = new GameObject("Keys").AddComponent<HideKey>();
        keys.ShowWhenPressed.Add(new GameObject("Help"));
        keys.HideWhenPressed.Add(new GameObject("HUD"));

        GameObject fort = new GameObject("Fort");
        fort.transform.localPosition = new Vector3(80, 0, 0);
        FortPartBaker baker = fort.AddComponent<FortPartBaker>();
        Mesh plankMesh = Cube("Plank");
        for (int i = 1; i <= 3; i++)
        {
            GameObject plank = new GameObject("Plank" + i);
            plank.transform.parent = fort.transform;
            // Plank i sits at local (i, i/2, 0) turned 30i degrees, so Plank2 is at (2, 1, 0)
            // turned 60. All three share plankMesh until MeshFilter.mesh is read.
            plank.transform.localPosition = new Vector3(i, i * 0.5f, 0);
            plank.transform.localEulerAngles = new Vector3(0, 30 * i, 0);
            plank.AddComponent<MeshFilter>().sharedMesh = plankMesh;
            plank.AddComponent<FortPlank>();
        }
        baker.previewObj = new GameObject("FortPreview");
        baker.previewObj.AddComponent<MeshFilter>();
        baker.durationRange = new Vector2(0.5f, 2);
        baker.startTimeRange = new Vector2(0, 3);
        // Goes from opaque red at time 0 to opaque blue at time 1, so Evaluate(0.5) gives (0.5, 0,
        // 0.5, 1).
        baker.colorRange = new Gradient { colorKeys = new[] { new GradientColorKey(new Color(1, 0, 0, 1), 0), new GradientColorKey(new Color(0, 0, 1, 1), 1) } };

        GameObject uvTest = new GameObject("UVTest");
        uvTest.transform.localPosition = new Vector3(0, 0, -20);
        uvTest.AddComponent<MeshFilter>().sharedMesh = Cube("UVMesh");
        uvTest.AddComponent<TestUVWriting>();

        InstancingTest instancingTest = new GameObject("InstancingTest").AddComponent<InstancingTest>();
        instancingTest.arraySize = new Vector2(4, 3);
        instancingTest.floorMesh = Cube("TestFloor");
        instancingTest.pillarMesh = Cube("TestPillar");
        instancingTest.wallMeshes.Add(Cube("TestWall"));
        instancingTest.mat = mat;

        IndirectInstancingTest indirectTest = new GameObject("IndirectInstancingTest").AddComponent<IndirectInstancingTest>();
        indirectTest.instanceCount = 50;
        indirectTest.size = new Vector3(200, 100, 150);
        indirectTest.mesh = Cube("IndirectMesh");
        // This test gets its own material because Material.SetBuffer stores buffers by name on the
        // material, so buffers set here do not reach the Blank material the other objects share.
        indirectTest.mat = new Material { name = "Indirect" };

        package = ScriptableObject.CreateInstance<PackageData>();
        package.name = "Package";
        package.PackageName = "Foo";
        package.InstallationDirectory = "/Tools";
        package.Author = "Graphics team";
        package.VersionMajor = 1;
    }

    // Blank placeholder art: a unit cube, one vertex per corner
    static Mesh Cube(string name)
    {
        // Bit 0 of i picks x, bit 1 picks y and bit 2 picks z, each as -0.5 or 0.5: i = 5 (binary
        // 101) gives (0.5, -0.5, 0.5).
        Vector3[] corners = Enumerable.Range(0, 8).Select(i => new Vector3((i & 1) - 0.5f, (i >> 1 & 1) - 0.5f, (i >> 2 & 1) - 0.5f)).ToArray();
        Mesh mesh = new Mesh { name = name };
        mesh.vertices = corners;
        // Each corner lies sqrt(3)/2, about 0.866, from the centre, and multiplying by 1.1547
        // brings that to 1, so the normals point out through the corners at unit length.
        mesh.normals = corners.Select(c => c * 1.1547f).ToArray();
        mesh.tangents = corners.Select(c => new Vector4(1, 0, 0, 1)).ToArray();
        // This is a top-down projection: x and z are shifted into 0 to 1, so corner 5 gets uv (1,
        // 1).
        mesh.uv = corners.Select(c => new Vector2(c.x + 0.5f, c.z + 0.5f)).ToArray();
        // 36 indices make two triangles for each of the six faces, all over the eight shared
        // corners.
        mesh.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
        return mesh;
    }
}
