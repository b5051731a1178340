/*
 * Tests GetNames on the built Samples.dll, on missing and unloadable assemblies, and on a
 * cache-style folder tree. AllNames drains GetNextNameSpace until its empty-string end marker. In
 * cache mode the path argument is a folder, and the method rewrites it to the assembly it chose.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using netcopybook;
using Xunit;

public class GetNamesTests
{
    static readonly string SamplesPath = Path.Combine(Run.Bin, "Samples.dll");

    static List<string> AllNames(GetNames names)
    {
        var all = new List<string>();
        // The loop stops at the empty string that marks the end of the names.
        for (string name = names.GetNextNameSpace(); name != ""; name = names.GetNextNameSpace())
            all.Add(name);
        return all;
    }

    [Fact]
    public void ListsEachTypeOfAnAssemblyFileOnce()
    {
        var names = new GetNames();
        string path = SamplesPath;

        Assert.Equal(0, names.GetNameSpaceClasses(ref path, false));
        Assert.Equal(new[] { "Samples.Color", "Samples.Part", "Samples.Widget" }, AllNames(names).OrderBy(n => n));
        // Once the names are used up, it keeps returning the empty string.
        Assert.Equal("", names.GetNextNameSpace());
    }

    [Fact]
    public void AnAssemblyThatIsNotThereOrHasATypeThatCannotBeLoadedGivesMinusOneAndTheReason()
    {
        var names = new GetNames();
        string folder = Run.NewFolder();
        string path = Path.Combine(folder, "Missing.dll");

        Assert.Equal(-1, names.GetNameSpaceClasses(ref path, false));
        Assert.False(string.IsNullOrEmpty(names.GetLastErrorMessage()));

        // Broken.dll's only type derives from a class of an assembly that is not there.
        File.WriteAllText(Path.Combine(folder, "Broken.il"), ".assembly extern Missing {}\n.assembly Broken {}\n.class public Derived extends [Missing]Base {}\n");
        var ilasm = new ProcessStartInfo("ilasm", "/dll Broken.il") { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardOutput = true };
        // Output is read to the end before waiting, so the assembler cannot stall on a full pipe.
        using (Process process = Process.Start(ilasm)) { process.StandardOutput.ReadToEnd(); process.WaitForExit(); }
        names = new GetNames();
        path = Path.Combine(folder, "Broken.dll");

        Assert.Equal(-1, names.GetNameSpaceClasses(ref path, false));
        Assert.False(string.IsNullOrEmpty(names.GetLastErrorMessage()));
    }

    [Fact]
    public void LoadsTheFirstAssemblyInTheCacheFolderWhoseNameStartsWithADigit()
    {
        string cache = Run.NewFolder();
        Directory.CreateDirectory(Path.Combine(cache, "notes"));
        File.WriteAllText(Path.Combine(cache, "notes", "readme.txt"), "");
        // Only a folder whose name starts with a digit is searched, so notes is skipped; inside
        // it, the .dll is chosen over the .xml.
        string version = Directory.CreateDirectory(Path.Combine(cache, "1.0.0.0__null")).FullName;
        File.WriteAllText(Path.Combine(version, "Samples.xml"), "");
        File.Copy(SamplesPath, Path.Combine(version, "Samples.dll"));
        var names = new GetNames();
        string path = cache;

        Assert.Equal(0, names.GetNameSpaceClasses(ref path, true));
        // The chosen path comes back through ref, joined with backslashes.
        Assert.Equal(cache + "\\1.0.0.0__null\\Samples.dll", path);
        Assert.Equal(3, AllNames(names).Count);
    }
}
