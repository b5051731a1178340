/*
 * Writes copy book files that describe .NET types, and hands the text for each type or stored
 * object to GenCopyBook or GenStObjCopyBook. CreateCopyBook writes an assembly header and then one
 * block for each entry of AllTypeData. CreateStoredObjectCopyBook either creates the file anew
 * with a header or, in append mode, first scans the existing file with GetExistingMembers so the
 * generator knows which names are already present. Both methods return 0 on success and 1 on
 * failure, and leave the reason in LastErrorMessage for GetLastErrorMessage to return. After each
 * generator call the generator's ErrorDescription is checked, and the first non-empty one ends the
 * run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace NetCopyBook
{
    /// <summary>
    /// AutoDual exposes this class's public members to COM clients through a dual interface.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class CopyBook
    {
        /// <summary>
        /// These three options are copied onto the GenCopyBook that CreateCopyBook builds;
        /// CreateStoredObjectCopyBook does not read them.
        /// </summary>
        public bool DebugDLL = false;
        public bool KeepEventFile = false;
        public string ILASMExecutable = "ILASM.EXE";
     
        /// <summary>
        /// Set on every failure path of both Create methods and never cleared on success, so it
        /// holds the most recent failure.
        /// </summary>
        string LastErrorMessage;
        StringBuilder ErrMsgBuilder;

        /// <summary>
        /// AllTypeData maps each type name to its selected member names, and each pair is passed
        /// with DeclOnly to TypesToCopyBook in the dictionary's enumeration order. The file is
        /// truncated up front, so a failure partway leaves the header and the types before it in
        /// the file.
        /// </summary>
        public int CreateCopyBook(Assembly CopyBookAssembly, string CopyBookFilePath, 
                                                        Dictionary<string, List<string>> AllTypeData, bool DeclOnly)
        {
            FileStream OutFileStream;
            TextWriter CopyBookFile;

            // The generator options are copied here, before any type is written, so changing the
            // public fields during a run has no effect on it.
            GenCopyBook generator = new GenCopyBook(CopyBookAssembly);
            generator.DebugEventDLL = DebugDLL;
            generator.ILASMExecutable = ILASMExecutable;
            generator.KeepEventILSource = KeepEventFile;
            int len, pos;

            try
            {
                // FileMode.Create truncates an existing file. Access denial gets a longer message
                // that names the path, and any other exception is reported with its own message
                // when it has one.
                OutFileStream = new FileStream(CopyBookFilePath, System.IO.FileMode.Create);
                CopyBookFile = new StreamWriter(OutFileStream);
            }
            catch (UnauthorizedAccessException)
            {
                ErrMsgBuilder = new StringBuilder(256);
                ErrMsgBuilder.Append("CopyBook File Create Error: Access Denied~");
                ErrMsgBuilder.AppendLine("You do not have permission to create the file:");
                ErrMsgBuilder.AppendLine(CopyBookFilePath);
                ErrMsgBuilder.Append("Select another directory or run NETDefGen as Administrator.");
                LastErrorMessage = ErrMsgBuilder.ToString();
                return 1;
            }
            catch (Exception e)
            {
                LastErrorMessage = "CopyBook File Create Error";
                if (e.Message.Length > 0)
                    LastErrorMessage += ": " + e.Message;
                return 1;
            }

            CopyBookFile.WriteLine("      *  ACUCOBOL-GT Version " +
                System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString().Substring(0, 5) +
                " .NET Copy Book - Generated On " + System.DateTime.Now.ToString() + "\r\n");
            CopyBookFile.WriteLine("           OBJECT @ASSEMBLY");

            len = 0;
            pos = CopyBookAssembly.FullName.IndexOf(",");
            CopyBookFile.WriteLine("           NAME    \"@" + CopyBookAssembly.FullName.Substring(len, pos) + "\"");

            len = CopyBookAssembly.FullName.IndexOf("Version=") + 8;
            pos = CopyBookAssembly.FullName.IndexOf(",", len) - len;
            CopyBookFile.WriteLine("           VERSION \"" + CopyBookAssembly.FullName.Substring(len, pos) + "\"");

            len = CopyBookAssembly.FullName.IndexOf("Culture=") + 8;
            pos = CopyBookAssembly.FullName.IndexOf(",", len) - len;
            CopyBookFile.WriteLine("           CULTURE \"" + CopyBookAssembly.FullName.Substring(len, pos) + "\"");

            // PublicKeyToken is the last part of FullName, so its value runs to the end of the
            // string rather than to a comma; 15 is the length of 'PublicKeyToken='.
            len = CopyBookAssembly.FullName.IndexOf("PublicKeyToken=") + 15;
            pos = CopyBookAssembly.FullName.Length - len;
            CopyBookFile.WriteLine("           STRONG  \"" + CopyBookAssembly.FullName.Substring(len, pos) + "\"\r\n");

            // Loop thru the types and write the copy book data to the file
            foreach (KeyValuePair<string, List<string>> TypeData in AllTypeData)
            {
                // The writer is passed by ref, so the generator writes into this same open file.
                generator.TypesToCopyBook(ref CopyBookFile, CopyBookFilePath, TypeData, DeclOnly);
                // The writer is closed before its stream so its buffered text reaches the file,
                // which then keeps every type written before the failing one.
                if (generator.ErrorDescription.Length > 0)
                {
                    LastErrorMessage = generator.ErrorDescription.ToString();
                    CopyBookFile.Close();
                    OutFileStream.Close();
                    return 1;
                }
            }

            CopyBookFile.Close();
            OutFileStream.Close();
            return 0;
        }

        // Create a NETOBJECT copy book
        public int CreateStoredObjectCopyBook(string CopyBookFilePath, 
                                              Dictionary<string, StoredObjectInfo> StoredObjects, bool Append)
        {
            // Filled only in append mode, from the names already in the file, and then given to
            // the GenStObjCopyBook constructor.
            List<string> ExistingMembers = new List<string>();
            FileStream OutFileStream;
            TextWriter CopyBookFile;
            GenStObjCopyBook generator;

            // With Append the file is read once and then reopened for appending, so OutFileStream
            // holds two different streams in turn.
            if (Append == false)
            {
                try
                {
                    OutFileStream = new FileStream(CopyBookFilePath, System.IO.FileMode.Create);
                    CopyBookFile = new StreamWriter(OutFileStream);
                }
                catch (UnauthorizedAccessException)
                {
                    ErrMsgBuilder = new StringBuilder(256);
                    ErrMsgBuilder.Append("CopyBook File Overwrite Error: Access Denied~");
                    ErrMsgBuilder.AppendLine("You do not have permission to overwrite the file:");
                    ErrMsgBuilder.AppendLine(CopyBookFilePath);
                    ErrMsgBuilder.Append("Run NETDefGen as Administrator.");
                    LastErrorMessage = ErrMsgBuilder.ToString();
                    return 1;
                }
                catch (Exception e)
                {
                    LastErrorMessage = "NETOBJECT CopyBook File Overwrite Error";
                    if (e.Message.Length > 0)
                        LastErrorMessage += ": " + e.Message;
                    return 1;
                }

                generator = new GenStObjCopyBook();
                generator.WriteHeaderToCopyBook(ref CopyBookFile);
            }
            else
            {
                TextReader CopyFileIn;

                try
                {
                    OutFileStream = new FileStream(CopyBookFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                    CopyFileIn = new StreamReader(OutFileStream);
                }
                catch (UnauthorizedAccessException)
                {
                    ErrMsgBuilder = new StringBuilder(256);
                    ErrMsgBuilder.Append("CopyBook File Read Error: Access Denied~");
                    ErrMsgBuilder.AppendLine("You do not have permission to read the file:");
                    ErrMsgBuilder.AppendLine(CopyBookFilePath);
                    ErrMsgBuilder.Append("Run NETDefGen as Administrator.");
                    LastErrorMessage = ErrMsgBuilder.ToString();
                    return 1;
                }
                catch (Exception e)
                {
                    LastErrorMessage = "NETOBJECT CopyBook File Read Error";
                    if (e.Message.Length > 0)
                        LastErrorMessage += ": " + e.Message;
                    return 1;
                }

                // First read the existing members
                GetExistingMembers(CopyFileIn, ExistingMembers);
                // The reader is closed before the file is reopened in Append mode, so the two
                // opens never overlap.
                CopyFileIn.Close();

                try
                {
                    OutFileStream = new FileStream(CopyBookFilePath, System.IO.FileMode.Append);
                    CopyBookFile = new StreamWriter(OutFileStream);
                }
                catch (UnauthorizedAccessException)
                {
                    ErrMsgBuilder = new StringBuilder(256);
                    ErrMsgBuilder.Append("CopyBook File Append Error: Access Denied~");
                    ErrMsgBuilder.AppendLine("You do not have permission to append the file:");
                    ErrMsgBuilder.AppendLine(CopyBookFilePath);
                    ErrMsgBuilder.Append("Run NETDefGen as Administrator.");
                    LastErrorMessage = ErrMsgBuilder.ToString();
                    return 1;
                }
                catch (Exception e)
                {
                    LastErrorMessage = "NETOBJECT CopyBook File Append Error";
                    if (e.Message.Length > 0)
                        LastErrorMessage += ": " + e.Message;
                    return 1;
                }

                generator = new GenStObjCopyBook(ExistingMembers);
            }

            // Loop thru the types and write the copy book data to the file
            foreach (KeyValuePair<string, StoredObjectInfo> EachStoredObj in StoredObjects)
            {
                // Stored objects are written in the dictionary's enumeration order, and the first
                // error stops the loop as in CreateCopyBook.
                generator.StoredObjToCopyBook(ref CopyBookFile, EachStoredObj.Value);
                if (generator.ErrorDescription.Length > 0)
                {
                    LastErrorMessage = generator.ErrorDescription.ToString();
                    CopyBookFile.Close();
                    OutFileStream.Close();
                    return 1;
                }
            }

            CopyBookFile.Close();
            OutFileStream.Close();
            return 0;
        }  // CreateStoredObjectCopyBook

        /// <summary>
        /// Holds the last failure; it stays null if nothing has failed.
        /// </summary>
        public string GetLastErrorMessage()
        {
            // A later successful call does not reset this, so after a failure followed by a
            // success it still returns the earlier message.
            return LastErrorMessage;
        }
       
        /// <summary>
        /// Scanner states: before the first definition, looking for members, inside a
        /// duplicate-member comment block, and inside an enumerator definition.
        /// </summary>
        enum ReadStates {rsStart, rsSeekMember, rsSkipComment, rsSkipEnum};

        private void GetExistingMembers(TextReader CopyFileIn, List<string> EMList)
        {
            string TextLine;
            ReadStates State = ReadStates.rsStart;
            int namepos, nlen;
            string MemberName;
            
            while ((TextLine = CopyFileIn.ReadLine()) != null)
            {
                switch (State)
                {
                    case ReadStates.rsStart:
                        if (TextLine.Contains("*/==============================="))
                            State = ReadStates.rsSeekMember;
                        break;
                    case ReadStates.rsSkipComment:
                        if (TextLine.Contains("*--------------------------------"))
                            State = ReadStates.rsSeekMember;
                        break;
                    // The values inside an enumerator are not collected because the enum counts as
                    // one name. Scanning resumes at the next definition header or comment block.
                    case ReadStates.rsSkipEnum:
                        if (TextLine.Contains("*/==============================="))
                            State = ReadStates.rsSeekMember;
                        else if (TextLine.Contains("*/-------------------------------"))
                            State = ReadStates.rsSkipComment;
                        break;
                    case ReadStates.rsSeekMember:
                        if (TextLine.Contains("*/-------------------------------"))
                        {
                            State = ReadStates.rsSkipComment;
                            break;
                        }
                        // For '      * Enumerator: Color' the trimmed text after the colon gives
                        // 'Color'.
                        if (TextLine.Contains("* Enumerator:"))
                        {
                            namepos = TextLine.IndexOf(":") + 1;
                            MemberName = TextLine.Substring(namepos).Trim();
                            if (! EMList.Contains(MemberName))
                                EMList.Add(MemberName);
                            State = ReadStates.rsSkipEnum;
                            break;
                        }
                        // A line such as '           METHOD, 0, "@Open"' yields the text between
                        // the '@' and the last quote, which is 'Open'.
                        if (TextLine.Contains("METHOD,"))
                        {
                            namepos = TextLine.IndexOf("@") + 1;
                            nlen = TextLine.LastIndexOf("\"") - namepos;
                            MemberName = TextLine.Substring(namepos, nlen);
                            if (! EMList.Contains(MemberName))
                                EMList.Add(MemberName.Trim());
                            break;
                        }
                        // Property and field lines end with the name, so everything after the '@'
                        // is taken; '           PROPERTY_GET, 0, @Count' gives 'Count'. A property
                        // with both accessors matches twice, and the Contains check drops the
                        // second match.
                        if (TextLine.Contains("PROPERTY_") || TextLine.Contains("FIELD,"))
                        {
                            namepos = TextLine.IndexOf("@") + 1;
                            MemberName = TextLine.Substring(namepos);
                            if (! EMList.Contains(MemberName))
                                EMList.Add(MemberName.Trim());
                            break;
                        }
                        break;
				}
            }
        }
    }  // NetCopyBook class
}
