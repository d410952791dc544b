using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Utilities;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
    /// <summary>
    /// This class implements the tool window exposed by this package and hosts a user control.
    ///
    /// In Visual Studio tool windows are composed of a frame (implemented by the shell) and a pane, 
    /// usually implemented by the package implementer.
    ///
    /// This class derives from the ToolWindowPane class provided from the MPF in order to use its 
    /// implementation of the IVsWindowPane interface.
    /// </summary>
    [Guid("0e7f3902-aaef-4600-b20a-c922fe4e1e8e")]
    public class SSCMVSIPPendingCheckinsAddsToolWindow : ToolWindowPane
    {
        /// <summary>
        /// The pane exposes this control through Window, and ToolWindowPane disposes it, so this
        /// class does not.
        /// </summary>
        private SSCMVSIPPendingCheckinsAddsToolWindowControl control;

        // This is the user control hosted by the tool window; it is exposed to the base class 
        // using the Window property. Note that, even if this class implements IDispose, we are
        // not calling Dispose on this object. This is because ToolWindowPane calls Dispose on 
        // the object returned by the Window property.

        /// <summary>
        /// Standard constructor for the tool window.
        /// </summary>
        public SSCMVSIPPendingCheckinsAddsToolWindow() :
            base(null)
        {
            // Set the window title reading it from the resources.
            this.Caption = VSPackage.PendingChangesTitle;
            // The icon is picked by resource id and index within that bitmap strip.
            this.BitmapResourceID = 300;
            this.BitmapIndex = 11;

            // The control is created under system-aware DPI so its Windows Forms layout scales the
            // same way as on a system-aware monitor setup.
            using (DpiAwareness.EnterDpiScope(DpiAwarenessContext.SystemAware))
            {
                control = new SSCMVSIPPendingCheckinsAddsToolWindowControl();
                // Init is called before the pane returns the control from Window, so the control
                // is set up before the shell shows it.
                control.Init();
                control.Visible = true;
            }
        }

        // Even if this is the user control that are hosting, we should not implement IDispose
        // on this object for the reason described in the comment above.

        /// <summary>
        /// This property returns the handle to the user control that should
        /// be hosted in the Tool Window.
        /// </summary>
        override public System.Windows.Forms.IWin32Window Window
        {
            get
            {                
                return (System.Windows.Forms.IWin32Window)control;
            }
        }
    }
}
