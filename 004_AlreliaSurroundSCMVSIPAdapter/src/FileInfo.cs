/*
 * Declares two enums: numbered context-menu entries for a file and a pair of node properties.
 */
namespace Alrelia.SurroundSCM.VSIPAdapter
{
    public enum FileContextMenuItem
    {
        fileSeparator = 0,
        filePromoteFile = 1,
        fileRebaseFile = 2,
        fileGet = 3,
        fileCheckIn = 4,
        fileCheckOut = 5,
        fileUndoCheckOut = 6,
        fileCreateLabel = 7,
        fileShareFiles = 8,
        fileBreakShares = 9,
        fileHistory = 10,
        fileDifferences = 11,
        fileMerge = 12,
        fileView = 13,
        fileEdit = 14,
        fileRename = 15,
        fileRemove = 16,
        fileAttachToDefect = 17,
        fileState = 18,
        fileProperties = 19,
        fileBulkFieldChange = 20,
        fileOpenWorkingDir = 21,
        fileAnnotate = 22,
        /// <summary>
        /// Its value 23 equals the number of entries before it (0 through 22).
        /// </summary>
        fileTotalAvailable = 23
    };

    public enum NodeProperty
    {
        /// <summary>
        /// With no explicit values, Add is 0 and CheckedOut is 1.
        /// </summary>
        Add,
        CheckedOut
    };

}
