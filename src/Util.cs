/*
 * Helpers over the active drawing that give its document and database, restore a system variable
 * when a using block ends, append a new entity to the current space, read the implied selection,
 * test whether a script or a named command is running, and bring back the view that was current
 * when a recorded selection's first point was picked.
 */
using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Acad = Autodesk.AutoCAD.ApplicationServices.Application;

namespace Autodesk.AutoCAD.MacroRecorder
{
    static class Util
    {
        internal static Document curDoc()
        {
            return Acad.DocumentManager.MdiActiveDocument;
        }

        /// <summary>
        /// Gives null when no drawing is active, as curDoc does.
        /// </summary>
        internal static Database curDb()
        {
            Document doc = curDoc();
            return doc == null ? null : doc.Database;
        }

        /// <summary>
        /// Keeps a system variable's value and sets it back on Dispose.
        /// </summary>
        internal class SysVarHelper<T> : IDisposable
        {
            string m_name;
            T m_value;

            public SysVarHelper(string name)
            {
                m_name = name;
                // The unboxing cast needs T to be exactly the variable's stored type: a variable
                // held as a short, read with T as int, throws InvalidCastException.
                m_value = (T)Acad.GetSystemVariable(name);
            }

            public void Dispose()
            {
                // Writes back the value read in the constructor, so any change made to the
                // variable inside the using block is undone.
                Acad.SetSystemVariable(m_name, m_value);
            }
        }

        /// <summary>
        /// Adds a new entity to the current space of the current drawing.
        /// </summary>
        internal static void PostEntityToDatabase(Entity entity)
        {
            Database db = curDb();
            using (Transaction txn = db.TransactionManager.StartTransaction())
            {
                BlockTableRecord space = (BlockTableRecord)txn.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                space.AppendEntity(entity);
                // Must come after AppendEntity so that the transaction owns the new entity and the
                // Commit that follows keeps it.
                txn.AddNewlyCreatedDBObject(entity, true);
                txn.Commit();
            }
        }

        internal static SelectionSet GetImplied()
        {
            Document doc = curDoc();
            if (doc == null)
                return null;
            PromptSelectionResult result = doc.Editor.SelectImplied();
            // Any status other than OK, such as no objects being preselected, gives null rather
            // than an empty set.
            return result.Status == PromptStatus.OK ? result.Value : null;
        }

        /// <summary>
        /// CMDACTIVE has bit 4 set while a script runs.
        /// </summary>
        internal static bool IsScriptActive
        {
            // CMDACTIVE is a bit mask, so only bit 4 is tested: a value of 5 gives 5 & 4 = 4,
            // which is true, and a value of 1 gives false.
            get { return (Convert.ToInt32(Acad.GetSystemVariable("CMDACTIVE")) & 4) != 0; }
        }

        internal static bool IsCurrentCommand(string name)
        {
            // CMDNAMES joins nested commands with apostrophes, so "LINE'ZOOM" splits into LINE and
            // ZOOM, and each part is compared to the name without regard to case.
            foreach (string command in Convert.ToString(Acad.GetSystemVariable("CMDNAMES")).Split('\''))
            {
                if (String.Compare(command, name, true) == 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Sets back the view in which the selection's first point was picked, keeping the
        /// window's proportions.
        /// </summary>
        internal static void ZoomForSelect(SelectObjectsModeNode node)
        {
            // Only the first child counts; when there is none, or it is not a point node, the view
            // is left as it is.
            SelectObjectsPointNode first = node.Children.Count > 0 ? node.Children[0] as SelectObjectsPointNode : null;
            if (first == null)
                return;

            Editor ed = curDoc().Editor;
            ViewTableRecord view = ed.GetCurrentView();
            // Width is scaled before Height is replaced, so the old proportions are kept: for a 16
            // by 10 view and a ViewHeight of 5, the width becomes 5 × 16 / 10 = 8 and the height
            // becomes 5.
            view.Width = first.ViewHeight * view.Width / view.Height;
            view.Height = first.ViewHeight;
            view.CenterPoint = first.ViewCenter;
            ed.SetCurrentView(view);
        }
    }
}
