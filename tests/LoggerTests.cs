/*
 * Tests that Logger.Start replaces an existing file with a header and a blank line, that Log
 * appends one line per call, and that Start returns false when the folder is missing.
 */
using System.IO;
using System.Linq;
using NetCopyBook;
using Xunit;

public class LoggerTests
{
    [Fact]
    public void StartWritesTheHeaderAndLogAppendsLines()
    {
        string log = Path.Combine(Run.NewFolder(), "test.log");
        File.WriteAllText(log, "old text");

        Assert.True(Logger.Start(log));
        Assert.True(Logger.Log("first"));
        Assert.True(Logger.Log("second"));

        string[] lines = File.ReadAllLines(log);
        Assert.StartsWith("--- NETDefGen Log file - ", lines[0]);
        Assert.Equal(new[] { "", "first", "second" }, lines.Skip(1));
    }

    [Fact]
    public void StartOnAPathThatCannotBeMadeReturnsFalse()
    {
        Assert.False(Logger.Start(Path.Combine(Run.NewFolder(), "missing", "test.log")));
    }
}
