// Stand-in for the COBOL runtime's virtual machine (class CVM), which is not part of this project.
// It runs no COBOL: Call checks that the program file can be read and prints one line about it.
using System;
using System.IO;

namespace acucobol
{
    public enum errorTypes { A_NOERROR = 0, OKAY = 0, CALL_FAILED = 1 }

    public class CVM
    {
        private string commandLine = "";

        public string LastErrorMsg = "";

        public bool Initialize(string commandLine)
        {
            this.commandLine = commandLine;
            return true;
        }

        public errorTypes Call(string program, ref object[] parameters, ref byte[] data, object reserved, ref int exitCode)
        {
            long size;
            try
            {
                size = File.ReadAllBytes(program).Length;
            }
            catch (Exception e)
            {
                LastErrorMsg = "Cannot read program " + program + ": " + e.Message;
                return errorTypes.CALL_FAILED;
            }
            Console.WriteLine("CVM stand-in: program " + program + ", " + size + " bytes, command line \"" + commandLine + "\", " + (parameters == null ? 0 : parameters.Length) + " parameters");
            exitCode = 0;
            return errorTypes.OKAY;
        }

        public void ShutDown(int exitCode)
        {
        }
    }
}
