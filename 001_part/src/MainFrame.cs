/*
 * Runs an embedded resource through an acucobol.CVM, driven by the command line. Main sorts the
 * arguments into typed values, which become the parameter array, and untyped words, which are
 * joined into the string given to Initialize. It then copies the manifest resource "AcuNet" into a
 * temporary .acu file, initializes the CVM, calls that file with the typed values, shuts the CVM
 * down and deletes the file. With -flds, the values left in the parameter array after the call are
 * printed.
 */
using System;
using System.IO;
using System.Text;
using System.CodeDom.Compiler;
using System.Reflection;

public class MainFrame {
      public static void Main(String[] args) {
          acucobol.CVM cvm;
          byte[] b = new Byte[8192];
          Stream str;
          const int MAX_PARMS = 50;
          object[] parms = new object[MAX_PARMS];
          byte[] lfld = null;
          object[] lflds = null;
          // Index of the last typed value stored in parms, so -1 means none yet.
          int rx = -1;
          int bytesRead = 1;
          acucobol.errorTypes status;
          string em = "";
          StringBuilder args2 = new StringBuilder(256);
          int exitCode = 0;
          bool dumpLflds = false;
          int i = 0;
          bool A_Init;

          if (args != null && args.Length > 0) {
             rx = -1;
             foreach(String ar in args) {
                if (ar == "-flds") {
                   dumpLflds = true;
                   continue;
                }

                // Each typed prefix needs at least one character after the colon: "-int:" alone
                // has length 5, fails the test and falls through to the untyped string. Convert
                // throws on text that does not parse, such as "-int:abc".
                if ((ar.Length > 5) && (ar.Substring(0,5) == "-int:")) {
                   // Pre-incrementing puts the first typed value in slot 0, and parms holds at
                   // most MAX_PARMS typed values.
                   parms[++rx] = Convert.ToInt32(ar.Substring(5));
                   continue;
                }

                if ((ar.Length > 8) && (ar.Substring(0,8) == "-string:")) {
                   parms[++rx] = ar.Substring(8);
                   continue;
                }

                if ((ar.Length > 6) && (ar.Substring(0,6) == "-uint:")) {
                   parms[++rx] = Convert.ToUInt32(ar.Substring(6));
                   continue;
                }

                if ((ar.Length > 7) && (ar.Substring(0,7) == "-short:")) {
                   parms[++rx] = Convert.ToInt16(ar.Substring(7));
                   continue;
                }

                if ((ar.Length > 8) && (ar.Substring(0,8) == "-ushort:")) {
                   parms[++rx] = Convert.ToUInt16(ar.Substring(8));
                   continue;
                }

                if ((ar.Length > 7) && (ar.Substring(0,7) == "-float:")) {
                   parms[++rx] = Convert.ToSingle(ar.Substring(7));
                   continue;
                }

                if ((ar.Length > 8) && (ar.Substring(0,8) == "-double:")) {
                   parms[++rx] = Convert.ToDouble(ar.Substring(8));
                   continue;
                }

                if ((ar.Length > 6) && (ar.Substring(0,6) == "-long:")) {
                   parms[++rx] = Convert.ToInt64(ar.Substring(6));
                   continue;
                }

                if ((ar.Length > 7) && (ar.Substring(0,7) == "-ulong:")) {
                   parms[++rx] = Convert.ToUInt64(ar.Substring(7));
                   continue;
                }

                if ((ar.Length > 6) && (ar.Substring(0,6) == "-byte:")) {
                   parms[++rx] = Convert.ToByte(ar.Substring(6));
                   continue;
                }

                // Untyped options are separated by one space.
                if (args2.Length > 0)
                   args2.Append(' ');
                args2.Append(ar);

             }

             if (rx > -1) {
          	   // Turns rx from a last index into a count: with three typed options rx is 2, so
          	   // lflds gets 3 slots and rx becomes 3. With no typed option, lflds stays null and
          	   // rx stays -1.
          	   lflds = new object[++rx];
          	   for(i=0; i<rx; i++)
      	         lflds[i] = parms[i];
             }

          }

          string cmd = args2.ToString();

          cvm = new acucobol.CVM();

          if (cvm == null) {
    	      Console.WriteLine("wrunnet.acucobol failed to instantiate");
    	      return;
          }

          Assembly asm = Assembly.GetExecutingAssembly();
          str = asm.GetManifestResourceStream("AcuNet");
          TempFileCollection gen = new TempFileCollection();
          // keepFile is true, so the collection leaves the file in place and the code deletes it
          // itself.
          String tmpDLL = gen.AddExtension("acu", true);
          // CreateNew throws if a file already exists at that path instead of overwriting it.
          FileStream fs = new FileStream(tmpDLL, FileMode.CreateNew);
          BinaryWriter bw = new BinaryWriter(fs);

          // bytesRead starts at 1 so the loop runs once; a Read returning 0 marks the end of the
          // resource.
          while (bytesRead > 0) {
            try {
             bytesRead = str.Read(b, 0, b.Length);
             if (bytesRead > 0)
               bw.Write(b, 0, bytesRead);
          } catch(Exception ex) {
              // The message shown prefers the inner exception's text, then the outer one's, then a
              // fixed text, skipping any that are empty.
              Exception e2 = ex.InnerException;
              if (e2 != null && e2.Message.Length > 0) {
                 em = e2.Message;
              } else {
                if (ex.Message.Length > 0) {
                   em = ex.Message;
                } else {
                  em = "AcuNet Resource Read Error";
                }
      	      }
      	      Console.WriteLine(em);
              bw.Close();
              fs.Close();
      	      return;
          }
         }

         // Closing here flushes the whole resource to disk before Call is given the file's path.
         bw.Close();
         fs.Close();

         A_Init = cvm.Initialize(cmd);

         if (!A_Init) {
    	      Console.WriteLine(cvm.LastErrorMsg);
    	      Console.WriteLine("Initialization failed");
    	      File.Delete(tmpDLL);
    	      return;
         }

         // lflds is passed by ref, so whatever it holds after the call is what -flds prints.
         status = cvm.Call(tmpDLL, ref lflds, ref lfld, null, ref exitCode);

         if (status != acucobol.errorTypes.A_NOERROR) {
             Console.WriteLine(cvm.LastErrorMsg);
         }

         // ShutDown runs whether or not Call reported an error.
         cvm.ShutDown(0);

         File.Delete(tmpDLL);

         // Since rx is a count here, nothing is printed when no typed option was given.
         if (rx > 0 && dumpLflds == true) {
            for(i=0; i<rx; i++)
               Console.WriteLine(lflds[i]);
         }

      }
}
