/*
 * Static helpers that map .NET type codes to copy book type names and TYPE numbers and that decide
 * which reflected types and members are written. FindStoredObjects walks the selected
 * constructors, methods, fields, properties and events of one type, using DumpMethodParamInfo for
 * anything with parameters. It adds to a shared list the full name of every referenced type that
 * GetCOBOLCopyBookType maps to 'STORED_OBJECT'. That string serves as the test for a non-primitive
 * type throughout, because any TypeCode outside the listed cases, Object included, falls to it.
 * OkToAddClass and OkToAddMethod filter types and methods.
 */
using System;
using System.Reflection;
using System.Collections.Generic;

namespace NetCopyBook
{
    public static class NDGUtils
    {
        /// <summary>
        /// Unboxes FieldValue with the cast that matches FieldTypeCode and formats it with
        /// ToString, which uses the current culture for numbers and dates. The code must match the
        /// boxed type, because an unboxing cast to any other type throws InvalidCastException.
        /// Empty gives an empty string, and any unlisted code falls back to FieldValue.ToString().
        /// FieldValue is passed by ref but is not changed.
        /// </summary>
        public static string FieldValueToString(TypeCode FieldTypeCode, ref object FieldValue)
        {
            switch (FieldTypeCode)
            {
                case TypeCode.Empty:
                {
                    return "";
                }
                
                case TypeCode.String:
                {
                    return (String)FieldValue;
                }

                case TypeCode.Boolean:
                {
                    return ((Boolean)FieldValue).ToString();
                }

                case TypeCode.Byte:
                {
                    return ((Byte)FieldValue).ToString();
                }

                case TypeCode.Char:
                {
                    return ((Char)FieldValue).ToString();
                }

                case TypeCode.DateTime:
                {
                    return ((DateTime)FieldValue).ToString();
                }

                case TypeCode.DBNull:
                {
                    return ((DBNull)FieldValue).ToString();
                }

                case TypeCode.Decimal:
                {
                    return ((Decimal)FieldValue).ToString();
                }

                case TypeCode.Double:
                {
                    return ((Double)FieldValue).ToString();
                }

                case TypeCode.Int16:
                {
                    return ((Int16)FieldValue).ToString();
                }

                case TypeCode.Int32:
                {
                    return ((Int32)FieldValue).ToString();
                }

                case TypeCode.Int64:
                {
                    return ((Int64)FieldValue).ToString();
                }
               
                case TypeCode.SByte:
                {
                    return ((SByte)FieldValue).ToString();
                }

                case TypeCode.Single:
                {
                    return ((Single)FieldValue).ToString();
                }

                case TypeCode.UInt16:
                {
                    return ((UInt16)FieldValue).ToString();
                }

                case TypeCode.UInt32:
                {
                    return ((UInt32)FieldValue).ToString();
                }

                case TypeCode.UInt64:
                {
                    return ((UInt64)FieldValue).ToString();
                }

                default:
                {
                    return FieldValue.ToString();
                }

            }
        }

        // Get .NET type code description
        public static string GetCOBOLCopyBookType(TypeCode ParameterTypeCode)
        {
            // Char and SByte both map to 'char'. Every unlisted code, Object included, gives
            // 'STORED_OBJECT', which FindStoredObjects and DumpMethodParamInfo compare against.
            switch (ParameterTypeCode)
            {
                case TypeCode.Boolean:
                {
                    return "boolean";
                }
                case TypeCode.Byte:
                {
                    return "unsigned char";
                }
                case TypeCode.Char:
                {
                    return "char";
                }
                case TypeCode.DateTime:
                {
                    return "DATE";
                }
                case TypeCode.DBNull:
                {
                    return "null";
                }
                case TypeCode.Decimal:
                {
                    return "wchar_t";
                }
                case TypeCode.Double:
                {
                    return "double";
                }
                case TypeCode.Empty:
                {
                    return "void";
                }
                case TypeCode.Int16:
                {
                    return "short";
                }
                case TypeCode.Int32:
                {
                    return "int";
                }
                case TypeCode.Int64:
                {
                    return "int64";
                }
                case TypeCode.SByte:
                {
                    return "char";
                }
                case TypeCode.Single:
                {
                    return "single";
                }
                case TypeCode.String:
                {
                    return "BSTR";
                }
                case TypeCode.UInt32:
                {
                    return "unsigned int";
                }
                case TypeCode.UInt16:
                {
                    return "unsigned short";
                }
                case TypeCode.UInt64:
                {
                    return "uint64";
                }
           
                // it must be an object
                default:
                    return "STORED_OBJECT";
            }
        }

