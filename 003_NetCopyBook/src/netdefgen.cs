/*
 * Writes COBOL-style copybook text describing one .NET type found by reflection. GenCopyBook looks
 * the type up by name in the assembly given to its constructor. TypesToCopyBook writes a header,
 * then calls PutMethods, which calls DumpMethodParamInfo for each constructor and method, and then
 * writes fields, properties and events. A member is written only when its reflection ToString()
 * text is in the caller's filter list. Events are also handed to a CreateEventHandlers generator
 * and merged at the end, and generator failures are appended to ErrorDescription instead of
 * thrown. Logger is a separate static helper: Start truncates the log and writes a header, and
 * each Log call appends one line.
 */
using System;
using System.Collections.Generic;
namespace NetCopyBook
{
    public static class Logger
    {
        /// <summary>
        /// Empty until Start runs, so a Log call before Start cannot open the file and returns
        /// false.
        /// </summary>
        static string LogPath = "";
        /// <summary>
        /// Opens the file in Append mode and closes it again on every call, so no handle is held
        /// between calls. It returns false only when opening fails; an exception while writing is
        /// not caught here.
        /// </summary>
        public static bool Log(string logText)
        {
            System.IO.FileStream LogFStream;
            System.IO.TextWriter LogWriter;
            try
            {
                LogFStream = new System.IO.FileStream(LogPath, System.IO.FileMode.Append);
                LogWriter = new System.IO.StreamWriter(LogFStream);
            }
            catch (Exception)
            {
                return false;
            }
            LogWriter.WriteLine(logText);
            // Closing the writer flushes its buffered text into the stream; without it the
            // appended line could be lost.
            LogWriter.Close();
            LogFStream.Close();
            return true;
        }
        /// <summary>
        /// FileMode.Create truncates an existing file, so each Start begins a fresh log. The path
        /// is stored before the open is tried, so after a failed Start, later Log calls retry the
        /// same path.
        /// </summary>
        public static bool Start(string logFilePath)
        {
            System.IO.FileStream LogFStream;
            System.IO.TextWriter LogWriter;
            LogPath = logFilePath;
            try
            {
                LogFStream = new System.IO.FileStream(LogPath, System.IO.FileMode.Create);
                LogWriter = new System.IO.StreamWriter(LogFStream);
            }
            catch (Exception)
            {
                return false;
            }
            // DateTime.ToString() uses the current culture, so the header's date format varies
            // with machine settings.
            LogWriter.WriteLine("--- NETDefGen Log file - " + DateTime.Now.ToString());
            LogWriter.WriteLine();
            LogWriter.Close();
            LogFStream.Close();
            return true;
        }
    }
    /// <summary>
    /// State lasts across calls. ErrorDescription is never cleared here, and EventGenerator is
    /// reset to null on every path of TypesToCopyBook that uses it.
    /// </summary>
    public class GenCopyBook
    {
        /// <summary>
        /// Messages from every call accumulate here; callers detect failure by checking its
        /// contents, since the methods return void.
        /// </summary>
        public System.Text.StringBuilder ErrorDescription;
        /// <summary>
        /// Created on the first filtered event in TypesToCopyBook and extended for each later one.
        /// If it is already set before that method runs, it is merged right after the method
        /// section.
        /// </summary>
        public CreateEventHandlers EventGenerator;
        public System.Reflection.Assembly CopyBookAssembly;
        public Type[] AssemblyTypeList;
        private bool Prop_DebugEventDLL;
        private bool Prop_KeepEventILSource;
        /// <summary>
        /// Default returned by ILASMExecutable until a caller sets another value. The methods here
        /// do not read it, but they pass this instance to CreateEventHandlers.
        /// </summary>
        private string Prop_ILASMExecutable = "ILASM.EXE";
        public GenCopyBook(System.Reflection.Assembly assy)
        {
            CopyBookAssembly = assy;
            // Starts at 256 characters and grows as errors are gathered.
            ErrorDescription = new System.Text.StringBuilder(256);
        }
        public bool DebugEventDLL
        {
            get
            {
                return Prop_DebugEventDLL;
            }
            set
            {
                Prop_DebugEventDLL = value;
            }
        }
        public string ILASMExecutable
        {
            get
            {
                return Prop_ILASMExecutable;
            }
            set
            {
                Prop_ILASMExecutable = value;
            }
        }

