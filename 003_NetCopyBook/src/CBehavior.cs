/*
 * Reads behavior settings from NetCopyFile.ini, an XML file in the directory of the running
 * executable. The constructor locates that directory through the Win32 GetModuleFileName call and
 * walks the XML nodes. It keeps the EventSource and Debug element text in upper case. A missing
 * file leaves every setting empty, and a read failure is stored in lastErrorMsg instead of being
 * thrown.
 */
using System;
using System.IO;
using System.Xml;
using System.Runtime.InteropServices; // DLL support

namespace NetCopyBook
{
	/// <summary>
	/// Summary description for CBehavior.
	/// </summary>
	public class CBehavior
	{
		private XmlTextReader rdr = null;

		/// <summary>
		/// A handle of 0 asks Windows for the path of the current process's own executable file.
		/// </summary>
		[DllImport("Kernel32.dll", CharSet=CharSet.Ansi, EntryPoint="GetModuleFileName")]
		unsafe private extern static Int32 GetModuleFileName(
			UInt32 handle,
			char *lpName,
			UInt32 size);


		public string	filePath = "";
		public string	lastTag = "";	// name of matching tag
		public string	EventSource = ""; // program name for Windows EventLog
		public string	Debug = "";		// Enable debug
		public string	lastErrorMsg = "";		// last error message returned 
		public string	moduleFilePath = "";	// directory where module is located

		public CBehavior()
		{
			GetModulePath();
			// GetModulePath stores the directory without a trailing backslash, so one is added
			// before the file name.
			this.moduleFilePath += "\\NetCopyFile.ini";
			if (!File.Exists(this.moduleFilePath))
			{
				return;		
			}
	
			this.rdr = new XmlTextReader( moduleFilePath );
			// A null resolver means external resources such as a DTD are not fetched while the
			// file is read.
			this.rdr.XmlResolver = null;
			try
			{
				while( this.rdr.Read() )
				{
					switch( this.rdr.NodeType )
					{
						case XmlNodeType.Element: // The node is an element.
							this.lastTag = rdr.Name;
							break;
						// Text is credited to the element that opened most recently, and only
						// EventSource and Debug values are kept.
						case XmlNodeType.Text:					
							if (this.lastTag == "EventSource")
							{
								this.EventSource = this.rdr.Value;
								if (this.EventSource.Length > 0) {
									this.EventSource = this.EventSource.ToUpper();
								}
							}
							else if (this.lastTag == "Debug")
							{
								this.Debug = this.rdr.Value;
								if (this.Debug.Length > 0) {
									this.Debug = this.Debug.ToUpper();
								}
							}
							break;
					}
				} // End of while....
				if (this.rdr != null)
				{
					this.rdr.Close();
				}
			}
			catch (Exception ex )
			{
				this.rdr.Close();
				// The inner exception's message is preferred. The outer message and then a fixed
				// text are the fallbacks when a message is empty.
				Exception	ex2 = ex.InnerException;
				if (ex2 != null)
					if(ex2.Message.Length > 0)
						lastErrorMsg = ex2.Message;
					else
					{
						if ( ex.Message.Length > 0 )
							lastErrorMsg = ex.Message;
						else
							lastErrorMsg = "XmlTextReader Failed "+"NetCopyFile.ini";
					}
				else
				{
					if ( ex.Message.Length > 0 )
						lastErrorMsg = ex.Message;
					else
						lastErrorMsg = "XmlTextReader Failed "+"NetCopyFile.ini";
				}
			}
		}

		unsafe private void GetModulePath()
		{
			sbyte []sModName = new sbyte[256];
			int iLen;
			fixed(sbyte *lsModName = &sModName[0])
			{
				string sName;
				uint sHandle = 0;
				uint iSize = 256;
				GetModuleFileName(sHandle, (char *)lsModName, iSize);
				sName = new string(lsModName);
				// Cutting at the last backslash keeps only the directory, so C:\App\run.exe
				// becomes C:\App. With no backslash the whole name is kept.
				iLen = sName.LastIndexOf(@"\");
				if (iLen != -1)
					this.moduleFilePath = sName.Substring(0, iLen);
				else 
					this.moduleFilePath = sName;
			}
		}
	}
}

public enum enumBehavior : uint
{
	DEBUG = 1,
	KEEP_SOURCE = 2,
}
