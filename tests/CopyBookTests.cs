/*
 * xUnit tests that run CopyBook on the Samples types and on small classes declared here, then
 * check the written copy books line by line. Members selects members the way a caller does, by
 * their ToString text, and the NDGUtils tests use it too. One test assembles and loads the event
 * handler assembly and raises events through it. Others cover assembler failure, appending to the
 * NETOBJECT book, and a missing output folder, each writing into a new folder from Run.NewFolder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using NetCopyBook;
using Samples;
using Xunit;

/// <summary>
/// Its only role is a class whose base comes from the drawing library, which the copy book marks
/// VISUAL.
/// </summary>
public class Report : System.Drawing.Printing.PrintDocument { }

/// <summary>
/// Two indexers share the name Item, one read-only and one read-write, to check that both are
/// written.
/// </summary>
public class Table
{
    public int this[int row] { get { return row; } }
    public string this[string key] { get { return key; } set { } }
}

public class CopyBookTests
{
    /// <summary>
    /// NonPublic and DeclaredOnly let the tests name exactly what a type declares, including an
    /// enum's value__ field.
    /// </summary>
    const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;

    /// <summary>The members of a type with these names, by their ToString() text, as a caller selects them.</summary>
    public static List<string> Members(Type type, params string[] names)
    {
        // Matching by Name takes every overload, so ".ctor" selects all constructors, which appear
        // as CONSTRUCTOR1 and CONSTRUCTOR2 for Widget.
        return type.GetMembers(All).Where(m => names.Contains(m.Name)).Select(m => m.ToString()).ToList();
    }

    [Fact]
    public void WritesTheSelectedMembersOfAClassAndAnEnum()
    {
        string def = Path.Combine(Run.NewFolder(), "Tests.def");
        var selection = new Dictionary<string, List<string>>
        {
            { typeof(Widget).FullName, Members(typeof(Widget), ".ctor", "Add", "Count", "Name", "ReadOnlyValue") },
            { typeof(Color).FullName, Members(typeof(Color), "value__", "Red", "Green", "Blue") },
        };

        // Paint and Label are left out of the selection, which the DoesNotContain checks below
        // rely on.
        Assert.Equal(0, new CopyBook().CreateCopyBook(typeof(Widget).Assembly, def, selection, true));

        // A base class from the drawing library marks the class VISUAL; an overloaded indexer is written.
        string tests = Path.Combine(Run.NewFolder(), "Tests.def");
        selection = new Dictionary<string, List<string>> { { typeof(Report).FullName, new List<string>() }, { typeof(Table).FullName, Members(typeof(Table), "Item") } };
        Assert.Equal(0, new CopyBook().CreateCopyBook(typeof(Report).Assembly, tests, selection, true));
        string[] written = File.ReadAllLines(tests);
        // VISUAL is expected exactly two lines after Report's CLASS line.
        Assert.Equal("           VISUAL", written[Array.IndexOf(written, "           CLASS     \"Report\"") + 2]);
        // One PROPERTY_GET is written per indexer, so the shared name appears twice.
        Assert.Equal(2, written.Count(l => l == "           PROPERTY_GET, 0, @Item"));

        string text = File.ReadAllText(def);
        // The enumerator line pads the member name to column 71 and puts the value right after it,
        // so the value's column is checked as well.
        foreach (string line in new[] {
            "           OBJECT @ASSEMBLY", "           NAME    \"@Samples\"",
            "           NAMESPACE \"Samples\"", "           CLASS     \"Widget\"", "           MODULE    \"Samples.dll\"",
            "           CONSTRUCTOR, 0, @CONSTRUCTOR1", "           CONSTRUCTOR, 0, @CONSTRUCTOR2",
            "           METHOD, 0, \"@Add\"", "               \"double\" @total, TYPE 16389", "           RETURNING \"int\", TYPE 3",
            "           FIELD,  0, @Count", "           PROPERTY_GET, 0, @Name", "           PROPERTY_PUT, 0, @Name",
            "           PROPERTY_GET, 0, @ReadOnlyValue", "           CLASS     \"Color\"", "           ENUMERATOR,",
            "      * \"int Color_Green\"", "               @Color_Green,".PadRight(71) + "5" })
        {
            Assert.Contains(line, text);
        }
        Assert.DoesNotContain("@Paint", text);
        Assert.DoesNotContain("@Label", text);
        // ReadOnlyValue has only a getter, so no PUT entry may appear.
        Assert.DoesNotContain("PROPERTY_PUT, 0, @ReadOnlyValue", text);
    }

    [Fact]
    public void BuildsTheEventHandlerAssemblyThatPassesEachEventToCallback()
    {
        string folder = Run.NewFolder();
        string def = Path.Combine(folder, "Tests.def");
        var book = new CopyBook { ILASMExecutable = "ilasm" };
        var selection = new Dictionary<string, List<string>> { { typeof(Widget).FullName, Members(typeof(Widget), "Changed", "Moved") } };

        Assert.Equal(0, book.CreateCopyBook(typeof(Widget).Assembly, def, selection, true));

        // Event ids are read back from the EVENT lines and keyed by handler name, such as
        // Widget_Changed, so the test does not depend on how ids are assigned.
        var ids = Regex.Matches(File.ReadAllText(def), @"EVENT, *(-?\d+), @(\w+)").Cast<Match>()
            .ToDictionary(m => m.Groups[2].Value, m => int.Parse(m.Groups[1].Value));
        Type handlers = Assembly.LoadFrom(Path.Combine(folder, "WidgetEvents.dll")).GetType("Samples.WidgetEvents");
        var calls = new List<Tuple<int, object[]>>();
        // Callback is set before any event is wired, because each handler reads the field when the
        // event fires.
        handlers.GetField("Callback").SetValue(null, new Action<int, object[]>((id, args) => calls.Add(Tuple.Create(id, args))));
        var widget = new Widget();
        foreach (string name in new[] { "Changed", "Moved" })
        {
            EventInfo evt = typeof(Widget).GetEvent(name);
            // The generated static methods bind directly to the events' own delegate types.
            evt.AddEventHandler(widget, Delegate.CreateDelegate(evt.EventHandlerType, handlers.GetMethod("Widget_" + name)));
        }

        widget.Raise();

        Assert.Equal(2, calls.Count);
        Assert.Equal(ids["Widget_Changed"], calls[0].Item1);
        // Arguments arrive in order, value types boxed; Moved delivers 7 and Color.Blue.
        Assert.Equal(new object[] { widget, EventArgs.Empty }, calls[0].Item2);
        Assert.Equal(ids["Widget_Moved"], calls[1].Item1);
        Assert.Equal(new object[] { 7, Color.Blue }, calls[1].Item2);
        // With the book's defaults, the IL source is deleted after assembling.
        Assert.False(File.Exists(Path.Combine(folder, "WidgetEvents.il")));
    }

    [Fact]
    public void AnAssemblerThatCannotBeStartedFailsTheCopyBook()
    {
        var book = new CopyBook { ILASMExecutable = "no-such-assembler" };
        var selection = new Dictionary<string, List<string>> { { typeof(Widget).FullName, Members(typeof(Widget), "Changed") } };

        // A start failure takes the exception path, and the message names the executable.
        Assert.Equal(1, book.CreateCopyBook(typeof(Widget).Assembly, Path.Combine(Run.NewFolder(), "Tests.def"), selection, true));
        Assert.Contains("no-such-assembler", book.GetLastErrorMessage());

        // An assembler that fails with a long report: the whole report is kept.
        string assembler = Path.Combine(Run.NewFolder(), "assembler");
        // The script prints 0 padded to 2000 digits and exits with 1, which checks that long
        // output is not cut short.
        File.WriteAllText(assembler, "#!/bin/sh\nprintf '%02000d' 0\nexit 1\n");
        // Process.Start without a shell can only run the script once it is marked executable.
        Process.Start("chmod", "+x \"" + assembler + "\"").WaitForExit();
        book.ILASMExecutable = assembler;
        Assert.Equal(1, book.CreateCopyBook(typeof(Widget).Assembly, Path.Combine(Run.NewFolder(), "Tests.def"), selection, true));
        Assert.EndsWith(" exited with 1\n" + new string('0', 2000), book.GetLastErrorMessage());
    }

    static StoredObjectInfo Stored(Type type, params string[] names)
    {
        return new StoredObjectInfo(type, Members(type, names), true);
    }

    [Fact]
    public void WritesTheNetObjectCopyBookAndAppendsWithRepeatedMembersCommentedOut()
    {
        string path = Path.Combine(Run.NewFolder(), "netobject.def");
        var book = new CopyBook();
        var stored = new Dictionary<string, StoredObjectInfo>
        {
            { "Samples.Part", Stored(typeof(Part), "Polish", "Id", "Shade") },
            { "Samples.Color", Stored(typeof(Color), "value__", "Red", "Green", "Blue") },
            { "Table", Stored(typeof(Table), "Item") },
        };

        Assert.Equal(0, book.CreateStoredObjectCopyBook(path, stored, false));

        string first = File.ReadAllText(path);
        foreach (string line in new[] {
            "           CLASS \"NETOBJECT\"", "      * Definitions for Part", "           METHOD, 0, \"@Polish\"",
            "           FIELD,  0, @Id", "           PROPERTY_GET, 0, @Shade", "           PROPERTY_PUT, 0, @Shade",
            "      * Enumerator: Color", "               @Color_Green,".PadRight(71) + "5" })
        {
            Assert.Contains(line, first);
        }
        // Both Item indexers are written in this book too.
        Assert.Equal(2, Regex.Matches(first, "PROPERTY_GET, 0, @Item").Count);

        stored = new Dictionary<string, StoredObjectInfo>
        {
            { "Samples.Part", Stored(typeof(Part), "Polish", "Id") },
            { "Samples.Widget", Stored(typeof(Widget), "Paint", "Count") },
            { "Samples.Color", Stored(typeof(Color), "value__", "Red", "Green", "Blue") },
        };
        // Appending does not repeat the NETOBJECT header. Members already in the file are written
        // commented out under a note, while new ones such as Paint and Count are written normally.
        Assert.Equal(0, book.CreateStoredObjectCopyBook(path, stored, true));

        string appended = File.ReadAllText(path).Substring(first.Length);
        string nl = Environment.NewLine;
        Assert.DoesNotContain("CLASS \"NETOBJECT\"", appended);
        // The commented form keeps the member's description line, prefixed with ** and naming
        // class NETOBJECT.
        Assert.Contains("      * This member is already in the file" + nl + "      ** [Class: NETOBJECT] Void Polish()" + nl + "      *     METHOD, 0, \"@Polish\"", appended);
        Assert.Contains("      * This member is already in the file" + nl + "      *     FIELD,  0, @Id", appended);
        Assert.Contains(nl + "           METHOD, 0, \"@Paint\"", appended);
        Assert.Contains(nl + "           FIELD,  0, @Count", appended);
        // An enumerator already in the file is not written again at all.
        Assert.DoesNotContain("Enumerator: Color", appended);
    }

    [Fact]
    public void WritingIntoAFolderThatIsNotThereReturnsOneWithTheReason()
    {
        string path = Path.Combine(Run.NewFolder(), "missing", "Samples.def");
        var book = new CopyBook();
        // Both writers return 1 here, with a message prefix naming the operation that failed.
        Assert.Equal(1, book.CreateCopyBook(typeof(Widget).Assembly, path, new Dictionary<string, List<string>>(), true));
        Assert.StartsWith("CopyBook File Create Error: ", book.GetLastErrorMessage());

        Assert.Equal(1, book.CreateStoredObjectCopyBook(path, new Dictionary<string, StoredObjectInfo>(), false));
        Assert.StartsWith("NETOBJECT CopyBook File Overwrite Error: ", book.GetLastErrorMessage());
    }
}
