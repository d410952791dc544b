/*
 * A ListView that, after its reflected double-click notification, makes the next LVM_HITTEST
 * report no item instead of letting the control answer.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
	class SSCMVSIPListView :ListView
	{
		bool m_inDoubleClick = false;

		const int WM_USER = 1024;
		const int WM_REFLECT = WM_USER + 0x1c00;
		const int WM_NOTIFY = 0x4E;
		const int LVM_HITTEST = 0x1000 + 18;

		const int NM_DBLCLK = -3;

		[StructLayout(LayoutKind.Sequential)]
		struct NMHDR
		{
			public IntPtr hwndFrom;
			public UIntPtr idFrom;
			public int code;
		};
		protected override void WndProc(ref Message m)
		{
			switch (m.Msg)
			{
				case WM_REFLECT + WM_NOTIFY:
				{
					// Reflected WM_NOTIFY carries an NMHDR in LParam; only its code field is read.
					NMHDR nm = (NMHDR)m.GetLParam(typeof(NMHDR));
					if (nm.code == NM_DBLCLK)
						m_inDoubleClick = true;
				}
				break;
			}
			
			switch (m.Msg)
			{
				case LVM_HITTEST:
				{
					if (m_inDoubleClick)
					{
						m_inDoubleClick = false;
						// Clearing the flag first limits this to one hit test per double-click;
						// returning skips base.WndProc.
						m.Result = new System.IntPtr(-1);
						return;
					}
				}
				break;
			}
			base.WndProc(ref m);
		}
	}
}
