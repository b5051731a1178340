/*
 * Runs each launcher under Mono with typed parameters and -flds, checking that the embedded AcuNet
 * program is passed at its full size, -d and -e form the command line, and the five values print
 * in order.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

public class LauncherTests
{
    [Theory]
    [InlineData("Launcher001.exe")]
    [InlineData("Launcher002.exe")]
    public void RunsTheEmbeddedObjectAndPrintsTheParametersWithFlds(string exe)
    {
        string path = Path.Combine(Run.Bin, exe);
        long size = Assembly.LoadFrom(path).GetManifestResourceStream("AcuNet").Length;

        string[] lines = Run.Mono(path, "-int:5 -string:abc -d -byte:25 -e -long:-7 -double:1.5 -flds");

        Assert.Matches("^CVM stand-in: program .+\\.acu, " + size + " bytes, command line \"-d -e\", 5 parameters$", lines[0]);
        Assert.Equal(new[] { "5", "abc", "25", "-7", "1.5" }, lines.Skip(1));
    }
}