        public bool KeepEventILSource
        {
            get
            {
                return Prop_KeepEventILSource;
            }
            set
            {
                Prop_KeepEventILSource = value;
            }
        }

        /// <summary>
        /// TypeData.Key is the type's full name and TypeData.Value is the filter of member
        /// ToString() texts. DeclaredOnly affects only the method listing in PutMethods; fields,
        /// properties and events are always limited to members declared on the type. An unknown
        /// type writes nothing and records no error.
        /// </summary>
        public void TypesToCopyBook(ref System.IO.TextWriter CopyBookFile, string CopyBookLocation, KeyValuePair<string, List<string>> TypeData, bool DeclaredOnly)
        {
            // *****************************************
            // Write the definition to the CopyBook file
            // *****************************************

            System.Reflection.EventInfo NextEvent;
            string ClassName = "";
            string EnumType = "";
            // Event id derived from the string hash of "Type_Event"; the same value goes into the
            // EVENT line and to the event generator, so both refer to the same number.
            int HashCode = 0;
            System.Reflection.FieldInfo NextField;
            //What it all about
            Type thisType = CopyBookAssembly.GetType(TypeData.Key);
            List<string> Filter = TypeData.Value;

            if (thisType != null)
            {
                bool FirstEnum = true;
                bool FirstField = true;

                // The embedded "\r\n" plus WriteLine's own line end leaves a blank line after this
                // header comment.
                CopyBookFile.WriteLine("\r\n      * FULLY-QUALIFIED-NAME " + thisType.AssemblyQualifiedName + "\r\n");
                CopyBookFile.WriteLine("      * " + thisType.FullName);
                ClassName = "";
                string myNameSpace = thisType.Namespace;
                // Namespace is null for types in the global namespace, so the full name is already
                // the short name.
                if (myNameSpace == null || myNameSpace.Length == 0)
                {
                    ClassName = thisType.FullName;
                }
                else
                {
                    // Example: FullName "A.B.Widget" has its last '.' at index 3, so cln is 4 and
                    // ClassName becomes "Widget". A nested type keeps its '+' form, such as
                    // "Outer+Inner".
                    int cln = thisType.FullName.LastIndexOf('.') + 1;
                    ClassName = thisType.FullName.Substring(cln, thisType.FullName.Length - cln);
                }
                if (myNameSpace != null && myNameSpace.Length != 0)
                {
                    CopyBookFile.WriteLine("           NAMESPACE \"" + myNameSpace + '"');
                }
                //If the class name is less than 53 char then leave it alone
                //Otherwise the Name goes on a separate line
                if (ClassName.Length < 53)
                {
                    CopyBookFile.WriteLine("           CLASS     \"" + ClassName + '"');
                }
                else
                {
                    // A name of 53 or more characters goes on its own line, starting with the
                    // quote in the first column.
                    CopyBookFile.WriteLine("           CLASS\r\n\"" + ClassName + '"');
                }
                CopyBookFile.WriteLine("           MODULE    \"" + thisType.Module.Name + '"');
                if (thisType.BaseType != null)
                {
                    // A VISUAL line is written only when the base type is in one of these three
                    // namespaces.
                    if (thisType.BaseType.Namespace == "System.Windows.Forms" || thisType.BaseType.Namespace == "System.Drawing.Printing" || thisType.BaseType.Namespace == "System.Drawing")
                    {
                        // The embedded line end plus WriteLine's own line end leaves a blank line
                        // after VISUAL.
                        CopyBookFile.WriteLine("           VISUAL\r\n");
                    }
                }
                CopyBookFile.WriteLine("");
                // Constructors and methods are written before fields, properties and events, so
                // the copybook sections follow that order.
                PutMethods(thisType.FullName, CopyBookFile, Filter, DeclaredOnly);

                //combine the event code in the underlying IL source file
                if (EventGenerator != null)
                {
                    // At this point, a generator exists only if it was assigned before the call,
                    // since the event pass below has not run yet. On failure the method returns
                    // before any field, property or event is written.
                    EventGenerator.MergeCode();
                    if (EventGenerator.createReturnCode != 0)
                    {
                        ErrorDescription.Append(EventGenerator.lastErrorMsg);
                        EventGenerator = null;
                        return;
                    }
                    EventGenerator = null;
                }
                // Each section is flushed, so text already produced reaches the file even if a
                // later section throws.
                CopyBookFile.Flush();


                //Reflect the field objects; properties; and events
                System.Reflection.BindingFlags BindFlags = System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
                // Both flag sets take static and instance, public and non-public members declared
                // on this type itself. MemberFlags is used for listing, and BindFlags for looking
                // a single member up again by name.
                System.Reflection.BindingFlags MemberFlags = System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.FlattenHierarchy | System.Reflection.BindingFlags.IgnoreCase;

                // One member array is reused for three separate passes, so fields, properties and
                // events each form one contiguous group in the output.
                System.Reflection.MemberInfo[] AllMembers = thisType.GetMembers(MemberFlags);
                foreach (System.Reflection.MemberInfo NextMember in AllMembers)
                {
                    //Fields...
                    if (NextMember.MemberType == System.Reflection.MemberTypes.Field)
                    {
                        //Check if this is a filtered field
                        if (Filter.Contains(NextMember.ToString()))
                        {
                            // ReflectedType is thisType here, because the members came from
                            // thisType.GetMembers.
                            NextField = NextMember.ReflectedType.GetField(NextMember.Name, BindFlags);
                            if (NextField != null)
                            {
                                // For an enum-typed field, GetTypeCode gives the code of the
                                // enum's underlying integer type.
                                System.TypeCode TempType = Type.GetTypeCode(NextField.FieldType);
                                if (thisType.IsEnum)
                                {
                                    // value__ is the instance field that holds an enum's
                                    // underlying value. Its type code becomes EnumType for the
                                    // literals after it, and it produces no output itself. It must
                                    // be in the filter too; otherwise EnumType stays empty.
                                    if (NextMember.Name == "value__")
                                    {
                                        //Save the type
                                        EnumType = NDGUtils.GetCOBOLCopyBookType(TempType);
                                        FirstEnum = true;
                                        continue;
                                    }
                                    // Example: enum Color with literal Red gives CName
                                    // "Color_Red".
                                    string CName = thisType.Name + "_" + NextMember.Name;
                                    if (FirstEnum == true)
                                    {
                                        CopyBookFile.WriteLine("      * Public - enumeration\r\n");
                                        FirstEnum = false;
                                    }
                                    CopyBookFile.WriteLine("      * \"" + EnumType + " " + CName + '"');
                                    CopyBookFile.WriteLine("           ENUMERATOR,");

                                    // Enum literals are static fields, so a null target object is
                                    // enough to read their values.
                                    object TempData = NextField.GetValue(null);
                                    string TempString = NDGUtils.FieldValueToString(TempType, ref TempData);
                                    //Pad out the assign line to 72 characters if required and split if longer
                                    CName = "               @" + CName + ",";
                                    // The value is right-aligned so the line ends in column 72,
                                    // the last code column of fixed-format COBOL. Example: "
                                    // @Color_Red," is 26 characters, so value "1" is padded to 46
                                    // and the line is exactly 72 characters.
                                    if (CName.Length + TempString.Length < 72)
                                    {
                                        CopyBookFile.WriteLine(CName + TempString.PadLeft(72 - CName.Length) + "\r\n");
                                    }
                                    else
                                    {
                                        // If name and value together do not fit but the name does,
                                        // the name line stands alone and the value is
                                        // right-aligned to column 72 on the next line.
                                        if (CName.Length < 72)
                                        {
                                            CopyBookFile.WriteLine(CName);
                                            CopyBookFile.WriteLine(TempString.PadLeft(72));
                                        }
                                        else
                                        {
                                            CopyBookFile.WriteLine(CName.Substring(0, 72));
                                            // The prefix puts '-' in column 7, the COBOL
                                            // continuation indicator. The rest of the name follows
                                            // on that line, with the value right-aligned after it.
                                            CName = "      -        " + CName.Substring(72);
                                            CopyBookFile.WriteLine(CName + TempString.PadLeft(72 - CName.Length) + "\r\n");
                                        }
                                    }
                                }
                                else
                                {
                                    // Only public fields are written, static and instance alike;
                                    // non-public fields that pass the filter are skipped silently.
                                    if (NextField.IsPublic == true)
                                    {
                                        if (FirstField == true)
                                        {
                                            CopyBookFile.WriteLine("      * Public - fields\r\n");
                                            FirstField = false;
                                        }
                                        CopyBookFile.WriteLine("           FIELD,  0, @" + NextMember.Name);
                                        // The type code is turned into copybook type text and a
                                        // type code with by-ref marking off, because fields are
                                        // read by value.
                                        CopyBookFile.WriteLine("           RETURNING, \"" + NDGUtils.GetCOBOLCopyBookType(TempType) + "\", TYPE " + NDGUtils.GetCOBOLCopyBookTypeCode(TempType, false) + "\r\n");
                                    }
                                }
                            }
                        }
                    }
                }
                CopyBookFile.Flush();
                //Properties....
                foreach (System.Reflection.MemberInfo NextMember in AllMembers)
                {
                    if (NextMember.MemberType == System.Reflection.MemberTypes.Property)
                    {
                        if (Filter.Contains(NextMember.ToString()))
                        {
                            // Any exception while describing a property is swallowed, so that
                            // property is skipped and the pass goes on to the rest.
                            try
                            {
                                System.Reflection.PropertyInfo Prop;
                                Prop = (System.Reflection.PropertyInfo)NextMember;
                                if (Prop != null)
                                {
                                    TypeCode TempType = Type.GetTypeCode(Prop.PropertyType);
                                    CopyBookFile.WriteLine("      * [Class: " + ClassName + "] " + NextMember.Name);
                                    // GetGetMethod() and GetSetMethod() without arguments return
                                    // only public accessors. A property with only non-public
                                    // accessors gets just its comment line.
                                    if (Prop.GetGetMethod() != null)
                                    {
                                        CopyBookFile.WriteLine("           PROPERTY_GET, 0, @" + NextMember.Name);
                                        CopyBookFile.WriteLine("               RETURNING, \"" + NDGUtils.GetCOBOLCopyBookType(TempType) + "\", TYPE " + NDGUtils.GetCOBOLCopyBookTypeCode(TempType, false) + "\r\n");
                                    }
                                    if (Prop.GetSetMethod() != null)
                                    {
                                        CopyBookFile.WriteLine("           PROPERTY_PUT, 0, @" + NextMember.Name);
                                        CopyBookFile.WriteLine("               \"" + NDGUtils.GetCOBOLCopyBookType(TempType) + " (Property Value)\", TYPE " + NDGUtils.GetCOBOLCopyBookTypeCode(TempType, false) + "\r\n");
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                CopyBookFile.Flush();

                //Events
                foreach (System.Reflection.MemberInfo NextMember in AllMembers)
                {
                    if (NextMember.MemberType == System.Reflection.MemberTypes.Event)
                    {
                        if (Filter.Contains(NextMember.ToString()))
                        {
                            NextEvent = NextMember.ReflectedType.GetEvent(NextMember.Name, BindFlags | System.Reflection.BindingFlags.IgnoreCase);

                            if (NextEvent != null)
                            {
                                string Definition;
                                int Position;

                                // An event's signature is taken from its delegate's Invoke method.
                                Definition = NextEvent.EventHandlerType.GetMethod("Invoke", BindFlags | System.Reflection.BindingFlags.IgnoreCase).GetBaseDefinition().ToString();
                                // Example: "Void Invoke(System.Object, System.EventArgs)" is cut
                                // at "(" to give "(System.Object, System.EventArgs)".
                                Position = Definition.IndexOf("(");
                                if (Position > -1)
                                {
                                    Definition = Definition.Substring(Position);
                                }
                                CopyBookFile.WriteLine("      * [Class: " + ClassName + "] " + NextMember.Name + " " + Definition);
                                Definition = thisType.Name + "_" + NextMember.Name;
                                HashCode = Definition.GetHashCode();
                                // An Int32 prints in at most 11 characters (-2147483648), so
                                // padding to 12 always leaves a space after the comma.
                                CopyBookFile.WriteLine("           EVENT," + HashCode.ToString().PadLeft(12) + ", @" + Definition + "\r\n");
                                if (EventGenerator == null)
                                {
                                    // The text before the first comma of the assembly's full name
                                    // is its simple name; for example, "MyLib, Version=…" gives
                                    // "MyLib".
                                    EventGenerator = new CreateEventHandlers(NextEvent, CopyBookLocation, this, HashCode, thisType.Assembly.FullName.Substring(0, thisType.Assembly.FullName.IndexOf(",")), CopyBookAssembly);
                                }
                                else
                                {
                                    EventGenerator.AddToHandler(NextEvent, this, HashCode);
                                }
                                // On failure, the error text is kept and the generator dropped,
                                // and the method returns. The remaining events are then not
                                // written, and MergeCode is not run.
                                if (EventGenerator.createReturnCode != 0)
                                {
                                    ErrorDescription.Append(EventGenerator.lastErrorMsg);
                                    EventGenerator = null;
                                    return;
                                }
                            }
                        }
                    }
                }
                CopyBookFile.Flush();
                //combine the event code in the underlying IL source file
                if (EventGenerator != null)
                {
                    // Merges once, after all filtered events have been added to the one generator.
                    EventGenerator.MergeCode();
                    if (EventGenerator.createReturnCode != 0)
                    {
                        ErrorDescription.Append(EventGenerator.lastErrorMsg);
                    }
                    EventGenerator = null;
                }
            }
        }

        /// <summary>
        /// Looks the type up again, then writes filtered constructors and then filtered methods,
        /// separated by blank lines. A missing type records an error and writes nothing.
        /// </summary>
        public void PutMethods(string CurrentClass, System.IO.TextWriter CopyBookFile, List<string> Filter, bool DeclOnly)
        {
            Type TheType;
            int ConstructorCount = 0;
            int Position = 0;
            //What it all about
            TheType = CopyBookAssembly.GetType(CurrentClass, false, false);
            if (TheType == null)
            {
                ErrorDescription.Append("NameSpace.Class Not found in Assembly \n");
                ErrorDescription.Append(CurrentClass);
                return;
            }
            // Position marks the start of the short class name after the last '.'. With no dot, or
            // a dot only at index 0, it stays 0 and the whole name is used.
            if (CurrentClass.LastIndexOf(".") > 0)
            {
                Position = CurrentClass.LastIndexOf(".") + 1;
            }
            // Only public constructors are returned, so non-public constructors are never written
            // even when they pass the filter.
            System.Reflection.ConstructorInfo[] ConstructorInfoList = TheType.GetConstructors(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
            foreach (System.Reflection.ConstructorInfo NextConstructor in ConstructorInfoList)
            {
                if (Filter.Contains(NextConstructor.ToString()))
                {
                    // The counter increments only for constructors that pass the filter, so they
                    // are numbered CONSTRUCTOR1, CONSTRUCTOR2 and so on, in reflection order with
                    // no gaps.
                    DumpMethodParamInfo(CurrentClass.Substring(Position), null, NextConstructor, ++ConstructorCount, ref CopyBookFile);
                    CopyBookFile.WriteLine("");
                }
            }
            // With DeclOnly false the flag is Default (zero), so inherited public instance methods
            // are included. Inherited static methods are not, because FlattenHierarchy is not set.
            System.Reflection.BindingFlags DeclaredOnly = DeclOnly ? System.Reflection.BindingFlags.DeclaredOnly : System.Reflection.BindingFlags.Default;

            // GetMethods also returns property accessors and event add/remove methods, such as
            // get_Name; they appear only if their text is in the filter.
            System.Reflection.MethodInfo[] AllMethods = TheType.GetMethods(DeclaredOnly | System.Reflection.BindingFlags.IgnoreCase | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
            {
                foreach (System.Reflection.MethodInfo NextMethod in AllMethods)
                {
                    if (Filter.Contains(NextMethod.ToString()))
                    {
                        DumpMethodParamInfo(CurrentClass.Substring(Position), NextMethod, null, 0, ref CopyBookFile);
                        CopyBookFile.WriteLine("");
                    }
                }
            }
        }
        /// <summary>
        /// Exactly one of Method and conStructor should be given. If both are null, Parameters
        /// stays null and the foreach throws; if both are given, the method's parameters replace
        /// the constructor's.
        /// </summary>
        public void DumpMethodParamInfo(string ClassName, System.Reflection.MethodInfo Method, System.Reflection.ConstructorInfo conStructor, int ConstructorCount, ref System.IO.TextWriter CopyBookFile)
        {

            System.Reflection.ParameterInfo[] Parameters = null;
            if (conStructor != null)
            {
                // Constructors get no "[Class: ...]" comment line, unlike methods below.
                CopyBookFile.WriteLine("           CONSTRUCTOR, 0, @CONSTRUCTOR" + ConstructorCount.ToString());
                Parameters = conStructor.GetParameters();
            }
            if (Method != null)
            {
                CopyBookFile.WriteLine("      * [Class: " + ClassName + "] " + Method.ToString());
                // The prefix up to "@ is 23 characters, so a name of up to 47 characters plus the
                // closing quote ends by column 71, inside column 72.
                if (Method.Name.Length <= 47)
                {
                    CopyBookFile.WriteLine("           METHOD, 0, \"@" + Method.Name + '"');
                }
                else
                {
                    CopyBookFile.WriteLine("           METHOD, 0,");
                    if (Method.Name.Length < 63)
                    {
                        // The 9-character prefix plus up to 62 name characters and the quote fills
                        // at most 72 columns.
                        CopyBookFile.WriteLine("       \"@" + Method.Name + '"');
                    }
                    else
                    {
                        string NameBuffer;
                        //Break it up into 72 character blocks
                        NameBuffer = "       \"@" + Method.Name;
                        CopyBookFile.WriteLine(NameBuffer.Substring(0, 72));
                        // The continuation prefix has '-' in column 7 and reopens the quoted
                        // literal, as COBOL fixed format requires for a split string.
                        NameBuffer = "      -    \"" + NameBuffer.Substring(72);
                        do
                        {
                            if (NameBuffer.Length < 72)
                            {
                                CopyBookFile.WriteLine(NameBuffer + '"');
                                NameBuffer = "";
                            }
                            else
                            {
                                CopyBookFile.WriteLine(NameBuffer.Substring(0, 72));
                                NameBuffer = "      -    \"" + NameBuffer.Substring(72);
                            }
                        } while (NameBuffer.Length > 0);
                    }
                }
                Parameters = Method.GetParameters();
            }
            foreach (System.Reflection.ParameterInfo Parameter in Parameters)
            {
                System.TypeCode ParamType;
                bool isByRef = false;
                // For a ref or out parameter, the by-ref type's full name is passed to
                // NDGUtils.GetUnderlyingType, and the by-ref flag is passed on so the TYPE code
                // can show it.
                if (Parameter.ParameterType.IsByRef == true)
                {
                    isByRef = true;
                    ParamType = NDGUtils.GetUnderlyingType(Parameter.ParameterType.FullName);
                }
                else
                {
                    ParamType = Type.GetTypeCode(Parameter.ParameterType);
                }
                CopyBookFile.WriteLine("               \"" + NDGUtils.GetCOBOLCopyBookType(ParamType) + "\" @" + Parameter.Name + ", TYPE " + NDGUtils.GetCOBOLCopyBookTypeCode(ParamType, isByRef));
            }
            System.TypeCode ReturnType;
            if (Method != null)
            {
                // Void methods and constructors get no RETURNING line.
                if (Method.ReturnType.ToString() != "System.Void")
                {
                    ReturnType = Type.GetTypeCode(Method.ReturnType);
                    CopyBookFile.WriteLine("           RETURNING \"" + NDGUtils.GetCOBOLCopyBookType(ReturnType) + "\", TYPE " + NDGUtils.GetCOBOLCopyBookTypeCode(ReturnType, false));
                }
            }
        }


    }



}
/// <summary>
/// Field order and types fix the memory layout, because C# structs default to sequential layout;
/// reordering or retyping fields changes it for any code that relies on it. These types sit in the
/// global namespace.
/// </summary>
public struct PROCESS_INFORMATION
{
    public uint hProcess;
    public uint hThread;
    public uint dwProcessId;
    public uint dwThreadId;
}

public struct SECURITY_ATTRIBUTES
{
    public uint nLength;
    /// <summary>
    /// Pointer fields need unsafe code to be enabled when compiling, and they can only be set or
    /// read in an unsafe context.
    /// </summary>
    public unsafe void* lpSecurityDescriptor;
    public int bInheritHandle;
}


public struct STARTUPINFO
{
    public uint cb;
    public unsafe char* lpReserved;
    public unsafe char* lpDesktop;
    public unsafe char* lpTitle;
    public uint dwX;
    public uint dwY;

    public uint dwXSize;
    public uint dwYSize;
    public uint dwXCountChars;

    public uint dwYCountChars;
    public uint dwFillAttribute;
    public uint dwFlags;
    public short wShowWindow;
    public short cbReserved2;
    public unsafe void* lpReserved2;
    public uint hStdInput;
    public uint hStdOutput;
    public uint hStdError;
}

/// <summary>
/// Each value is a distinct single bit, so flags can be combined with | and tested with &amp;.
/// Without a Flags attribute, ToString on a combination prints the number.
/// </summary>
public enum createFlags : uint
{
    CREATE_BREAKAWAY_FROM_JOB = 0x01000000,
    CREATE_DEFAULT_ERROR_MODE = 0x04000000,
    CREATE_NEW_CONSOLE = 0x00000010,
    CREATE_NEW_PROCESS_GROUP = 0x00000200,
    CREATE_NO_WINDOW = 0x08000000,
    CREATE_PRESERVE_CODE_AUTHZ_LEVEL = 0x02000000,
    CREATE_SHARED_WOW_VDM = 0x00001000,
    CREATE_SEPARATE_WOW_VDM = 0x00000800,
    CREATE_SUSPENDED = 0x00000004,
    CREATE_UNICODE_ENVIRONMENT = 0x00000400,
    DEBUG_PROCESS = 0x00000001,
    DEBUG_ONLY_THIS_PROCESS = 0x00000002,
    DETACHED_PROCESS = 0x00000008,
    CREATE_FORCEDOS = 0x00002000,
}
