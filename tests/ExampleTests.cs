/*
 * Runs the command-line host end to end, feeding commands in through standard input and capturing
 * everything it prints. Console.Out is restored in the finally block even if Main throws.
 */
using System;
using System.IO;
using Xunit;

public class ExampleTests
{
    [Fact]
    public void HostRunsTheSceneOnCommandsFromStandardInput()
    {
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        // The last two commands are bad on purpose: an unknown command word and an unknown object.
        // Each must show up as a printed line.
        Console.SetIn(new StringReader("frame\nset Settings.Dropdown.value 0\nframe\ndraws\nshow Package.GetInstallPath\nshow Help.activeSelf\nbogus\nshow Nope.x\n"));
        try
        {
            Program.Main(new string[0]);
        }
        finally
        {
            Console.SetOut(console);
        }
        string[] lines = output.ToString().Split(Environment.NewLine);
        Assert.Contains(lines, line => line.StartsWith("DrawMesh CityWall: ") && line.Contains(" calls, "));
        Assert.Contains(UnityEngine.Application.dataPath + "/Tools/Foo Installer/", lines);
        Assert.Contains("False", lines);
        Assert.Contains("unknown command bogus", lines);
        Assert.Contains("ArgumentException: unknown object Nope", lines);
    }
}
