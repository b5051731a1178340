/*
 * Builds COBOL copybook text that describes .NET objects for late-bound calls from COBOL. It
 * writes a fixed header that declares the NETOBJECT class, then emits entries for one stored
 * object at a time. For each object it reflects over StObjInfo.Type and turns the selected
 * methods, fields, enum constants and properties into definition entries, with COBOL types mapped
 * through NDGUtils. It then has StObjInfo flag the entries already found in ExistingData and
 * writes them out. ExistingData stays the same list across every StoredObjToCopyBook call on one
 * instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace NetCopyBook
{
    public class GenStObjCopyBook
    {
        /// <summary>
        /// The second constructor keeps the caller's list reference itself, so the caller and this
        /// instance see the same list during MarkDuplicates.
        /// </summary>
        private List<string> ExistingData;
        public StringBuilder ErrorDescription;

        public GenStObjCopyBook()
        {
            // The initial capacity is 256 and the maximum is 1024, so appending past 1024
            // characters throws ArgumentOutOfRangeException.
            ErrorDescription = new StringBuilder(256, 1024);
            ExistingData = new List<String>();
        }
        public GenStObjCopyBook(List<string> existing_data)
        {
            ErrorDescription = new StringBuilder(256, 1024);
            ExistingData = existing_data;
        }

        public void WriteHeaderToCopyBook(ref TextWriter CopyBookFile)
        {
            CopyBookFile.WriteLine("      ************************************************************************************************");
            CopyBookFile.WriteLine("      * NETDefGen Version " + Assembly.GetExecutingAssembly().GetName().Version.ToString().Substring(0,5) + " .NET Stored Object Copy Book - Generated On " + DateTime.Now.ToString());
            CopyBookFile.WriteLine("      * Default Namespace and Class definitions for 'generic' objects returned from .Net");
            CopyBookFile.WriteLine("      * >> DO NOT MODIFY THIS FILE <<");
            CopyBookFile.WriteLine("      ************************************************************************************************");
            CopyBookFile.WriteLine("");

            // These fixed assembly and NETOBJECT class lines are the declarations that method and
            // property entries refer to through their ClassName of "NETOBJECT".
            CopyBookFile.WriteLine("           OBJECT @ASSEMBLY");
            CopyBookFile.WriteLine("           NAME \"@MICROFOCUS\"");
            CopyBookFile.WriteLine("                  VERSION \"1.0.0.0\"");
            CopyBookFile.WriteLine("                  CULTURE \"neutral\"");
            CopyBookFile.WriteLine("                  STRONG \"null\"");
            CopyBookFile.WriteLine("");

            CopyBookFile.WriteLine("      * MICROFOCUS.NETOBJECT");
            CopyBookFile.WriteLine("           NAMESPACE \"MICROFOCUS\"");
            CopyBookFile.WriteLine("           CLASS \"NETOBJECT\"");
            CopyBookFile.WriteLine("           MODULE \"_\"");
            CopyBookFile.WriteLine("");

            CopyBookFile.WriteLine("      ************************************************************************************************");
            CopyBookFile.WriteLine("      * All 'generic' object get/set properties and method calls that are to be invoked from the");
            CopyBookFile.WriteLine("      * COBOL program are defined here. These are late bound so using a property or method in the");
            CopyBookFile.WriteLine("      * wrong object will be detected during runtime only");
            CopyBookFile.WriteLine("      ************************************************************************************************");
        }
        /// <summary>
        /// GenerateDefFileData runs first so that the entries exist before MarkDuplicates compares
        /// them against ExistingData, and the flags are set before WriteToFile emits anything.
        /// </summary>
        public void StoredObjToCopyBook(ref TextWriter CopyBookFile, StoredObjectInfo StObjInfo)
        {
            GenerateDefFileData(StObjInfo);
            StObjInfo.MarkDuplicates(ExistingData);
            StObjInfo.WriteToFile(CopyBookFile);
        }

        private void GenerateDefFileData(StoredObjectInfo StObjInfo)
        {
            string VarName   = "";
            FieldInfo TypeField;
            TypeCode EnumType;
            Object VarTypeValue;
            
            // Both Instance and Static are needed together with Public, or reflection returns no
            // members at all.
            BindingFlags GetFlags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public;

            if (StObjInfo.DeclaredOnly)
                GetFlags = GetFlags | BindingFlags.DeclaredOnly;

            // Only classes get method entries; structs and enums still pass through the field and
            // property loops below.
            if (StObjInfo.Type.IsClass)
            {
                MethodInfo[] Methods = StObjInfo.Type.GetMethods(GetFlags | BindingFlags.IgnoreCase);
                foreach (MethodInfo MemberInfo in Methods)
                {
                    // Selection is matched on the signature text from ToString(), for example
                    // "Int32 Add(Int32, Int32)", so overloads with the same name are told apart.
                    if (StObjInfo.SelectedMembers.Contains(MemberInfo.ToString()))
                    {
                        ParameterInfo[] ParamInfo = null;
                        MethodDefEntry MethodInfo = new MethodDefEntry();
                        MethodInfo.ClassName = "NETOBJECT";
                        MethodInfo.Name = MemberInfo.Name;
                        MethodInfo.FullName = MemberInfo.ToString();
                        ParamInfo = MemberInfo.GetParameters();
                        foreach (ParameterInfo ParamMemberInfo in ParamInfo)
                        {
                            bool type_isbyref = false;
                            ParamDefEntry Param = new ParamDefEntry();
                            // Type.GetTypeCode reports TypeCode.Object for a by-reference type
                            // such as System.Int32&, so its type code is taken from the full name
                            // instead.
                            if (ParamMemberInfo.ParameterType.IsByRef)
                            {
                                type_isbyref = true;
                                EnumType = NDGUtils.GetUnderlyingType(ParamMemberInfo.ParameterType.FullName);
                            }
                            else
                                EnumType = Type.GetTypeCode(ParamMemberInfo.ParameterType);
                            Param.Name = ParamMemberInfo.Name;
                            Param.TypeName = NDGUtils.GetCOBOLCopyBookType(EnumType);
                            // Only parameters pass the by-ref flag; return values, fields and
                            // properties always pass false.
                            Param.TypeCode = NDGUtils.GetCOBOLCopyBookTypeCode(EnumType, type_isbyref);
                            MethodInfo.AddParameter(Param);
                        }

                        // A void method leaves TypeName and TypeCode unset on its entry.
                        if (MemberInfo.ReturnType.ToString() != "System.Void")
                        {
                            EnumType = Type.GetTypeCode(MemberInfo.ReturnType);
                            MethodInfo.TypeName = NDGUtils.GetCOBOLCopyBookType(EnumType);
                            MethodInfo.TypeCode = NDGUtils.GetCOBOLCopyBookTypeCode(EnumType, false);
                        }

                        StObjInfo.AddDefEntry(MethodInfo);
                    }
                }
            }

            // FlattenHierarchy also brings in public static members of base types; this one array
            // feeds both the field loop and the property loop.
            MemberInfo[] Members = StObjInfo.Type.GetMembers(GetFlags | BindingFlags.FlattenHierarchy | BindingFlags.IgnoreCase);
            foreach (MemberInfo MemberInfo in Members)
            {
                if (MemberInfo.MemberType == MemberTypes.Field && StObjInfo.SelectedMembers.Contains(MemberInfo.ToString()))
                {
                    // The member is looked up again as a FieldInfo to reach FieldType and
                    // GetValue; if that lookup returns null, the field is skipped.
                    TypeField = MemberInfo.ReflectedType.GetField(MemberInfo.Name, GetFlags | BindingFlags.FlattenHierarchy);
                    if ((TypeField != null))
                    {
                        EnumType = Type.GetTypeCode(TypeField.FieldType);
                        // Reflection lists an enum as the instance field value__ plus one static
                        // constant field per value. The COBOL type of value__ is kept in VarName
                        // and becomes the TypeName of the constant entries that follow.
                        if (StObjInfo.Type.IsEnum)
                        {
                            if (MemberInfo.Name == "value__")
                               VarName = NDGUtils.GetCOBOLCopyBookType(EnumType);
                            else
                            {
                               EnumDefEntry EnumVar = new EnumDefEntry();
                               EnumVar.TypeName = VarName;
                               // For enum Color { Red = 1 } this yields the name "Color_Red" with
                               // the value 1 converted to text by FieldValueToString.
                               EnumVar.Name = StObjInfo.Type.Name + "_" + MemberInfo.Name;
                               // Enum constants are static, so no instance is needed to read them.
                               VarTypeValue = TypeField.GetValue(null);
                               EnumVar.EnumValueStr = NDGUtils.FieldValueToString(EnumType, ref VarTypeValue);
                               StObjInfo.AddDefEntry(EnumVar);
                            }
                        }
                        else if (TypeField.IsPublic)
                        {
                            // Only public fields of non-enum types become plain field entries.
                            FieldDefEntry FieldVar = new FieldDefEntry();
                            FieldVar.Name = MemberInfo.Name;
                            FieldVar.TypeName = NDGUtils.GetCOBOLCopyBookType(EnumType);
                            FieldVar.TypeCode = NDGUtils.GetCOBOLCopyBookTypeCode(EnumType, false);
                            StObjInfo.AddDefEntry(FieldVar);
                        }
                    }
                }
            }

            foreach (MemberInfo MemberInfo in Members)
            {
                if (MemberInfo.MemberType == MemberTypes.Property && StObjInfo.SelectedMembers.Contains(MemberInfo.ToString()))
                {
                    // The member itself is the property, so indexer overloads stay apart.
                    PropertyInfo TypeProperty = (PropertyInfo)MemberInfo;
                    if (TypeProperty != null)
                    {
                        PropertyDefEntry PropertyVar = new PropertyDefEntry();
                        PropertyVar.ClassName = "NETOBJECT";
                        PropertyVar.Name = MemberInfo.Name;
                        EnumType = Type.GetTypeCode(TypeProperty.PropertyType);
                        PropertyVar.TypeName = NDGUtils.GetCOBOLCopyBookType(EnumType);
                        PropertyVar.TypeCode = NDGUtils.GetCOBOLCopyBookTypeCode(EnumType, false);

                        // GetGetMethod and GetSetMethod return only public accessors, so a
                        // property whose getter or setter is non-public is also marked write-only
                        // or read-only.
                        if (TypeProperty.GetGetMethod() == null)
                            PropertyVar.WriteOnly = true;
                        if (TypeProperty.GetSetMethod() == null)
                            PropertyVar.ReadOnly = true;

                        StObjInfo.AddDefEntry(PropertyVar);
                    }
                }
            }
        }
    }
}
