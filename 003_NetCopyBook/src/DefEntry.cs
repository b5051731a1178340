/*
 * Holds the parts of one stored-object definition and writes them out as copy book text. A
 * StoredObjectInfo keeps a type and a list of DefEntry objects. MarkDuplicates flags names already
 * seen in a shared list, and WriteToFile writes a definition header followed by each entry. Each
 * DefEntry subclass writes its own form through the base WriteLine helpers, which turn every line
 * of a duplicate into a comment line and surround it with marker lines.
 * CopyBook.GetExistingMembers reads these headers and markers back when appending.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace NetCopyBook
{
    public class StoredObjectInfo
    {
        /// <summary>
        /// Set for an enum already in the file; WriteToFile then writes nothing.
        /// </summary>
        private bool IsDuplicate;
        private bool Prop_DeclaredOnly = true; 
        private List<DefEntry> Prop_DefFileEntries;
        private List<String> Prop_SelectedMembers;
        private Type Prop_Type;

        public Boolean DeclaredOnly { get { return Prop_DeclaredOnly; } }
        public List<DefEntry> DefFileEntries { get { return Prop_DefFileEntries; } }
        public List<string> SelectedMembers { get { return Prop_SelectedMembers; } }
        public Type Type { get { return Prop_Type; } }

        public StoredObjectInfo(Type newType, List<string> newMemberList, bool DeclOnly)
        {
            Prop_Type = newType;
            Prop_SelectedMembers = newMemberList;
            Prop_DeclaredOnly = DeclOnly;
            Prop_DefFileEntries = new List<DefEntry>();
        }

        public void AddDefEntry(DefEntry newDefEntry)
        {
            Prop_DefFileEntries.Add(newDefEntry);
        }

        /// <summary>
        /// ExistingMembers is shared and grows, because each name not yet present is added. A later
        /// entry with the same Name, even one in this same list, is therefore flagged too. A
        /// non-enum type is checked entry by entry, while an enum is checked only by its type Name
        /// and flagged as a whole.
        /// </summary>
        public void MarkDuplicates(List<String> ExistingMembers)
        {
            // enums first need to be handled as the entire definition is a duplicate
            // or not, method/fields/ promps merge the definition
            if (! Prop_Type.IsEnum)
            {
               foreach (DefEntry thisDefEntry in Prop_DefFileEntries)
               {
                  if (ExistingMembers.Contains(thisDefEntry.Name))
                        thisDefEntry.IsDuplicate = true;
                  else
                        ExistingMembers.Add(thisDefEntry.Name);
               }
               return;
            }

            if (ExistingMembers.Contains(Prop_Type.Name))
            {
               this.IsDuplicate = true;
               return;
            }

            ExistingMembers.Add(Prop_Type.Name);
        }  // end of  MarkDuplicates

        // Override the ToString() method
        public override String ToString()
        {
            // Returns '-empty-' when no type was given, otherwise the short type name.
            if (Type == null)
                return "-empty-";
            return Prop_Type.Name;
        }

        // write a single definition to the output List
        // based on the type of definition this is used as a polymorphic behavior
        // e.g. write to file of memberdefEntry will output the data and convert
        // the values to copy book equivalents

        public void WriteToFile(TextWriter CopyBookFile)
        {
            if (IsDuplicate)
                return;
            if (!Prop_Type.IsEnum)
            {
                CopyBookFile.WriteLine();
                CopyBookFile.WriteLine("      */=============================================================");
                CopyBookFile.WriteLine("      * Definitions for " + Prop_Type.Name);

                CopyBookFile.WriteLine( "      * (" + Prop_Type.FullName + ")");
                CopyBookFile.WriteLine("      *==============================================================");
            } else
            {
                CopyBookFile.WriteLine();
                CopyBookFile.WriteLine("      */=============================================================");
                CopyBookFile.WriteLine("      * Enumerator: " + Prop_Type.Name);
                CopyBookFile.WriteLine("      * (" + Prop_Type.FullName + ")");
                CopyBookFile.WriteLine("      *==============================================================");
            }
            foreach (DefEntry thisEntry in Prop_DefFileEntries)
            {
                thisEntry.WriteToFile(CopyBookFile);
            }
            // Flushing after each definition pushes its text to the stream before the next
            // definition is written.
            CopyBookFile.Flush();
        }   // end of WriteToFile
    
    }   // class StoredObjectInfo

    // Generic class for storing a data entry
    public class DefEntry
    {
        /// <summary>
        /// Name is the key that MarkDuplicates compares. TypeName and TypeCode become the quoted
        /// type text and the TYPE value of the written lines.
        /// </summary>
        public String ClassName = "";
        public String Name = "";
        public String TypeName = "";
        public String TypeCode = "";
        
        /// <summary>
        /// Each subclass's WriteToFile sets this from its argument before any helper runs, because
        /// the helpers write only to this field.
        /// </summary>
        protected TextWriter OutFile;
        protected Boolean Prop_IsDuplicate;

        public virtual bool IsDuplicate
        {
            get { return Prop_IsDuplicate; }
            set { Prop_IsDuplicate = value; }
        }

        public virtual void WriteToFile(TextWriter CopyBookFile)
        {
        }

        protected void WriteCommentHeader()
        {
            OutFile.WriteLine("      */--------------------------------------------------------------");
            OutFile.WriteLine("      * This member is already in the file");
        }

        protected void WriteCommentEnd()
        {
             OutFile.WriteLine("      *---------------------------------------------------------------");
        }

        // Write with a possible comment added for duplicates
        protected void WriteLine()
        {
            // For a duplicate, the blank line becomes a bare '*' comment line.
            if (!IsDuplicate)
            {
                OutFile.WriteLine();
                return;
            }
            OutFile.WriteLine("      *");
        }

        protected void WriteLine(string text)
        {
            if (!IsDuplicate)
            {
                OutFile.WriteLine(text);
                return;
            }
            OutFile.WriteLine(text.Substring(0, 6) + "*" + text.Substring(6));
        }
    }   // Base def entry class

    // subclass for enumerator entry
    public class EnumDefEntry : DefEntry
    {
        public String EnumValueStr = "";

        /// <summary>
        /// Lines are kept within column 72. For Name 'Red' and value '1', valstr is 20 characters,
        /// and 20 + 1 &lt; 72, so the value is left-padded to 52 and ends in column 72. If only the
        /// value fails to fit, it goes on a line of its own ending at column 72. If valstr itself
        /// reaches column 72, it is cut there and continues on a line with '-' in column 7.
        /// </summary>
        public override void WriteToFile(TextWriter CopyBookFile)
        {
            OutFile = CopyBookFile;

            if (IsDuplicate == true)
                WriteCommentHeader();
            WriteLine("      * \"" + TypeName + " " + Name + "\"");
            WriteLine("           ENUMERATOR,");
            string valstr = "               @" + Name + ",";

            if (valstr.Length +EnumValueStr.Length < 72) 
            {
                WriteLine(valstr + EnumValueStr.PadLeft(72 - valstr.Length));
            }
            else if (valstr.Length < 72)
            {
                WriteLine(valstr);
                WriteLine(EnumValueStr.PadLeft(72));
            }
            else
            {
                WriteLine( valstr.Substring(0,72));
                valstr = "      -        "+  valstr.Substring(72);
                WriteLine( valstr + EnumValueStr.PadLeft(72 - valstr.Length));
            }

            if (IsDuplicate == true)
                WriteCommentEnd();
            WriteLine();

        }   // end of write to file
    }   // end class enumEntry

    public class FieldDefEntry : DefEntry
    {
        /// <summary>
        /// Writes the FIELD line and its RETURNING type; GetExistingMembers later takes the name
        /// after the '@' on the FIELD line.
        /// </summary>
        public override void WriteToFile(TextWriter CopyBookFile)
        {
            OutFile = CopyBookFile;

            if (IsDuplicate == true)
                WriteCommentHeader();

            WriteLine("           FIELD,  0, @" + Name);
            WriteLine("           RETURNING, \"" + TypeName +
                "\", TYPE " + TypeCode);

            if (IsDuplicate == true)
                WriteCommentEnd();

            WriteLine();
        }
    }   // class FieldEntry

    public class PropertyDefEntry : DefEntry
    {
        public bool ReadOnly;
        public bool WriteOnly;

        /// <summary>
        /// A GET block is written unless WriteOnly is set and a PUT block unless ReadOnly is set,
        /// each followed by a blank line. With both flags set, only the class comment line is
        /// written.
        /// </summary>
        public override void WriteToFile(TextWriter CopyBookFile)
        {
            OutFile = CopyBookFile;

            if (IsDuplicate)
                WriteCommentHeader();
            WriteLine( "      * [Class: " + ClassName + "] " + Name);

            if (WriteOnly == false)
            {
                WriteLine("           PROPERTY_GET, 0, @" + Name);
                WriteLine("               RETURNING, \"" + TypeName + "\", TYPE " + TypeCode);
                WriteLine();
            }

            if (ReadOnly == false)
            {
                WriteLine("           PROPERTY_PUT, 0, @" + Name);
                WriteLine("               \"" + TypeName + " (Property Value)\", TYPE " + TypeCode);
                WriteLine(); // empty line after the parameter
            }

            if (IsDuplicate == true)
            {
                WriteCommentEnd();
                // Written straight to OutFile so that the blank line after a duplicate block is
                // not commented.
                OutFile.WriteLine();
            }

        }   //override
    }   //class PropertyDefEntry

    public class ParamDefEntry : DefEntry
    {
        // write the paramater entry (not used globally)
        public override void WriteToFile(TextWriter CopyBookFile)
        {
            OutFile = CopyBookFile;
            // Writes one parameter line and is called from MethodDefEntry.WriteToFile between the
            // METHOD line and RETURNING.
            WriteLine("               \"" + TypeName + "\" @" + Name + ", TYPE " + TypeCode);
        }
    }

    public class MethodDefEntry : DefEntry
    {
        public String FullName = "";

        /// <summary>
        /// Kept in the order AddParameter receives them, which is also the order they are written.
        /// </summary>
        List<ParamDefEntry> Parameters;

        public MethodDefEntry()
        {
            Parameters = new List<ParamDefEntry>();
        }

        // need to propogate duplicates to the parameters as well as the methods
        // to output them
        public override bool IsDuplicate
        {
            get { return Prop_IsDuplicate; }
            // Only parameters added before this point receive the flag; one added afterwards keeps
            // its own value.
            set {
                Prop_IsDuplicate = value;
                foreach (ParamDefEntry thisEntry in Parameters)
                {
                    thisEntry.IsDuplicate = Prop_IsDuplicate;
                }
            }
        }

        public void AddParameter(ParamDefEntry newParam)
        {
            Parameters.Add(newParam);
        }

        public override void WriteToFile(TextWriter CopyBookFile)
        {
            OutFile = CopyBookFile;

            if (IsDuplicate == true)
                WriteCommentHeader();
            WriteLine("      * [Class: " + ClassName + "] " + FullName);
            // The 24-character prefix '           METHOD, 0, "@' plus 47 name characters and the
            // closing quote makes exactly 72 columns. A longer name moves to the next line after
            // the 9-character '       "@', which fits names of up to 62 characters.
            if (Name.Length <= 47)
            {
                WriteLine("           METHOD, 0, \"@" + Name + '"');
            }
            else
            {
                WriteLine("           METHOD, 0,");
                if (Name.Length < 63)
                {
                    WriteLine( "       \"@" + Name + '"');
                }
                else
                {
                    // Still longer names are cut at column 72 and continued on lines with '-' in
                    // column 7 and a reopening quote, and the closing quote is added once the
                    // remainder is under 72. A 70-character name makes 79 characters, so 72 go on
                    // the first line and the last 7 follow the 12-character continuation prefix.
                    string tempstr;
                    tempstr = "       \"@" + Name;
                    WriteLine(tempstr.Substring(0, 72));
                    tempstr = "      -    \"" + tempstr.Substring(72);
                    do {
                        if (tempstr.Length < 72) {
                            WriteLine(tempstr + '"');
                            tempstr = "";
                        } else {
                            WriteLine(tempstr.Substring(0, 72));
                            tempstr = "      -    \"" + tempstr.Substring(72);
                        }
                    } while (tempstr.Length > 0);
                }
            }

            foreach (ParamDefEntry thisParam in Parameters)
            {
                thisParam.WriteToFile(CopyBookFile);
            }

            // RETURNING is written only when TypeName is set.
            if (TypeName != "")
            {
               WriteLine("           RETURNING \"" + TypeName + "\", TYPE " + TypeCode);
            }

            WriteLine();  // empty line after the parameter

            if (IsDuplicate == true)
            {
               WriteCommentEnd();
               OutFile.WriteLine();
            }
        }   // method
    }   // class MethodDefEntry
}
