using System.Collections.Generic;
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
        Assert.Equal("", names.GetNextNameSpace());
    }

    [Fact]
    public void AnAssemblyThatIsNotThereGivesMinusOneAndTheReason()
    {
        var names = new GetNames();
        string path = Path.Combine(Run.NewFolder(), "Missing.dll");

        Assert.Equal(-1, names.GetNameSpaceClasses(ref path, false));
        Assert.False(string.IsNullOrEmpty(names.GetLastErrorMessage()));
    }

    [Fact]
    public void LoadsTheFirstAssemblyInTheCacheFolderWhoseNameStartsWithADigit()
    {
        string cache = Run.NewFolder();
        Directory.CreateDirectory(Path.Combine(cache, "notes"));
        File.WriteAllText(Path.Combine(cache, "notes", "readme.txt"), "");
        string version = Directory.CreateDirectory(Path.Combine(cache, "1.0.0.0__null")).FullName;
        File.WriteAllText(Path.Combine(version, "Samples.xml"), "");
        File.Copy(SamplesPath, Path.Combine(version, "Samples.dll"));
        var names = new GetNames();
        string path = cache;

        Assert.Equal(0, names.GetNameSpaceClasses(ref path, true));
        Assert.Equal(cache + "\\1.0.0.0__null\\Samples.dll", path);
        Assert.Equal(3, AllNames(names).Count);
    }
}
