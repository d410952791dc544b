using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Forms;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
    public class User32
    {
        [DllImport("User32.dll")]
        public static extern int DestroyIcon( IntPtr hIcon );
    }

    /// <summary>
    /// Asks the shell for icons and returns clones so the native handle can be freed at once.
    /// </summary>
    public class SystemIconManager
    {
        public static Icon GetFileIcon(string name, IconSize size, bool linkOverlay)
        {
            Shell32.SHFILEINFO shfi = new Shell32.SHFILEINFO();
            // USEFILEATTRIBUTES lets the shell answer from the name and attributes alone, so the
            // file need not exist.
            uint flags = Shell32.SHGFI_ICON | Shell32.SHGFI_USEFILEATTRIBUTES;

            if (linkOverlay == true)
                flags += Shell32.SHGFI_LINKOVERLAY;

            /* Check the size specified for return. */
            if (IconSize.Small == size)
                flags += Shell32.SHGFI_SMALLICON; /* include the small icon flag */
            else
                flags += Shell32.SHGFI_LARGEICON; /* include the large icon flag */

            // The return value is not checked; if the shell gives no icon, hIcon stays zero and
            // FromHandle will fail.
            Shell32.SHGetFileInfo(name, Shell32.FILE_ATTRIBUTE_NORMAL, ref shfi, (uint)Marshal.SizeOf(shfi), flags);

            // Copy (clone) the returned icon to a new object, thus allowing us to clean-up properly
            Icon files = (Icon)Icon.FromHandle(shfi.hIcon).Clone();
            // The clone owns its own copy, so destroying the shell handle here leaves the returned
            // icon usable.
            User32.DestroyIcon(shfi.hIcon); // Cleanup
            return files;
        }

        public static Icon GetFolderIcon(IconSize size, FolderType folderType)
        {
            uint flags = Shell32.SHGFI_ICON | Shell32.SHGFI_USEFILEATTRIBUTES;

            if (FolderType.Open == folderType)
                flags += Shell32.SHGFI_OPENICON;

            if (IconSize.Small == size)
                flags += Shell32.SHGFI_SMALLICON; /* include the small icon flag */
            else
                flags += Shell32.SHGFI_LARGEICON; /* include the large icon flag */

            // Get icon index and handle from shell

            Shell32.SHFILEINFO shfi = new Shell32.SHFILEINFO();
            // A null path with the directory attribute yields the generic folder icon rather than
            // that of any real folder.
            Shell32.SHGetFileInfo(null, Shell32.FILE_ATTRIBUTE_DIRECTORY, ref shfi,
                (uint)Marshal.SizeOf(shfi), flags);

            // Now get icon
            Icon.FromHandle(shfi.hIcon);
            // Use this to solve handle problems!
            Icon icon = (Icon)Icon.FromHandle(shfi.hIcon).Clone();

            // Destroy only after cloning; destroying first would leave the clone reading a freed
            // handle.
            User32.DestroyIcon(shfi.hIcon); // Cleanup
            return icon;
        }

        public enum FolderType
        {
            Open,
            Closed
        }

        public enum IconSize
        {
            Large,
            Small
        }
    }

}
