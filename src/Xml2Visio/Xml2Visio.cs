/*
 * Converts an XML description into a Visio drawing. It loads the source XML, then builds a
 * MetaAuto Model from it, using the config file when one is given and exists. Next it starts a
 * hidden Visio instance with a blank document and opens the metaauto.vss stencil. It passes the
 * model, document and stencil to Processor.CreateVisioDocument and saves the result to the
 * destination path. Each stage reports progress through Trace. Any exception is logged with its
 * message and stack trace and ends the run, and the stages that come after Visio has started call
 * Quit first.
 */
using System;
using System.IO;
using System.Xml;

using Visio;
using MetaAuto;

namespace Xml2Visio
{
    public class Xml2Visio
    {
        [STAThread]
        static void Main(string[] args)
        {
            // The source and destination paths are required and the config path is optional, so
            // fewer than two arguments only prints the usage text.
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: Visio2Xml.exe sourceFile.vsd destinationFile.xml [configFile.xml]");
                return;
            }

            string sourceFile = GetFullPath(args[0]);
            string destinationFile = GetFullPath(args[1]);
            // An empty string means that no config was given, and the check before the Model is
            // built relies on that.
            string configFile = "";
            if (args.Length >= 3)
            {
                configFile = GetFullPath(args[2]);
            }

            /// <summary>
            /// Copy trace messages to standart console output.
            /// </summary>
            System.Diagnostics.TextWriterTraceListener tlListener = 
                new System.Diagnostics.TextWriterTraceListener(Console.Out);
            // The listener is registered before the first Trace call so that every progress and
            // error message reaches the console.
            System.Diagnostics.Trace.Listeners.Add(tlListener);

            /// <summary>
            /// Print info into trace file.
            /// </summary>
            System.Diagnostics.Trace.WriteLine(String.Format("Start converting\n  Source file: {0}\n  Destination file: {1}",
                sourceFile, destinationFile));

            /// <summary>
            /// Step 1. Opening source xml document.
            /// </summary>
            System.Diagnostics.Trace.Write("Start loading source xml document...");
            XmlDocument xmlDoc = new XmlDocument();
            // A load failure returns before Visio is started, so there is nothing to close.
            try
            {
                xmlDoc.Load(sourceFile);
            }
            catch (Exception excp)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("Error occured ({0})", excp.Message));
                System.Diagnostics.Trace.WriteLine(excp.ToString());
                return;
            }
            System.Diagnostics.Trace.WriteLine("OK");

            /// <summary>
            /// Step 2. Parsing xml document.
            /// </summary>
            System.Diagnostics.Trace.Write("Start parsing source document...");
            MetaAuto.Model model=null;
            // A config path that names no existing file is ignored without a message, and the
            // default Model constructor is used instead.
            if (configFile != "" && File.Exists(configFile))
            {
                model = new Model(configFile);
            }
            else
            {
                model = new MetaAuto.Model();
            }
            
            try
            {
                model.LoadXml(xmlDoc);
            }
            catch (Exception excp)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("Error occured ({0})", excp.Message));
                System.Diagnostics.Trace.WriteLine(excp.ToString());
                return;
            }
            System.Diagnostics.Trace.WriteLine("OK");

            /// <summary>
            /// Step 2.1. Create visio document.
            /// </summary>
            System.Diagnostics.Trace.Write("Creating an empty visio document...");
            Visio.Application app = null;
            Visio.Document document = null;
            Visio.Document stencil = null;
            try
            {
                /// <summary>
                /// Get the path of the generator (this code), we need path to the stencil.
                /// </summary>
                string path = System.Reflection.Assembly.GetExecutingAssembly().Location;
                // Cuts the file name off the executable's location so the stencil is looked up
                // beside it, for example C:\tools\Xml2Visio.exe gives C:\tools\metaauto.vss.
                path = path.Substring(0, path.LastIndexOf(Path.DirectorySeparatorChar));
                path = path + Path.DirectorySeparatorChar + "metaauto.vss";

                /// <summary>
                /// Create new document.
                /// </summary>
                app = new Visio.ApplicationClass();
                app.AutoLayout = true;
                // Visio stays hidden for the whole run, since only the saved file is wanted.
                app.Visible = false;
                // Passing an empty name creates a blank drawing that is not based on a template.
                document = app.Documents.Add("");
                // The stencil is opened docked, and the Processor takes its state, group and
                // connector masters from it.
                stencil = app.Documents.OpenEx(path, (short)VisOpenSaveArgs.visOpenDocked);
            }
            catch (Exception excp)
            {
                // app is null when creating the Visio application itself threw, so Quit is only
                // called on an instance that exists.
                if (app != null)
                    app.Quit();
                System.Diagnostics.Trace.WriteLine(String.Format("Error occured ({0})", excp.Message));
                System.Diagnostics.Trace.WriteLine(excp.ToString());
                return;
            }
            System.Diagnostics.Trace.WriteLine("OK");

            /// <summary>
            /// Step 2.5-2.7. Create visio objects on visio document
            /// based on information parsed from xml.
            /// </summary>
            System.Diagnostics.Trace.WriteLine("Start creating...");
            try
            {
                Processor processor = new Processor();
                processor.CreateVisioDocument(model, document, stencil);
            }
            catch (Exception excp)
            {
                // The previous stage succeeded, so app is set here and the hidden instance can be
                // closed.
                app.Quit();
                System.Diagnostics.Trace.WriteLine(String.Format("Error occured ({0})", excp.Message));
                System.Diagnostics.Trace.WriteLine(excp.ToString());
                return;
            }
            System.Diagnostics.Trace.WriteLine("Creating success!");

            /// <summary>
            /// Step 2.1. Save results.
            /// </summary>
            System.Diagnostics.Trace.WriteLine("Save results...");
            try
            {
                document.SaveAs(destinationFile);
            }
            catch (Exception excp)
            {
                app.Quit();
                System.Diagnostics.Trace.WriteLine(String.Format("Error occured ({0})", excp.Message));
                System.Diagnostics.Trace.WriteLine(excp.ToString());
                return;
            }
            System.Diagnostics.Trace.WriteLine("OK");
            // Visio is closed only after SaveAs has succeeded, so the drawing is already written
            // to disk.
            app.Quit();
        }

        /// <summary>
        /// Get full path to file.
        /// </summary>
        /// <param name="src">Path to file</param>
        /// <returns></returns>
        private static String GetFullPath(String src)
        {
            // A colon after the first character, as in C:\data\in.xml, is taken to mean the path
            // is already absolute and it is returned unchanged. Anything else, such as
            // data\in.xml, is resolved against the current directory.
            int ch = src.IndexOf(":");
            if (ch > 0)
                return src;
            return Path.GetFullPath(src);
        }
    }
}
