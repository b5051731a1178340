using System;
using System.Diagnostics;
using System.IO;

static class Run
{
    public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

    public static string NewFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(folder);
        return folder;
    }

    /// <summary>Runs an .exe of the build under mono, as a user starts it, and returns its output lines.</summary>
    public static string[] Mono(string exe, string arguments)
    {
        var start = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments)
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
        };
        using (Process process = Process.Start(start))
        {
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
