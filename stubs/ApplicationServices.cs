// Stand-in for the CAD host's application services: the application with its system variables and
// command line, the drawings and their events. The host is not rebuilt; this only lets the plug-in
// run. Members marked "host side" are what the host itself does (the example and the tests call them).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        static readonly Dictionary<string, object> s_sysvars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            { "EXPERT", (short)0 },
            { "IPEMODE", (short)1 },
            { "CMDACTIVE", 0 },
            { "CMDNAMES", "" },
            { "MACROPATH", "" },
        };
        static string s_pendingLine = "";

        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
        public static Version Version { get; set; } = new Version(24, 0);
        public static Autodesk.AutoCAD.Windows.Window MainWindow { get; } = new Autodesk.AutoCAD.Windows.Window();

        /// <summary>Host side: what the user types at a prompt.</summary>
        public static TextReader UserInput { get; set; } = TextReader.Null;
        /// <summary>Host side: where the command line is shown.</summary>
        public static TextWriter CommandLineEcho { get; set; } = TextWriter.Null;
        /// <summary>Host side: the finished lines of the command line.</summary>
        public static List<string> CommandLineHistory { get; } = new List<string>();

        public static object GetSystemVariable(string name)
        {
            object value;
            if (!s_sysvars.TryGetValue(name, out value))
                throw new ArgumentException("Unknown system variable " + name, "name");
            return value;
        }

        /// <summary>The value keeps the type the variable has, as in the host.</summary>
        public static void SetSystemVariable(string name, object value)
        {
            object old = GetSystemVariable(name);
            s_sysvars[name] = Convert.ChangeType(value, old.GetType(), CultureInfo.InvariantCulture);
        }

        internal static void Print(string text)
        {
            string[] parts = (s_pendingLine + text).Split('\n');
            for (int i = 0; i < parts.Length - 1; ++i)
            {
                CommandLineHistory.Add(parts[i]);
                CommandLineEcho.WriteLine(parts[i]);
            }
            s_pendingLine = parts[parts.Length - 1];
        }
    }

    public class Document
    {
        internal Document(string name)
        {
            Name = name;
            Database = new Database();
            Editor = new Editor();
        }

        public string Name { get; }
        public Database Database { get; }
        public Editor Editor { get; }

        /// <summary>Host side: closes the drawing.</summary>
        public void CloseAndDiscard()
        {
            Application.DocumentManager.Close(this);
        }
    }

    public class DocumentCollectionEventArgs : EventArgs
    {
        public DocumentCollectionEventArgs(Document doc) { Document = doc; }
        public Document Document { get; }
    }

    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);

    public class DocumentCollection : IEnumerable
    {
        readonly List<Document> m_docs = new List<Document>();
        Document m_active;

        public event DocumentCollectionEventHandler DocumentCreated;
        public event DocumentCollectionEventHandler DocumentBecameCurrent;
        public event DocumentCollectionEventHandler DocumentToBeDestroyed;

        /// <summary>Setting it (host side) switches drawings.</summary>
        public Document MdiActiveDocument
        {
            get { return m_active; }
            set
            {
                if (m_active == value)
                    return;
                m_active = value;
                if (value != null && DocumentBecameCurrent != null)
                    DocumentBecameCurrent(this, new DocumentCollectionEventArgs(value));
            }
        }

        /// <summary>Host side: opens a new drawing and makes it current.</summary>
        public Document Add(string name)
        {
            Document doc = new Document(name);
            m_docs.Add(doc);
            if (DocumentCreated != null)
                DocumentCreated(this, new DocumentCollectionEventArgs(doc));
            MdiActiveDocument = doc;
            return doc;
        }

        internal void Close(Document doc)
        {
            if (DocumentToBeDestroyed != null)
                DocumentToBeDestroyed(this, new DocumentCollectionEventArgs(doc));
            m_docs.Remove(doc);
            if (m_active == doc)
                MdiActiveDocument = m_docs.Count > 0 ? m_docs[m_docs.Count - 1] : null;
        }

        public IEnumerator GetEnumerator()
        {
            return m_docs.ToArray().GetEnumerator();
        }
    }
}