        // Get COBOL copy book TYPE parameter
        public static string GetCOBOLCopyBookTypeCode(TypeCode ParameterTypeCode, bool IsAReferenceType)
        {
            // for reference parameters (byRef, out) we need to have a different code
            int RefParam = IsAReferenceType ? 0x4000 : 0;
            // Each code maps to a fixed number with RefParam added. An Int32 passed by ref gives 3
            // + 0x4000 = 16387, and Empty gives 0 or 16384. Char and SByte share 16, and every
            // unlisted code gives 69 plus RefParam.
            switch (ParameterTypeCode)
            {
                case TypeCode.Boolean:
                {
                    return (11 + RefParam).ToString();
                }
                case TypeCode.Byte:
                {
                    return (17 + RefParam).ToString();
                }
                case TypeCode.Char:
                {
                    return (16 + RefParam).ToString();
                }
                case TypeCode.DateTime:
                {
                    return (7 + RefParam).ToString();
                }
                case TypeCode.DBNull:
                {
                    return (1 + RefParam).ToString();
                }
                case TypeCode.Decimal:
                {
                    return (14 + RefParam).ToString();
                }
                case TypeCode.Double:
                {
                    return (5 + RefParam).ToString();
                }
                case TypeCode.Empty:
                {
                    return RefParam.ToString();
                }
                case TypeCode.Int16:
                {
                    return (2 + RefParam).ToString();
                }
                case TypeCode.Int32:
                {
                    return (3 + RefParam).ToString();
                }
                case TypeCode.Int64:
                {
                    return (20 + RefParam).ToString();
                }
                case TypeCode.SByte:
                {
                    return (16 + RefParam).ToString();
                }
                case TypeCode.Single:
                {
                    return (4 + RefParam).ToString();
                }
                case TypeCode.String:
                {
                    return (8 + RefParam).ToString();
                }
                case TypeCode.UInt16:
                {
                    return (18 + RefParam).ToString();
                }
                case TypeCode.UInt32:
                {
                    return (19 + RefParam).ToString();
                }
                case TypeCode.UInt64:
                {
                    return (21 + RefParam).ToString();
                }
 
                // it must be an object
                default:
                    return (69 + RefParam).ToString();
            }
        }

        // Get the type code for reference (by ref or out) types
        public static TypeCode GetUnderlyingType(string TypeString)
        {
            // A by-ref parameter type has a full name ending in '&', and Type.GetTypeCode reports
            // Object for it. This method maps such a name back by exact string match, so
            // 'System.Int32&' gives Int32.
            if (TypeString == "System.Boolean&")
                return TypeCode.Boolean;
            if (TypeString == "System.Byte&")
                return TypeCode.Byte;
            if (TypeString == "System.Char&")
                return TypeCode.Char;
            if (TypeString == "System.DateTime&")
                return TypeCode.DateTime;
            if (TypeString == "System.DBNull&")
                return TypeCode.DBNull;
            if (TypeString == "System.Decimal&")
                return TypeCode.Decimal;
            if (TypeString == "System.Double&")
                return TypeCode.Double;
            if (TypeString == "System.Empty&")
                return TypeCode.Empty;
            if (TypeString == "System.Int16&")
                return TypeCode.Int16;
            if (TypeString == "System.Int32&")
                return TypeCode.Int32;
            if (TypeString == "System.Int64&")
                return TypeCode.Int64;
            if (TypeString == "System.SByte&")
                return TypeCode.SByte;
            if (TypeString == "System.Single&")
                return TypeCode.Single;
            if (TypeString == "System.String&")
                return TypeCode.String;
            if (TypeString == "System.UInt16&")
                return TypeCode.UInt16;
            if (TypeString == "System.UInt32&")
                return TypeCode.UInt32;
            // Any unmatched name, a by-ref object type included, becomes Object, which
            // GetCOBOLCopyBookType maps to 'STORED_OBJECT'.
            if (TypeString == "System.UInt64&")
                return TypeCode.UInt64;

            // no match so return a default that is not handled as an Object
            return TypeCode.Object;
        }

