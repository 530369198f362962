using Autodesk.AutoCAD.Runtime;

[assembly: ExtensionApplication(typeof(Autodesk.AutoCAD.MacroRecorder.RecorderExtension))]

namespace Autodesk.AutoCAD.MacroRecorder
{
    /// <summary>
    /// The host starts the plug-in here when it loads it, and stops it here when it unloads it.
    /// </summary>
    public class RecorderExtension : IExtensionApplication
    {
        public void Initialize()
        {
            RecorderServices.Instance();
        }

        public void Terminate()
        {
            ((RecorderServices)RecorderServices.Instance()).CleanUp();
        }
    }
}
