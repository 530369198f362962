/*
 * Bundles one recorded event's sender, arguments and event type into a single object, so the three
 * can be stored or passed along together.
 */
namespace Autodesk.AutoCAD.MacroRecorder
{
    /// <summary>
    /// EventData
    /// </summary>
    public class EventData
    {
        public object Sender;
        public RecordEventArgs Args;
        public RecordEventType EventType;

        public EventData(object sender, RecordEventArgs ea, RecordEventType type)
        {
            Sender = sender;
            Args = ea;
            EventType = type;
        }
    }
}
