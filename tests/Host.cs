/*
 * Base for the plug-in tests, setting up and tearing down the host and plug-in around every test.
 * Setup gives each instance its own temporary macro folder, sets the system variables the plug-in
 * reads to known values, starts the plug-in and opens Drawing1. Dispose closes every drawing,
 * terminates the plug-in, clears the services singleton so the next start gets a new services
 * object, and deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.MacroRecorder;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Windows;
using Xunit;

// The host stand-in and RecorderServices are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AcMr.Tests
{
    /// <summary>
    /// Each test starts the plug-in afresh through its start class, as the host does, with an
    /// empty macro folder and one open drawing.
    /// </summary>
    public abstract class HostTest : IDisposable
    {
        /// <summary>
        /// Reflection handle to RecorderServices' private static m_this, cleared after each
        /// Terminate so the next start does not keep the previous services object.
        /// </summary>
        static readonly FieldInfo s_instance = typeof(RecorderServices).GetField("m_this", BindingFlags.NonPublic | BindingFlags.Static);
        /// <summary>
        /// A new GUID per instance, so folders of different tests never share files.
        /// </summary>
        protected readonly string MacroFolder = Path.Combine(Path.GetTempPath(), "acmr-" + Guid.NewGuid().ToString("N"));
        protected IExtensionApplication Plugin;
        protected Document Doc;

        protected HostTest()
        {
            Directory.CreateDirectory(MacroFolder);
            Application.SetSystemVariable("MACROPATH", MacroFolder);
            Application.SetSystemVariable("EXPERT", 0);
            Application.SetSystemVariable("CMDACTIVE", 0);
            Application.SetSystemVariable("IPEMODE", 1);
            // Prompts read end of input unless a test supplies its own reader.
            Application.UserInput = TextReader.Null;
            TaskDialog.Answer = null;
            TaskDialog.LastShown = null;
            Start();
            // Opened after Start so the started plug-in's document handlers see the drawing open.
            Doc = Application.DocumentManager.Add("Drawing1.dwg");
            // Cleared so Lines holds only what the test itself causes.
            Application.CommandLineHistory.Clear();
        }

        protected void Start()
        {
            Assembly plugin = typeof(RecorderServices).Assembly;
            // The start type is the one named by the plug-in assembly's ExtensionApplication
            // attribute, as the host finds it.
            Type start = ((ExtensionApplicationAttribute)Attribute.GetCustomAttribute(plugin, typeof(ExtensionApplicationAttribute))).Type;
            Plugin = (IExtensionApplication)Activator.CreateInstance(start);
            Plugin.Initialize();
        }

        /// <summary>Unloads the plug-in and loads it again, as at the host's next start.</summary>
        protected void Restart()
        {
            Plugin.Terminate();
            s_instance.SetValue(null, null);
            Start();
        }

        protected static RecorderServices Services
        {
            get { return (RecorderServices)RecorderServices.Instance(); }
        }

        protected static MacroManager Macros
        {
            get { return (MacroManager)Services.Macros; }
        }

        protected static DocumentData Data(Document doc)
        {
            return (DocumentData)Services.GetDocumentData(doc, true);
        }

        protected static string[] Lines
        {
            get { return Application.CommandLineHistory.ToArray(); }
        }

        protected string MacroFile(string name)
        {
            return Path.Combine(MacroFolder, name + MacroManager.MacroFileExt);
        }

        public virtual void Dispose()
        {
            // Copied to an array first, because closing a drawing changes the collection being
            // walked.
            foreach (Document doc in Application.DocumentManager.Cast<Document>().ToArray())
                doc.CloseAndDiscard();
            Plugin.Terminate();
            s_instance.SetValue(null, null);
            // Tests mark files read-only; the attribute is cleared so Directory.Delete can remove
            // them.
            foreach (string file in Directory.GetFiles(MacroFolder))
                File.SetAttributes(file, FileAttributes.Normal);
            Directory.Delete(MacroFolder, true);
        }
    }
}
