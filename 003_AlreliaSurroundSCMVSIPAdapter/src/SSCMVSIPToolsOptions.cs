/*
 * Tools-options page that puts a WinForms control into the dialog-page frame and saves that
 * control's settings when the page is applied. The control is created through the Window getter,
 * or anew in OnActivate when activation is cancelled. OnApply then saves through whichever control
 * page last referred to.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
    [Guid("965dac25-0ce4-471a-94e6-74a9859e7e64")]		// Guid used by Surround SCM VSIP
    public class SSCMVSIPToolsOptions : DialogPage
    {
        private SSCMVSIPToolsOptionsControl page = null;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected override IWin32Window Window
        {
            // Builds a new control on each read, places it at the page origin and links it back to
            // this page. It also stores the control in page, which OnApply uses.
            get
            {
                page = new SSCMVSIPToolsOptionsControl();
                page.Location = new Point(0, 0);
                page.OptionsPage = this;

                return page;
            }
        }

        protected override void OnActivate(CancelEventArgs e)
        {
            // When the activation event arrives already cancelled, a new control is built in the
            // same way, loading its options again.
            if (e.Cancel)
            {
                page = new SSCMVSIPToolsOptionsControl();
                page.Location = new Point(0, 0);
                page.OptionsPage = this;
            }

            base.OnActivate(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
        }

        protected override void OnDeactivate(CancelEventArgs e)
        {
            base.OnDeactivate(e);
        }

        protected override void OnApply(PageApplyEventArgs e)
        {
            // Saves the current control's checkbox and combo state into the user options and
            // registry before the base page applies.
            page.SaveOptions();
            base.OnApply(e);
        }
    }
}
