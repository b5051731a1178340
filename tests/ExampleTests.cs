/*
 * Runs the example program under Mono against Samples.dll, then checks its console lines, the
 * files it writes and its log. Example returns the program's output lines. The first test runs it
 * twice into one folder to check appending; the second gives it a NetCopyFile.ini inside a private
 * copy of its folder.
 */
using System;
using System.IO;
using Xunit;

public class ExampleTests
{
    static string[] Example(string exeFolder, string output)
    {
        return Run.Mono(Path.Combine(exeFolder, "NetCopyBookExample.exe"), "\"" + Path.Combine(Run.Bin, "Samples.dll") + "\" \"" + output + "\"");
    }

    [Fact]
    public void WritesTheCopyBooksAndAppendsToNetObjectOnASecondRun()
    {
        string output = Run.NewFolder();
        string netObject = Path.Combine(output, "netobject.def");

        // Only Widget's event assembly is expected, reported between the assembly copy book and
        // netobject.def.
        Assert.Equal(new[] { "Wrote " + Path.Combine(output, "Samples.def"), "Wrote " + Path.Combine(output, "WidgetEvents.dll"), "Wrote " + netObject },
                     Example(Run.Bin, output));
        string first = File.ReadAllText(netObject);
        Assert.Contains("      * Definitions for Part", first);
        Assert.Contains("           FIELD,  0, @Id", first);
        // EventArgs is a library type, so this shows stored objects from outside Samples being
        // written.
        Assert.Contains("      * Definitions for EventArgs", first);
        // No NetCopyFile.ini beside the .exe: both settings stay empty.
        string log = File.ReadAllText(Path.Combine(output, "NetCopyBook.log"));
        Assert.Contains("EventSource: " + Environment.NewLine + "Debug: " + Environment.NewLine + "Wrote ", log);
        // The pattern matches .pdb and .mdb files; without Debug no symbols file is produced.
        Assert.Empty(Directory.GetFiles(output, "WidgetEvents.dll.*db"));

        Example(Run.Bin, output);

        string second = File.ReadAllText(netObject);
        // The first text stays intact at the start, and the second run's output follows it.
        Assert.StartsWith(first, second);
        string appended = second.Substring(first.Length);
        Assert.Contains("      * Definitions for Part", appended);
        Assert.Contains("      * This member is already in the file" + Environment.NewLine + "      *     FIELD,  0, @Id", appended);
        // Part is defined again, but its Id field appears only in commented-out form.
        Assert.DoesNotContain(Environment.NewLine + "           FIELD,  0, @Id", appended);
    }

    [Fact]
    public void ReadsNetCopyFileIniBesideTheExe()
    {
        string exeFolder = Run.NewFolder();
        // The executable reads the ini from its own folder, so it is run from a new folder holding
        // the files it needs.
        foreach (string file in new[] { "NetCopyBookExample.exe", "NetCopyBook.dll", "NetCopyBook.dll.config", "libkernel32.so" })
            File.Copy(Path.Combine(Run.Bin, file), Path.Combine(exeFolder, file));
        File.WriteAllText(Path.Combine(exeFolder, "NetCopyFile.ini"), "<NetCopyFile><EventSource>myApp</EventSource><Debug>true</Debug></NetCopyFile>");
        string output = Run.NewFolder();

        Example(exeFolder, output);

        string log = File.ReadAllText(Path.Combine(output, "NetCopyBook.log"));
        // The settings are logged upper-cased.
        Assert.Contains("EventSource: MYAPP" + Environment.NewLine + "Debug: TRUE" + Environment.NewLine, log);
        Assert.NotEmpty(Directory.GetFiles(output, "WidgetEvents.dll.*db"));
    }
}
