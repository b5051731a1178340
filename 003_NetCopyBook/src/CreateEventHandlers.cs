/*
 * Generates a small IL assembly whose static methods can be attached to a type's events, each
 * forwarding a raise to one shared delegate. The constructor fixes the file and class names from
 * the event's reflected type, seeds the assembly references, and adds the first event. Later
 * events of the same type are added through AddToHandler, which appends one method body per event
 * to a shared buffer. MergeCode must run last: it wraps the buffer in assembly, module and class
 * declarations, writes the .il file, runs the assembler in the copy book's folder, and reports
 * failure through createReturnCode and lastErrorMsg. ILTypeName builds the signatures and may add
 * assembly references that MergeCode later emits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;

namespace NetCopyBook
{
    /// <summary>
    /// Builds the event handler assembly of one type: &lt;TypeName&gt;Events.dll beside the copy book,
    /// with a class &lt;Namespace&gt;.&lt;TypeName&gt;Events holding a static Callback and one static
    /// handler per event, named as in the EVENT line, that passes the event id and its arguments to
    /// Callback. The IL source is written and assembled by MergeCode.
    /// </summary>
    public class CreateEventHandlers
    {
        /// <summary>
        /// Stays 0 until MergeCode fails, then becomes 1; nothing here sets it back, so after
        /// several merges it reflects any earlier failure.
        /// </summary>
        public int createReturnCode = 0;
        public string lastErrorMsg = "";

        private GenCopyBook Generator;
        private string ILFileName;
        private string DLLFileName;
        private string OutputFolder;
        private string HandlerClass;
        private StringBuilder EventCode = new StringBuilder();
        // .assembly extern entries by simple name
        private Dictionary<string, AssemblyName> ExternAssemblies = new Dictionary<string, AssemblyName>();
        /// <summary>
        /// Primitive CLR types are written by their IL keywords; any other value type falls through
        /// to the valuetype form in ILTypeName.
        /// </summary>
        private static readonly Dictionary<Type, string> ILPrimitives = new Dictionary<Type, string>
        {
            { typeof(bool), "bool" }, { typeof(char), "char" }, { typeof(sbyte), "int8" }, { typeof(byte), "uint8" },
            { typeof(short), "int16" }, { typeof(ushort), "uint16" }, { typeof(int), "int32" }, { typeof(uint), "uint32" },
            { typeof(long), "int64" }, { typeof(ulong), "uint64" }, { typeof(float), "float32" }, { typeof(double), "float64" },
            { typeof(IntPtr), "native int" }, { typeof(UIntPtr), "native uint" }
        };
        /// <summary>
        /// This is the type of Callback, Action&lt;int, object[]&gt;, which takes the event id and
        /// the boxed arguments. Each handler reads the field when it runs and calls Invoke on it,
        /// so it must be set before an attached event is raised, or the call meets a null
        /// reference.
        /// </summary>
        private const string CallbackType = "class [mscorlib]System.Action`2<int32, object[]>";

        public CreateEventHandlers(EventInfo evt, string copyBookPath, GenCopyBook generator, int eventId, string assemblyName, Assembly assembly)
        {
            Type thisType = evt.ReflectedType;
            Generator = generator;
            // The path is made full first so that a relative copy book path still yields a folder;
            // the assembler later runs there with relative file names.
            OutputFolder = Path.GetDirectoryName(Path.GetFullPath(copyBookPath));
            ILFileName = thisType.Name + "Events.il";
            DLLFileName = thisType.Name + "Events.dll";
            // For Samples.Widget this gives WidgetEvents.il, WidgetEvents.dll and class
            // Samples.WidgetEvents; a type with no namespace gets just WidgetEvents.
            HandlerClass = (string.IsNullOrEmpty(thisType.Namespace) ? "" : thisType.Namespace + ".") + thisType.Name + "Events";
            // Keying by simple name keeps one entry per assembly; ILTypeName adds the owners of
            // any other value types used.
            ExternAssemblies["mscorlib"] = typeof(object).Assembly.GetName();
            ExternAssemblies[assemblyName] = assembly.GetName();
            AddToHandler(evt, generator, eventId);
        }

        /// <summary>
        /// Adds the handler of one more event of the same type.
        /// </summary>
        public void AddToHandler(EventInfo evt, GenCopyBook generator, int eventId)
        {
            // The handler copies the delegate's Invoke signature, with reference types widened to
            // object, so it can be bound to the event's delegate type. Parameters are named A_0,
            // A_1 and so on by position.
            MethodInfo invoke = evt.EventHandlerType.GetMethod("Invoke");
            ParameterInfo[] parameters = invoke.GetParameters();
            List<string> signature = new List<string>();
            foreach (ParameterInfo parameter in parameters)
            {
                signature.Add(ILTypeName(parameter.ParameterType) + " A_" + signature.Count);
            }
            bool returnsValue = invoke.ReturnType != typeof(void);
            string returnType = returnsValue ? ILTypeName(invoke.ReturnType) : "void";

            // The quoted name is Type_Event, such as 'Widget_Changed', and callers look the method
            // up by that name.
            EventCode.AppendLine("  .method public hidebysig static " + returnType + " '" + evt.ReflectedType.Name + "_" + evt.Name + "'(" + string.Join(", ", signature) + ") cil managed");
            EventCode.AppendLine("  {");
            // The deepest stack is six items, reached while storing an element: Callback, id,
            // array, its copy, index and value.
            EventCode.AppendLine("    .maxstack 8");
            if (returnsValue)
                EventCode.AppendLine("    .locals init (" + returnType + " V_0)");
            // The stack is built in the order Invoke(int, object[]) needs: the delegate, then the
            // event id, then an object array sized to the parameter count.
            EventCode.AppendLine("    ldsfld " + CallbackType + " '" + HandlerClass + "'::Callback");
            EventCode.AppendLine("    ldc.i4 " + eventId);
            EventCode.AppendLine("    ldc.i4 " + parameters.Length);
            EventCode.AppendLine("    newarr [mscorlib]System.Object");
            for (int i = 0; i < parameters.Length; i++)
            {
                Type parameterType = parameters[i].ParameterType;
                // dup keeps the array on the stack for the next element and finally for Invoke.
                EventCode.AppendLine("    dup");
                EventCode.AppendLine("    ldc.i4 " + i);
                // The method is static, so argument i is parameter i, with no this to skip.
                EventCode.AppendLine("    ldarg " + i);
                // A by-ref parameter arrives as an address, and ldobj loads the value it points
                // to, so the array gets a copy. Changes the callback makes to the array are not
                // written back.
                if (parameterType.IsByRef)
                {
                    parameterType = parameterType.GetElementType();
                    EventCode.AppendLine("    ldobj " + ILTypeName(parameterType));
                }
                // stelem.ref stores only object references, so value types are boxed. For
                // parameters (int, Color) this emits box int32 and box valuetype
                // ['Samples']'Samples.Color'.
                if (parameterType.IsValueType)
                    EventCode.AppendLine("    box " + ILTypeName(parameterType));
                EventCode.AppendLine("    stelem.ref");
            }
            // !0 and !1 refer to the generic parameters of Action`2, the form IL uses in a member
            // reference on a generic type.
            EventCode.AppendLine("    callvirt instance void " + CallbackType + "::Invoke(!0, !1)");
            if (returnsValue)
                EventCode.AppendLine("    ldloc.0");
            EventCode.AppendLine("    ret");
            EventCode.AppendLine("  }");
        }

        /// <summary>
        /// Writes the IL source of all events added and assembles it with ILASMExecutable.
        /// </summary>
        public void MergeCode()
        {
            StringBuilder code = new StringBuilder();
            // One extern block is written per recorded assembly, carrying the token and version
            // the assembly had when it was loaded.
            foreach (KeyValuePair<string, AssemblyName> extern_assembly in ExternAssemblies)
            {
                code.AppendLine(".assembly extern '" + extern_assembly.Key + "'");
                code.AppendLine("{");
                byte[] token = extern_assembly.Value.GetPublicKeyToken();
                if (token != null && token.Length > 0)
                    code.AppendLine("  .publickeytoken = (" + BitConverter.ToString(token).Replace('-', ' ') + ")");
                code.AppendLine("  .ver " + extern_assembly.Value.Version.ToString().Replace('.', ':'));
                code.AppendLine("}");
            }
            code.AppendLine(".assembly '" + Path.GetFileNameWithoutExtension(DLLFileName) + "' {}");
            code.AppendLine(".module '" + DLLFileName + "'");
            // abstract sealed makes the class static; it holds only Callback and the appended
            // handlers.
            code.AppendLine(".class public abstract auto ansi sealed beforefieldinit '" + HandlerClass + "' extends [mscorlib]System.Object");
            code.AppendLine("{");
            code.AppendLine("  .field public static " + CallbackType + " Callback");
            code.Append(EventCode);
            code.AppendLine("}");

            string ILPath = Path.Combine(OutputFolder, ILFileName);
            try
            {
                File.WriteAllText(ILPath, code.ToString());
                ProcessStartInfo startInfo = new ProcessStartInfo(Generator.ILASMExecutable,
                    "/dll \"/output:" + DLLFileName + "\"" + (Generator.DebugEventDLL ? " /debug" : "") + " \"" + ILFileName + "\"");
                startInfo.WorkingDirectory = OutputFolder;
                startInfo.UseShellExecute = false;
                startInfo.RedirectStandardOutput = true;
                startInfo.RedirectStandardError = true;
                using (Process assembler = Process.Start(startInfo))
                {
                    // Standard error is drained in the background while standard output is read to
                    // the end, so the child cannot stall on a full pipe. The whole text is kept
                    // for the message.
                    var errorOutput = assembler.StandardError.ReadToEndAsync();
                    string output = assembler.StandardOutput.ReadToEnd() + errorOutput.Result;
                    assembler.WaitForExit();
                    // A nonzero exit records the assembler's full output; success leaves both
                    // fields unchanged.
                    if (assembler.ExitCode != 0)
                    {
                        createReturnCode = 1;
                        lastErrorMsg = "Event handler assembly " + DLLFileName + " failed: " + Generator.ILASMExecutable + " exited with " + assembler.ExitCode + "\n" + output;
                    }
                }
            }
            catch (Exception e)
            {
                // This path is reached when the IL file cannot be written or the assembler cannot
                // be started, for example when the executable is missing.
                createReturnCode = 1;
                lastErrorMsg = "Event handler assembly " + DLLFileName + " failed: " + Generator.ILASMExecutable + ": " + e.Message;
            }
            // The IL source is removed after success and failure alike, unless KeepEventILSource
            // asks to keep it.
            if (!Generator.KeepEventILSource)
                File.Delete(ILPath);
        }

        /// <summary>
        /// A reference type is declared object; a value type by its IL name, with its assembly
        /// added to the extern list.
        /// </summary>
        private string ILTypeName(Type type)
        {
            // By-ref types are handled by recursion, so ref int becomes int32& and ref string
            // becomes object&.
            if (type.IsByRef)
                return ILTypeName(type.GetElementType()) + "&";
            // Every reference type, string included, is written as object.
            if (!type.IsValueType)
                return "object";
            string primitive;
            if (ILPrimitives.TryGetValue(type, out primitive))
                return primitive;
            AssemblyName owner = type.Assembly.GetName();
            ExternAssemblies[owner.Name] = owner;
            // FullName marks nesting with +, which IL writes as /. For example, Ns.Outer+Inner in
            // assembly Lib becomes valuetype ['Lib']'Ns.Outer'/'Inner'.
            return "valuetype ['" + owner.Name + "']'" + type.FullName.Replace("+", "'/'") + "'";
        }
    }
}
