/*
 * Command-line driver that turns one assembly into copy books. It checks the arguments, reads the
 * behavior settings, lists the assembly's types, and picks the public members of each accepted
 * class. It then writes the assembly's copy book and the NETOBJECT copy book of the object types
 * those members use. A failing step prints and logs the library's message and returns 1; wrong
 * arguments return 2.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using NetCopyBook;

/// <summary>
/// Does the part of the library's caller: selects an assembly's classes and members, writes their
/// copy book (with the event handler assemblies) and the NETOBJECT copy book of the stored objects.
/// Start: mono NetCopyBookExample.exe &lt;assembly path&gt; &lt;output folder&gt;
/// </summary>
public static class Program
{
    /// <summary>
    /// DeclaredOnly leaves out inherited members, so each class lists only what it declares itself.
    /// </summary>
    const BindingFlags Public = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;

    public static int Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.WriteLine("Usage: NetCopyBookExample <assembly path> <output folder>");
            return 2;
        }
        string assemblyPath = args[0];
        string outputFolder = args[1];

        CBehavior behavior = new CBehavior();
        CopyBook copyBook = new CopyBook();
        copyBook.ILASMExecutable = "ilasm";
        // Only the exact value TRUE sets DebugDLL.
        copyBook.DebugDLL = behavior.Debug == "TRUE";
        Logger.Start(Path.Combine(outputFolder, "NetCopyBook.log"));
        Logger.Log("EventSource: " + behavior.EventSource);
        Logger.Log("Debug: " + behavior.Debug);

        netcopybook.GetNames names = new netcopybook.GetNames();
        // GetNameSpaceClasses takes the path by reference, so the assembly is loaded from whatever
        // path it leaves there.
        if (names.GetNameSpaceClasses(ref assemblyPath, false) != 0)
            return Fail(names.GetLastErrorMessage());
        Assembly assembly = Assembly.LoadFrom(assemblyPath);

        Dictionary<string, List<string>> selection = new Dictionary<string, List<string>>();
        // GetNextNameSpace returns an empty string once the names run out.
        for (string name = names.GetNextNameSpace(); name != ""; name = names.GetNextNameSpace())
        {
            Type type = assembly.GetType(name);
            if (NDGUtils.OkToAddClass(type))
            {
                List<string> members = Select(type);
                // Constructors and public events are always included for an accepted class;
                // methods, fields and properties go through Select.
                members.AddRange(type.GetConstructors().Concat<MemberInfo>(type.GetEvents(Public)).Select(m => m.ToString()));
                selection.Add(name, members);
            }
        }

        string copyBookPath = Path.Combine(outputFolder, assembly.GetName().Name + ".def");
        if (copyBook.CreateCopyBook(assembly, copyBookPath, selection, true) != 0)
            return Fail(copyBook.GetLastErrorMessage());
        Wrote(copyBookPath);
        // An event assembly is reported for each selected type that declares a public event, under
        // the name CreateEventHandlers gives it.
        foreach (string name in selection.Keys)
        {
            Type type = assembly.GetType(name);
            if (type.GetEvents(Public).Length > 0)
                Wrote(Path.Combine(outputFolder, type.Name + "Events.dll"));
        }

        List<string> storedObjectNames = new List<string>();
        foreach (KeyValuePair<string, List<string>> typeData in selection)
            NDGUtils.FindStoredObjects(assembly, typeData, storedObjectNames, true, false);
        Dictionary<string, StoredObjectInfo> storedObjects = new Dictionary<string, StoredObjectInfo>();
        // Names ending in & come from by-ref parameters. Trimming and Distinct merge them with the
        // plain name, so Part and Part& yield one entry.
        foreach (string name in storedObjectNames.Select(n => n.TrimEnd('&')).Distinct())
        {
            // Library types such as System.EventArgs are not in the assembly, so Type.GetType is
            // tried next; names found nowhere are skipped.
            Type type = assembly.GetType(name) ?? Type.GetType(name);
            if (type != null)
                storedObjects.Add(name, new StoredObjectInfo(type, Select(type), true));
        }

        string netObjectPath = Path.Combine(outputFolder, "netobject.def");
        // An existing netobject.def is appended to rather than replaced, so a second run adds to
        // the first.
        if (copyBook.CreateStoredObjectCopyBook(netObjectPath, storedObjects, File.Exists(netObjectPath)) != 0)
            return Fail(copyBook.GetLastErrorMessage());
        Wrote(netObjectPath);
        return 0;
    }

    /// <summary>
    /// A type's methods that NDGUtils.OkToAddMethod accepts, and its public fields and properties,
    /// by their ToString() text, which is how the library filters them.
    /// </summary>
    static List<string> Select(Type type)
    {
        return type.GetMethods(Public).Where(m => NDGUtils.OkToAddMethod(m, Public))
            .Concat<MemberInfo>(type.GetFields(Public)).Concat(type.GetProperties(Public))
            .Select(m => m.ToString()).ToList();
    }

    static void Wrote(string path)
    {
        Console.WriteLine("Wrote " + path);
        Logger.Log("Wrote " + path);
    }

    static int Fail(string message)
    {
        Console.WriteLine(message);
        Logger.Log("Failed: " + message);
        return 1;
    }
}
