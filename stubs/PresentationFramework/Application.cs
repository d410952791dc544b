// Stand-in for WPF's PresentationFramework, which Mono does not have: just the types the Visual
// Studio SDK touches when it runs in the Visual Studio host stand-in (stubs/VSHost). The SDK finds
// the UI thread through Application.Current's Dispatcher; the host makes the Application on its
// UI thread.
using System;
using System.Windows.Threading;

namespace System.Windows
{
    public class Application : DispatcherObject
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }
    }

    public enum ResourceDictionaryLocation
    {
        None,
        SourceAssembly,
        ExternalAssembly
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ThemeInfoAttribute : Attribute
    {
        public ThemeInfoAttribute(ResourceDictionaryLocation themeDictionaryLocation, ResourceDictionaryLocation genericDictionaryLocation)
        {
            ThemeDictionaryLocation = themeDictionaryLocation;
            GenericDictionaryLocation = genericDictionaryLocation;
        }

        public ResourceDictionaryLocation ThemeDictionaryLocation { get; private set; }
        public ResourceDictionaryLocation GenericDictionaryLocation { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class TemplatePartAttribute : Attribute
    {
        public string Name { get; set; }
        public Type Type { get; set; }
    }
}
