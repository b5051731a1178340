/*
 * Loads a .NET assembly from a file and hands out the full names of its types one at a time to a
 * COM client. GetNameSpaceClasses must succeed first: it resolves the path, loads the assembly,
 * stores its types and resets the cursor that GetNextNameSpace advances. Failures return -1 and
 * keep their text for GetLastErrorMessage.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices; // DLL support

namespace netcopybook
{
	[ClassInterface( ClassInterfaceType.AutoDual)]
	public class GetNames
	{
		private Assembly assy;
		private string lastErrorMsg;
		private System.Type[] typeEnum;
		private int nextType;		// index of current type
		private int totalType;		// Total number of types returned

		public GetNames()
		{
		}
	
		public int GetNameSpaceClasses(ref string AssemblyFilePath,bool fromCache)
		{			

			string	dirName = AssemblyFilePath;
			if (fromCache)
			{
				DirectoryInfo di = new DirectoryInfo(dirName);
				if (!di.Exists)
				{
					this.lastErrorMsg = "Cache folder not found: " + dirName;
					return -1;
				}
				// With fromCache, the first listed subdirectory whose name starts with a digit is
				// chosen. The first file in it whose name contains .dll or .exe is then appended.
				// With no such directory, the cache folder itself goes to LoadFrom, which fails.
				DirectoryInfo[] lstDir = di.GetDirectories();					

				foreach (DirectoryInfo localDir in lstDir)
				{
					if (localDir.Name[0] >= '0' && localDir.Name[0] <= '9') // Check for directory starting with a digit
					{
						dirName = dirName+"\\"+localDir.Name;

						FileSystemInfo[] lstFile = localDir.GetFileSystemInfos();	

						foreach (FileSystemInfo localFile in lstFile)
						{ // Search for .dll or .exe
							string nameFile = localFile.Name;
					
							int i = nameFile.IndexOf(".dll");
							if (i <= 0)
								i = nameFile.IndexOf(".exe");
							if (i >= 0)
							{
								dirName = dirName + "\\" + nameFile;
								break;			// Once there all done...
							}					
						}	// End of DLL Files loop....
						break;
					} // End of matching directory....
				} // End of Directories loop....
			}
			try
			{
				assy = Assembly.LoadFrom( dirName );
				if (assy == null)
				{
					this.lastErrorMsg = "Assembly not found";
					return -1;
				}
				this.typeEnum = assy.GetTypes();
			}
			catch (Exception ex )
			{
				Exception	ex2 = ex.InnerException;
				if (ex2 != null)
					if(ex2.Message.Length > 0)
						lastErrorMsg = ex2.Message;
					else
					{
						if(ex.Message.Length > 0)
							lastErrorMsg = ex.Message;
						else
							lastErrorMsg = "CopyBook File Open Error";
					}
				else
					if(ex.Message.Length > 0)
						lastErrorMsg = ex.Message;
					else
						lastErrorMsg = "CopyBook File Open Error";
				return -1;
			}
			this.nextType = -1;
			this.totalType = typeEnum.Length;
			// Only on success is the caller's path replaced by the resolved one.
			AssemblyFilePath = dirName;
			return 0;
		} //============ end GetNameSpaceClasses ================	

		public string GetNextNameSpace()
		{
			string nextName;
			nextName = "";
			// With 3 types the cursor moves from -1 to 0, 1 and 2, after which an empty string
			// signals the end, as it also does before any successful load.
			if (nextType < (totalType-1) && totalType != 0)
			{
				nextType +=1;
				nextName = typeEnum[nextType].FullName;
			}
			return nextName;
		}
		public string GetLastErrorMessage()
		{
			return this.lastErrorMsg;
		}
	} // End of GetNames
}	// End of -> NetCopyBook