        // A New Stored Object is one that is referenced by a parameter or return in a method, property, or event
        public static void FindStoredObjects(Assembly SOAssembly, KeyValuePair<string, List<string>> TypeData,
                                                                      List<string> StoredObjects, 
                                                                      bool DeclOnly, bool IsStObj)
        {
            // See if the passed object is a class, interface etc	    
            Type SOType = SOAssembly.GetType(TypeData.Key);
            // MemberNames holds member signatures in the form MemberInfo.ToString() produces, such
            // as 'Void Close()'. Each member below is selected only by an exact match against that
            // text.
            List<string> MemberNames = TypeData.Value;

            // If the assembly has no type of that name, nothing is added.
            if (SOType != null)
            {
                BindingFlags bf = BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance;
                // DeclaredOnly limits every lookup below to members the type itself declares.
                if (DeclOnly)
                    bf = BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance;

                // Constructors, and later events, are scanned only when IsStObj is false.
                if (! IsStObj)
                {
                    ConstructorInfo[] AllCons = SOType.GetConstructors(bf);
                    foreach (ConstructorInfo conStructor in AllCons)
                    {
                        // Constructors match on text such as 'Void .ctor(System.String)'.
                        if (MemberNames.Contains(conStructor.ToString()))
                            DumpMethodParamInfo(null, conStructor, StoredObjects);
                    }
                }

                MethodInfo[] AllMethods = SOType.GetMethods(bf | BindingFlags.IgnoreCase);
                foreach (MethodInfo method in AllMethods)
                {
                    if (MemberNames.Contains(method.ToString()))
                        DumpMethodParamInfo(method, null, StoredObjects);
                }

                // Look for public fields and properties
                MemberInfo[] AllMembers = SOType.GetMembers(bf | BindingFlags.FlattenHierarchy | BindingFlags.IgnoreCase);
                // FlattenHierarchy also returns public static members declared on base classes.
                foreach (MemberInfo memberinfo in AllMembers)
                {
                    if (memberinfo.MemberType == MemberTypes.Field && MemberNames.Contains(memberinfo.ToString()))
                    {
                        // The field is looked up again by name, with FlattenHierarchy so that
                        // inherited static fields are found too.
                        FieldInfo fieldinfo = memberinfo.ReflectedType.GetField(memberinfo.Name, bf | BindingFlags.FlattenHierarchy);
                        // For a non-enum type, a field's type is added when the field is public,
                        // the type maps to STORED_OBJECT, is not an array and has a full name.
                        // Generic type parameters have a null FullName and are therefore skipped.
                        if (fieldinfo != null)
                        {
                            TypeCode FieldTypeCode = Type.GetTypeCode(fieldinfo.FieldType);

                            // For an enum, only value__ is checked, the instance field that holds
                            // the enum's underlying value.
                            if (SOType.IsEnum) // Enum with stored object underlying value!?
                            {
                                if (memberinfo.Name == "value__" && 
                                        GetCOBOLCopyBookType(FieldTypeCode) == "STORED_OBJECT" &&
                                        ! StoredObjects.Contains(fieldinfo.FieldType.FullName))
                                    StoredObjects.Add(fieldinfo.FieldType.FullName);
                            }
                            else if (fieldinfo.IsPublic && 
                                     GetCOBOLCopyBookType(FieldTypeCode) == "STORED_OBJECT" && 
                                     fieldinfo.FieldType.FullName != null && 
                                     ! fieldinfo.FieldType.IsArray &&
                                     ! StoredObjects.Contains(fieldinfo.FieldType.FullName))
                                    StoredObjects.Add(fieldinfo.FieldType.FullName);
                        }
                    }
                }
                foreach (MemberInfo memberinfo in AllMembers)
                {
                    if (memberinfo.MemberType == MemberTypes.Property && MemberNames.Contains(memberinfo.ToString()))
                    {
                        // Property types pass the same tests as field types. Any exception raised
                        // during the check is caught, and that property is left out.
                        try
                        {
                            // The member itself is the property, so indexer overloads stay apart.
                            PropertyInfo propertyinfo = (PropertyInfo)memberinfo;
                            if (propertyinfo != null)
                            {
                                TypeCode FieldTypeCode = Type.GetTypeCode(propertyinfo.PropertyType);
                                if (GetCOBOLCopyBookType(FieldTypeCode) == "STORED_OBJECT" &&
                                    propertyinfo.PropertyType.FullName != null &&
                                    ! propertyinfo.PropertyType.IsArray &&
                                    ! StoredObjects.Contains(propertyinfo.PropertyType.FullName))
                                {
                                    StoredObjects.Add(propertyinfo.PropertyType.FullName);
                                }
                            }
                        }
                        catch
                       {
                           // note this seems to happen when a getter only has set default modifier accessor
                       }
                    }
                }

                if (! IsStObj)
                {
                    foreach (MemberInfo memberinfo in AllMembers)
                    {

                        if (memberinfo.MemberType == MemberTypes.Event && MemberNames.Contains(memberinfo.ToString()))
                        {
                            EventInfo eventinfo;

                            eventinfo = memberinfo.ReflectedType.GetEvent(memberinfo.Name, bf | BindingFlags.IgnoreCase);
                            if (eventinfo != null)
                            {
                                // For a selected event, the Invoke method of its delegate type
                                // carries the handler's parameters and return type, which are then
                                // scanned like any method's.
                                MethodInfo method = eventinfo.EventHandlerType.GetMethod("Invoke",
                                                        bf | BindingFlags.IgnoreCase).GetBaseDefinition();
                                DumpMethodParamInfo(method, null, StoredObjects);
                            }
                        }
                    }
                }

            } // type is not a null object e.g. maybe a struct
        }

