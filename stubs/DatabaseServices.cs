// Stand-in for the CAD host's drawing database: a text style table, the current space that holds
// the entities, plain transactions, and the two text entities. The host is not rebuilt; objects are
// kept in memory and an ObjectId simply points at its object.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode { ForRead, ForWrite }
    public enum AnnotativeStates { NotApplicable, True, False }
    public enum AttachmentPoint { TopLeft, TopCenter, MiddleCenter, BaseLeft, BaseCenter }
    public enum LineSpacingStyle { AtLeast, Exactly }
    public enum FlowDirection { LeftToRight, TopToBottom, ByStyle }
    public enum ColumnType { NoColumns, StaticColumns, DynamicColumns }

    public struct ObjectId
    {
        readonly DBObject m_object;

        internal ObjectId(DBObject obj) { m_object = obj; }

        public DBObject GetObject(OpenMode mode) { return m_object; }
    }

    public class DBObject : IDisposable
    {
        /// <summary>
        /// The id is built from the object itself, so an object that was never added to a database
        /// still has a working id; in the host, such an object's id is null.
        /// </summary>
        public ObjectId ObjectId { get { return new ObjectId(this); } }
        public AnnotativeStates Annotative { get; set; } = AnnotativeStates.NotApplicable;
        public void Dispose() { }
    }

    public class Entity : DBObject { }

    public class TextStyleTableRecord : DBObject
    {
        public string Name { get; set; }
    }

    public class TextStyleTable : DBObject
    {
        readonly Dictionary<string, TextStyleTableRecord> m_records = new Dictionary<string, TextStyleTableRecord>(StringComparer.OrdinalIgnoreCase);

        public bool Has(string name) { return name != null && m_records.ContainsKey(name); }
        public ObjectId this[string name] { get { return m_records[name].ObjectId; } }

        public ObjectId Add(TextStyleTableRecord record)
        {
            // A record whose name is already present silently replaces the old one here, while the
            // host rejects a duplicate record name.
            m_records[record.Name] = record;
            return record.ObjectId;
        }
    }

    public class BlockTableRecord : DBObject, IEnumerable<ObjectId>
    {
        readonly List<ObjectId> m_entities = new List<ObjectId>();

        public ObjectId AppendEntity(Entity entity)
        {
            m_entities.Add(entity.ObjectId);
            return entity.ObjectId;
        }

        public IEnumerator<ObjectId> GetEnumerator() { return m_entities.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class ViewTableRecord : DBObject
    {
        public Point2d CenterPoint { get; set; }
        public double Height { get; set; }
        public double Width { get; set; }

        internal ViewTableRecord Clone() { return (ViewTableRecord)MemberwiseClone(); }
    }

    public class Transaction : IDisposable
    {
        public DBObject GetObject(ObjectId id, OpenMode mode) { return id.GetObject(mode); }
        public void AddNewlyCreatedDBObject(DBObject obj, bool add) { }
        public void Commit() { }
        /// <summary>
        /// Disposing without Commit keeps every change in this stub, because objects are changed in
        /// memory directly; in the host, it aborts the transaction and undoes them.
        /// </summary>
        public void Dispose() { }
    }

    public class TransactionManager
    {
        public Transaction StartTransaction() { return new Transaction(); }
    }

    public class Database
    {
        public Database()
        {
            TextStyleTable styles = new TextStyleTable();
            TextStyleTableId = styles.ObjectId;
            Textstyle = styles.Add(new TextStyleTableRecord { Name = "Standard" });
            CurrentSpaceId = new BlockTableRecord().ObjectId;
        }

        public ObjectId TextStyleTableId { get; }
        public ObjectId Textstyle { get; set; }
        public ObjectId CurrentSpaceId { get; }
        public TransactionManager TransactionManager { get; } = new TransactionManager();
    }

    /// <summary>Text of the host's entities: a field code %&lt;...&gt;% shows as ####, unevaluated.</summary>
    static class FieldText
    {
        internal static string Evaluated(string withFieldCodes)
        {
            return withFieldCodes == null ? null : Regex.Replace(withFieldCodes, "%<.*?>%", "####");
        }

        internal static string StyleName(ObjectId style)
        {
            TextStyleTableRecord record = style.GetObject(OpenMode.ForRead) as TextStyleTableRecord;
            return record == null ? null : record.Name;
        }
    }

    public class DBText : Entity
    {
        string m_text;

        public string TextString { get { return FieldText.Evaluated(m_text); } set { m_text = value; } }
        public string getTextWithFieldCodes() { return m_text; }
        public Point3d Position { get; set; }
        public Point3d AlignmentPoint { get; set; }
        public double Height { get; set; }
        public double Rotation { get; set; }
        public AttachmentPoint Justify { get; set; } = AttachmentPoint.BaseLeft;
        public ObjectId TextStyle { get; set; }
        public string TextStyleName { get { return FieldText.StyleName(TextStyle); } }
    }

    public class MText : Entity
    {
        string m_contents;

        public string Contents { get { return FieldText.Evaluated(m_contents); } set { m_contents = value; } }
        public string getMTextWithFieldCodes() { return m_contents; }
        public Point3d Location { get; set; }
        public double TextHeight { get; set; }
        public double Rotation { get; set; }
        public ObjectId TextStyle { get; set; }
        public string TextStyleName { get { return FieldText.StyleName(TextStyle); } }
        public double Width { get; set; }
        public double Height { get; set; }
        public AttachmentPoint Attachment { get; set; }
        public double LineSpaceDistance { get; set; }
        public double LineSpacingFactor { get; set; }
        public LineSpacingStyle LineSpacingStyle { get; set; }
        public FlowDirection FlowDirection { get; set; }
        public ColumnType ColumnType { get; set; }
        public int ColumnCount { get; set; }
        public bool ColumnFlowReversed { get; set; }
        public double ColumnGutterWidth { get; set; }
        public double ColumnWidth { get; set; }
        public bool ColumnAutoHeight { get; set; } = true;
        public bool BackgroundFill { get; set; }
        public bool UseBackgroundColor { get; set; }
        public double BackgroundScaleFactor { get; set; }
        public Color BackgroundFillColor { get; set; }
    }
}
