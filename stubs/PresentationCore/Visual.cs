// Stand-in for WPF's PresentationCore, which Mono does not have: just the types whose names the
// Visual Studio SDK's DpiAwareness needs to load when it runs in the Visual Studio host stand-in
// (stubs/VSHost). No WPF content is shown there.
namespace System.Windows.Media
{
    public abstract class Visual
    {
    }
}

namespace System.Windows
{
    public struct DpiScale
    {
        public DpiScale(double dpiScaleX, double dpiScaleY)
        {
            DpiScaleX = dpiScaleX;
            DpiScaleY = dpiScaleY;
        }

        public double DpiScaleX { get; private set; }
        public double DpiScaleY { get; private set; }
    }
}
