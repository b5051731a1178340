using System;
using System.IO;
using System.Reflection;
using System.CodeDom.Compiler;

// The AcuCVM class is in the acucobol namespace. You need this to access the class.
using acucobol;

public class MainFrame
{

	public static void Main (string[] args)
	{

		Stream acustream;
		object[]	stacker = null;
		int	procParams = -1;
		bool	exitProc;
		bool	flds = false;
		// Room for 50 typed parameters; a 51st overflows the array.
		object[] pparams = new object[50];
		System.Text.StringBuilder appCommandLine = new System.Text.StringBuilder(256);
		string commandline;
		errorTypes errortype;
		int	i = 0;
		byte[] acustreambuffer = new byte[8192];

		// Path and filename for the extracted a.out
		TempFileCollection tfc = new TempFileCollection();
		// Passing true marks the file for deletion when the collection is cleaned up; it is also
		// deleted by name after the call.
		String outname = tfc.AddExtension("acu", true);

		int	bytesRead = 1;

		string exceptionMessage = "";

		acucobol.CVM cvm;

		byte[] tbit = null;
		int exitCode = 0;

		if (args != null && args.Length > 0) {

		        // -1 means no typed parameter yet; each typed argument bumps it before it is used
		        // as an index.
		        procParams = -1;
		        foreach (string arg in args) {
		                if (arg == "-flds") {
                                        flds = true;
		                } else if ((arg.Length > 5) && (arg.Substring (0, 5) == "-int:")) {
		                        procParams++;
		                        // A malformed number throws here and ends the program before the
		                        // runtime is started.
		                        pparams [procParams] = System.Convert.ToInt32 (arg.Substring (5));

		                } else if ((arg.Length > 8) && (arg.Substring (0, 8) == "-string:")) {
		                        procParams++;
		                        pparams [procParams] = arg.Substring (8);

		                } else if ((arg.Length > 6) && (arg.Substring (0, 6) == "-uint:")) {
		                        procParams++;
		                        pparams [procParams] = System.Convert.ToUInt32 (arg.Substring (6));

		                } else if ((arg.Length > 7) && (arg.Substring (0, 7) == "-short:")) {
		                        procParams++;
		                        pparams [procParams] = System.Convert.ToInt16 (arg.Substring (7));

		                } else if ((arg.Length > 8) && (arg.Substring (0, 8) == "-ushort:")) {
		                        procParams++;
		                        pparams [procParams] = System.Convert.ToUInt16 (arg.Substring (8));

		                } else if ((arg.Length > 7) && (arg.Substring (0, 7) == "-float:")) {
		                        procParams++;
		                        pparams [procParams] = System.Convert.ToSingle (arg.Substring (7));

		                } else if ((arg.Length > 8) && (arg.Substring (0, 8) == "-double:")) {
		                        procParams++;
		                        pparams [procParams] = System.Convert.ToDouble (arg.Substring (8));

		                } else if ((arg.Length > 6) && (arg.Substring (0, 6) == "-long:")) {
		                        procParams++;
		                        pparams [procParams] = System.Convert.ToInt64 (arg.Substring (6));

		                } else if ((arg.Length > 7) && (arg.Substring (0, 7) == "-ulong:")) {
		                        procParams++;
		                        pparams [procParams] = System.Convert.ToUInt64 (arg.Substring (7));

		                } else if ((arg.Length > 6) && (arg.Substring (0, 6) == "-byte:")) {
		                        procParams++;
		                        pparams [procParams] = System.Convert.ToByte (arg.Substring (6));

		                } else {
		                        // Untyped arguments are separated by one space.
		                        if (appCommandLine.Length > 0)
		                                appCommandLine.Append (' ');
		                        appCommandLine.Append (arg);
		                }

		        }

		}

		if (procParams > -1) {
		        // procParams held the index of the last filled slot; adding one turns it into a
		        // count, so three typed arguments give an index of 2 and an array of 3.
		        procParams++;
		        stacker = new object [procParams];
		        i = 0;
		        while (i < procParams) {
		                stacker [i] = pparams [i];
		                i++;
		        }
		}

		// convert the stringbuilder object to a normal string object. The
		// AcuCVM.Initialize() method requires a string type object.
		commandline = appCommandLine.ToString ();

		// Create an instance of the AcuCVM class called cvm.
		cvm = new acucobol.CVM();

		// verify that an AcuCVM object was created. If for some reason the
		// AcuCVM object was not created, write and error message. There
		// should always be an AcuCVM object created.
		if (cvm == null) {
			Console.WriteLine ("wrunnet.acucobol failed to instantiate");
			return;
		}

		Assembly asm = Assembly.GetExecutingAssembly ();
		// The COBOL object must be embedded under the resource name "AcuNet", or this returns null
		// and the read below fails.
		acustream = asm.GetManifestResourceStream ("AcuNet");

		// Setup a writer for the file that will be saved to the temp directory.
		FileStream fs_out = new FileStream(outname, FileMode.Create);
		BinaryWriter bw_out = new BinaryWriter(fs_out);

		// Starts at 1 only so the loop runs once; each read of up to 8192 bytes resets it.
		while (bytesRead > 0) {
			try {
				bytesRead = acustream.Read (acustreambuffer, 0, acustreambuffer.Length);
				if (bytesRead > 0) {
					// Only the bytes read on this pass are written; the final read returns 0,
					// which ends the loop.
					bw_out.Write (acustreambuffer, 0, bytesRead);
				} 
			}

			catch (Exception e) {
				Exception inner = e.InnerException;
				if (inner != null && inner.Message.Length > 0) {
					exceptionMessage = inner.Message;
				}
				else if (e.Message.Length > 0) {
					exceptionMessage = e.Message;
				}
				else {
					exceptionMessage = "AcuNet Resource Read Error";
				}

				Console.WriteLine (exceptionMessage);
				// Closes the partial file before returning; the temp file itself is left on disk.
				bw_out.Close ();
				fs_out.Close ();
				return;
				
			}
		}
			
		// write the resource file.
		bw_out.Close ();
		// The file must be closed before the runtime loads it by name.
		fs_out.Close ();

		// Now call the Initialize() method for the AcuCVM object 
		// passing in the command line as the parameter.
		exitProc = cvm.Initialize (commandline);

		// If the initialize method returned false, write out the
		// AcuVM.LastErrorMsg string. This should give the user the
		// reason for the error because the Initialize() method failed.
		if (exitProc == false) {
			Console.WriteLine (cvm.LastErrorMsg);
			Console.WriteLine ("Initialization failed");
			File.Delete (outname);
		}
		else {
			// Now make the actual call to the program, using
			// the cvm.Call function. The first argument is the
			// name of the extracted cobol program to call.
			errortype = cvm.Call (outname, ref stacker, ref tbit, null, ref exitCode);

			// If the call type is acucobol.errorTypes.OKAY, 
			// the call executed properly. Otherwise something
			// failed. Note the returned value, and the LastErrorMsg
			// value to help determine the reason for the failure.
			if (errortype != acucobol.errorTypes.OKAY) {
				Console.WriteLine (cvm.LastErrorMsg);
			}

			// Shut down the run time.
			cvm.ShutDown (0);

			// The runtime is shut down first so the file is no longer in use when it is deleted.
			File.Delete (outname);

			// Here i holds how many typed parameters were copied into stacker, so zero means no
			// parameters were given.
			if (i > 0) {
		            
		                if (flds == true) {
		                        procParams = 0;
		                        while (procParams < i) {
		                                // stacker was passed by ref, so the values printed are the
		                                // ones the call left behind.
		                                Console.WriteLine (stacker [procParams]);
		                                procParams++;
		                        }
		                }
		            
			}
		}

	}

}
