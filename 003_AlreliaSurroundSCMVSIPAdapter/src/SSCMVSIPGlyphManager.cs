using System.IO;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell.Interop;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
	/// <summary>
	/// Maps a file's status to the source control glyph Visual Studio shows beside it, and holds
	/// the package's own glyph images (the pending add), which Visual Studio places from BaseIndex
	/// on. Index 0 (no glyph) means "not on the server yet": the provider shows it as pending add.
	/// </summary>
	public static class SSCMVSIPGlyphManager
	{
		private static ImageList _imageList = null;

		public static uint BaseIndex { get; set; }

		public static ImageList GetImageList()
		{
			if (_imageList == null)
			{
				_imageList = new ImageList();
				_imageList.ImageSize = new System.Drawing.Size(16, 16);
				_imageList.Images.Add(VSPackage.icon_PendingAdd);
			}
			return _imageList;
		}

		public static uint GetGlyphIndexForFileStatus(SSCMVSIPFileStatus status)
		{
			if (status == SSCMVSIPFileStatus.VSIP_STATUS_INVALID ||
				status == SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED ||
				(status & SSCMVSIPFileStatus.VSIP_STATUS_ADDED) != 0)
				return (uint)VsStateIcon.STATEICON_NOSTATEICON;
			if ((status & SSCMVSIPFileStatus.VSIP_STATUS_EXCLUDED) != 0)
				return (uint)VsStateIcon.STATEICON_EXCLUDEDFROMSCC;
			if ((status & SSCMVSIPFileStatus.VSIP_STATUS_CHECKEDOUT) != 0)
				return (uint)((status & SSCMVSIPFileStatus.VSIP_STATUS_OUTEXCLUSIVE) != 0 ?
					VsStateIcon.STATEICON_CHECKEDOUTEXCLUSIVE : VsStateIcon.STATEICON_CHECKEDOUT);
			if ((status & SSCMVSIPFileStatus.VSIP_STATUS_OUTOTHER) != 0)
				return (uint)((status & SSCMVSIPFileStatus.VSIP_STATUS_OUTEXCLUSIVE) != 0 ?
					VsStateIcon.STATEICON_CHECKEDOUTEXCLUSIVEOTHER : VsStateIcon.STATEICON_CHECKEDOUTSHAREDOTHER);
			return (uint)VsStateIcon.STATEICON_CHECKEDIN;
		}

		/// <summary>
		/// Without the server only the working file can tell: writable or read-only.
		/// </summary>
		public static uint GetGlyphIndexForFileInDisconnectedMode(string fullPath)
		{
			if (!File.Exists(fullPath))
				return (uint)VsStateIcon.STATEICON_NOSTATEICON;
			return (uint)((File.GetAttributes(fullPath) & FileAttributes.ReadOnly) != 0 ?
				VsStateIcon.STATEICON_READONLY : VsStateIcon.STATEICON_EDITABLE);
		}
	}
}
