/*
 * Loads a WPF resource dictionary from a relative pack URI in the AcMr assembly the first time it
 * is asked for, and caches it in a static field.
 */
using System;
using System.Windows;

namespace Autodesk.AutoCAD.MacroRecorder
{
    class Module
    {
        // WPF Resource Dictionary  
        static ResourceDictionary m_resourceDictionary;

        internal static ResourceDictionary Resources
        {
            get
            {
                // The null test makes the XAML load happen once; every later call returns the same
                // cached dictionary.
                if (m_resourceDictionary == null)
                    m_resourceDictionary = (ResourceDictionary)Application.LoadComponent(new Uri("/AcMr;component/Resources/Resources.xaml", UriKind.Relative));
                return m_resourceDictionary;
            }
        }
    }
}
