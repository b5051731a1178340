/*
 * Tests the NDGUtils filters on library types and on helper classes declared here. Hidden is
 * non-public, and Overloads pairs a generic method with a plain one of the same name. Holder
 * declares members of many parameter, return, field and indexer types, and inherits a static field
 * from Keeper, to drive FindStoredObjects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NetCopyBook;
using Samples;
using Xunit;

class Hidden { }

public class Overloads
{
    public void Put(int value) { }
    public void Put<T>(T value) { }
}

public class Keeper
{
    public static System.Text.Encoding Shared;
}

public class Holder : Keeper
{
    public Holder(Uri address) { }
    public Version Version;
    public Part[] Parts;
    public Random Random { get; set; }
    public event UnhandledExceptionEventHandler Failed { add { } remove { } }
    public Part Attach(Part part, int count, string name) { return part; }
    public T Make<T>(Exception error) { return default(T); }
    public void Skipped(TimeZone zone) { }
    public System.IO.Stream this[int index] { get { return null; } }
    public AppDomain this[string name] { get { return null; } }
}

public class NDGUtilsTests
{
    const BindingFlags Public = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;

    [Fact]
    public void OkToAddClassTakesOnlyPlainPublicClasses()
    {
        Assert.True(NDGUtils.OkToAddClass(typeof(Widget)));
        // Each of these is refused in turn: an interface, a non-public class, an enum, a delegate
        // and a static class.
        foreach (Type type in new[] { typeof(IDisposable), typeof(Hidden), typeof(Environment.SpecialFolder), typeof(EventHandler), typeof(Math) })
            Assert.False(NDGUtils.OkToAddClass(type), type.Name);
    }

    [Fact]
    public void OkToAddMethodRefusesAccessorsOperatorsAndGenericMethodsAndPicksTheOverload()
    {
        Assert.True(NDGUtils.OkToAddMethod(typeof(Widget).GetMethod("Paint"), Public));
        foreach (string name in new[] { "get_Name", "set_Name", "add_Changed", "remove_Changed" })
            Assert.False(NDGUtils.OkToAddMethod(typeof(Widget).GetMethod(name), Public), name);
        Assert.False(NDGUtils.OkToAddMethod(typeof(DateTime).GetMethod("op_Equality"), Public));
        // Of the two Put methods sharing one name, only the non-generic one is accepted.
        MethodInfo[] puts = typeof(Overloads).GetMethods().Where(m => m.Name == "Put").ToArray();
        Assert.True(NDGUtils.OkToAddMethod(puts.Single(m => !m.IsGenericMethod), Public));
        Assert.False(NDGUtils.OkToAddMethod(puts.Single(m => m.IsGenericMethod), Public));
    }

    [Fact]
    public void FindStoredObjectsListsTheObjectTypesOfTheSelectedMembersOnce()
    {
        var selection = CopyBookTests.Members(typeof(Holder), ".ctor", "Version", "Parts", "Random", "Failed", "Attach", "Make", "Item");
        // Keeper's field is selected separately, because DeclaredOnly keeps it out of Holder's
        // members.
        selection.AddRange(CopyBookTests.Members(typeof(Keeper), "Shared"));
        var found = new List<string>();

        NDGUtils.FindStoredObjects(typeof(Holder).Assembly, new KeyValuePair<string, List<string>>(typeof(Holder).FullName, selection), found, false, false);

        // Part, used in three members and once as an array, appears a single time. int, string,
        // the unselected Skipped's TimeZone and Make's Exception parameter are absent, and the
        // event contributes its argument type. Ordinal sorting fixes the expected order.
        Assert.Equal(new[] { "Samples.Part", "System.AppDomain", "System.IO.Stream", "System.Object", "System.Random", "System.Text.Encoding", "System.UnhandledExceptionEventArgs", "System.Uri", "System.Version" },
                     found.OrderBy(n => n, StringComparer.Ordinal));
    }
}