        // Check method parameters for new Stored Objects
        private static void DumpMethodParamInfo(MethodInfo Method, ConstructorInfo conStructor, 
                                                                      List<string> StObjArray)
        {
            // Each caller in FindStoredObjects passes either a method or a constructor. A generic
            // method is skipped entirely, both its parameters and its return type.
            ParameterInfo[] ParameterData = null;
            if (conStructor != null)
                ParameterData = conStructor.GetParameters();
            if (Method != null)
            {
                if (Method.IsGenericMethod) return;
                ParameterData = Method.GetParameters();
            }
            // Loop through the paramaters etc and see if they are Stored Objects
            foreach (ParameterInfo ParamInfo in ParameterData)
            {
                TypeCode UnderlyingCode;
                // A by-ref parameter takes its code from GetUnderlyingType, so 'ref int' counts as
                // Int32 rather than as an object.
                if (ParamInfo.ParameterType.IsByRef)
                    UnderlyingCode = GetUnderlyingType(ParamInfo.ParameterType.FullName);
                else
                   UnderlyingCode = Type.GetTypeCode(ParamInfo.ParameterType);

                // A type is added once, under its full name; arrays and types without a full name
                // are left out.
                if (GetCOBOLCopyBookType(UnderlyingCode) == "STORED_OBJECT" && 
                    ParamInfo.ParameterType.FullName != null && ! ParamInfo.ParameterType.IsArray &&
                    ! StObjArray.Contains(ParamInfo.ParameterType.FullName))
                {
                    StObjArray.Add(ParamInfo.ParameterType.FullName);
                }
            }   // end for (each paramater)

            // save the return type if there is one
            if (Method != null && Method.ReturnType.ToString() != "System.Void")
            {
                // Only methods reach this point, so constructors contribute no return type, and a
                // void method is skipped by its 'System.Void' name.
                TypeCode ReturnTypeCode = Type.GetTypeCode(Method.ReturnType);
                if (GetCOBOLCopyBookType(ReturnTypeCode) == "STORED_OBJECT" &&
                    Method.ReturnType.FullName != null && ! Method.ReturnType.IsArray &&
                    ! StObjArray.Contains(Method.ReturnType.FullName))
                {
                    StObjArray.Add(Method.ReturnType.FullName);
                }
            }
        }   // end DumpMethodParamInfo method

        // Ok to add the class (the class can be a stored object even if 
        // a valid Stored Object cannot be created from it)
        public static bool OkToAddClass(Type type)
        {
            bool IsOk = true;  // assume ok before checking

            // Rejects a null type, interfaces, non-public top-level types, public nested types,
            // types whose base type's name contains 'Delegate', and full names containing
            // '<PrivateImplementationDetails>'.
            if (type == null ||	type.IsInterface || type.IsNotPublic || type.IsNestedPublic ||
                (type.BaseType != null && type.BaseType.ToString().Contains("Delegate")) ||
                type.FullName.Contains("<PrivateImplementationDetails>")) 
            {
                IsOk = false;
            }
            else if (type.GetConstructor(Type.EmptyTypes) == null && type.IsAbstract && type.IsSealed)
            {
                // A type that is both abstract and sealed and has no public parameterless
                // constructor, which is how a static class appears to reflection, is also
                // rejected.
                IsOk = false;
            }
            return IsOk;
        }
            
        // Ok to add the method or member to the dll output
        public static bool OkToAddMethod(MemberInfo mi, BindingFlags bf)
        {
            MethodInfo method = null;
            Type Basetype = mi.ReflectedType;
            // The prefixes below are matched as substrings anywhere in the member's ToString text,
            // not only at the start of its name.
            bool result = false;

            // Ignore event add, removes, get property set property operations as they are covered elsewhere
            if (! mi.ToString().Contains("add_") && ! mi.ToString().Contains("remove_") && 
                ! mi.ToString().Contains("get_") && ! mi.ToString().Contains("set_") &&
                ! mi.ToString().Contains("op_"))
            {
                try
                {
                    // GetMethod by name alone searches public members and throws
                    // AmbiguousMatchException when the name is overloaded. The catch then picks,
                    // from the methods bf returns, the one whose signature text equals mi's.
                    method = Basetype.GetMethod(mi.Name);
                }
                catch (System.Reflection.AmbiguousMatchException)
                {
                    MethodInfo[] methods = Basetype.GetMethods(bf);
                    foreach (MethodInfo method_info in methods)
                    {
                        if (method_info.ToString() == mi.ToString())
                        {
                            method = method_info;
                            break;
                        }
                    }
                }
                finally
                {
                    // The finally block runs on both paths. A constructor's name finds no method
                    // and generic methods are refused, so both give false.
                    if (method != null && ! method.IsGenericMethod)
                        result = true; // and add the method to the list (do not add a constructor which is not a MethodInfo)
                }
            }
            return result;
        }
    } // class NDGUtils
}
