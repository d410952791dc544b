/*
 * Suppresses the hit test that follows a double-click in the list view. A reflected double-click
 * notification sets a flag, and the next LVM_HITTEST is answered with -1, meaning no item, without
 * reaching the base control.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
    internal class SSCMVSIPListView : ListView
    {
        // Fields
        private const int WM_USER = 0x400;
        private const int WM_REFLECT = WM_USER + 0x1C00;
        private const int WM_NOTIFY = 78;        
        private const int LVM_HITTEST = (0x1000 + 18);
        private const int NM_DBLCLK = (-3);

        [StructLayout(LayoutKind.Sequential)]
        struct NMHDR {
            public IntPtr hwndFrom;
            public UIntPtr idFrom;
            public int code;
        }

        private bool m_inDoubleClick = false;

        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case LVM_HITTEST:
                    if (m_inDoubleClick == true)
                    {
                        m_inDoubleClick = false;
                        // Clearing the flag limits the suppression to one hit test, and later hit
                        // tests are handled normally.
                        m.Result = (IntPtr)(-1);
                        return;
                    }
                    break;
                case WM_REFLECT + WM_NOTIFY:
                    // WinForms reflects the parent's WM_NOTIFY back to the control under this
                    // offset message number, and the lParam carries the NMHDR header.
                    NMHDR nmhdr = (NMHDR)m.GetLParam(typeof(NMHDR));
                    if (nmhdr.code == NM_DBLCLK)
                    {   // doubleclick (which is then recognized by Aga.Controls.Tree)
                        m_inDoubleClick = true;
                    }
                    break;
            }
            base.WndProc(ref m);
        }
    }
}
