/*
 * Keeps cached source-control state for a solution, its projects and their files, with each
 * property read and write done under a ReaderWriterLock. The base object holds one file status and
 * one control status, and the solution and project objects add their own fields under that same
 * lock. A project object also keeps a lock-wrapped Hashtable that maps file names to base objects,
 * one per file, which its lookup methods read. The file also has a static helper that turns a
 * file-status flag set into tooltip text, and a tree-view comparer that orders nodes by a named
 * column.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
    #region Lockable Objects
    /// <summary>
    /// Cached state for one item: its file-status flags and its control status. Used directly as
    /// the per-file entry in a project's file table, and as the base of the solution and project
    /// objects.
    /// </summary>
    [Guid("965dac25-0ce4-471a-94e6-74a9859e7e64")]		// Guid used by Surround SCM VSIP
    public class SSCMVSIPLockableCachedObject
    {
        /// <summary>
        /// Starts at VSIP_STATUS_INVALID, which the tooltip helper shows as "Pending add" and which
        /// project lookups also return for unknown files.
        /// </summary>
        private SSCMVSIPFileStatus _statusFile = SSCMVSIPFileStatus.VSIP_STATUS_INVALID;
        private SSCMVSIPControlStatus _statusControl = SSCMVSIPControlStatus.scsUncontrolled;

        /// <summary>
        /// One lock is shared by the base properties and every subclass property, so subclasses
        /// guard their own fields with it. Each property takes and releases it on its own, so
        /// reading two properties is two separate lock sessions, not one snapshot.
        /// </summary>
        protected ReaderWriterLock _objectLock = new ReaderWriterLock();

        public SSCMVSIPLockableCachedObject()
        {}

        ~SSCMVSIPLockableCachedObject()
        {
            _objectLock.AcquireWriterLock(0);
        }

        public SSCMVSIPFileStatus FileStatus
        {
            get
            {
                // Waits without limit for a reader lock, so many threads can read at once while a
                // writer waits for all of them. The finally releases the lock even if the body
                // throws, so a failed read cannot leave it held.
                _objectLock.AcquireReaderLock(Timeout.Infinite);
                try
                {
                    return _statusFile;
                }
                finally
                {
                    _objectLock.ReleaseReaderLock();
                }
            }
            set
            {
                // A writer lock shuts out readers and other writers until the new value is stored,
                // and the finally releases it on every path.
                _objectLock.AcquireWriterLock(Timeout.Infinite);
                try
                {
                    _statusFile = value;
                }
                finally
                {
                    _objectLock.ReleaseWriterLock();
                }
            }
        }

        public SSCMVSIPControlStatus ControlStatus
        {
            get
            {
                _objectLock.AcquireReaderLock(Timeout.Infinite);
                try
                {
                    return _statusControl;
                }
                finally
                {
                    _objectLock.ReleaseReaderLock();
                }
            }
            set
            {
                _objectLock.AcquireWriterLock(Timeout.Infinite);
                try
                {
                    _statusControl = value;
                }
                finally
                {
                    _objectLock.ReleaseWriterLock();
                }
            }
        }
    }

    /// <summary>
    /// Solution-level cache: name, file path, repository path, branch name and hierarchy, each
    /// behind the shared lock, plus a list of excluded file names.
    /// </summary>
    public class SSCMVSIPCachedSolutionObject : SSCMVSIPLockableCachedObject
    {
        private string _solutionName = "";
        private string _solutionFilePath = "";
        private string _solutionRepoPath = "";
        private string _solutionBranchName = "";
        private IVsHierarchy _solutionHierarchy = null;
        /// <summary>
        /// Holds lowercased file names, each at most once; excludeFile and bindFile add and remove
        /// entries.
        /// </summary>
        private List<string> excludedFiles = new List<string>();

        public SSCMVSIPCachedSolutionObject()
        {
            excludedFiles.Clear();
        }

        public void excludeFile(string file)
        {
            // Lowercasing makes the match case-insensitive: excluding "Main.CS" and then asking
            // about "main.cs" finds the same entry. A null file throws NullReferenceException
            // here.
            string search_file = file.ToLower();
            // The Contains check keeps each name in the list at most once, so excluding the same
            // file twice leaves a single entry.
            if (!excludedFiles.Contains(search_file))
                excludedFiles.Add(search_file);
        }

        public void bindFile(string file)
        {
            string search_file = file.ToLower();
            // Removing a name that is not in the list does nothing, so binding a file that was
            // never excluded has no effect.
            excludedFiles.Remove(search_file);
        }

        public bool isFileExcluded(string file)
        {
            string search_file = file.ToLower();
            // Uses the same lowercasing as excludeFile, so the answer does not depend on the case
            // of the name passed in.
            return excludedFiles.Contains(search_file);
        }

        public void getExcludedFilesList(ref List<string> files)
        {
            // Empties the caller's list first and then fills it with copies of the stored
            // lowercased names. The caller gets a separate list, so later exclusions do not change
            // it, and files must not be null.
            files.Clear();
            foreach (string s in excludedFiles)
            {
                files.Add(s);
            }
        }

        public void clearExcludedFilesList()
        {
            excludedFiles.Clear();
        }

        /// <summary>
        /// All of the solution properties below follow the base-class pattern: a reader lock for
        /// get and a writer lock for set, on the shared _objectLock.
        /// </summary>
        public string SolutionName
        {
            get
            {
                _objectLock.AcquireReaderLock(Timeout.Infinite);
                try
                {
                    return _solutionName;
                }
                finally
                {
                    _objectLock.ReleaseReaderLock();
                }
            }
            set
            {
                _objectLock.AcquireWriterLock(Timeout.Infinite);
                try
                {
                    _solutionName = value;
                }
                finally
                {
                    _objectLock.ReleaseWriterLock();
                }
            }
        }

        public string SolutionFilePath
        {
            get
            {
                _objectLock.AcquireReaderLock(Timeout.Infinite);
                try
                {
                    return _solutionFilePath;
                }
                finally
                {
                    _objectLock.ReleaseReaderLock();
                }
            }
            set
            {
                _objectLock.AcquireWriterLock(Timeout.Infinite);
                try
                {
                    _solutionFilePath = value;
                }
                finally
                {
                    _objectLock.ReleaseWriterLock();
                }
            }
        }

        public string SolutionRepoPath
        {
            get
            {
                _objectLock.AcquireReaderLock(Timeout.Infinite);
                try
                {
                    return _solutionRepoPath;
                }
                finally
                {
                    _objectLock.ReleaseReaderLock();
                }
            }
            set
            {
                _objectLock.AcquireWriterLock(Timeout.Infinite);
                try
                {
                    _solutionRepoPath = value;
                }
                finally
                {
                    _objectLock.ReleaseWriterLock();
                }
            }
        }

        public string SolutionBranchName
        {
            get
            {
                _objectLock.AcquireReaderLock(Timeout.Infinite);
                try
                {
                    return _solutionBranchName;
                }
                finally
                {
                    _objectLock.ReleaseReaderLock();
                }
            }
            set
            {
                _objectLock.AcquireWriterLock(Timeout.Infinite);
                try
                {
                    _solutionBranchName = value;
                }
                finally
                {
                    _objectLock.ReleaseWriterLock();
                }
            }
        }

        /// <summary>
        /// The lock covers only the swap of the stored reference. Calls made later on the returned
        /// hierarchy run outside it.
        /// </summary>
        public IVsHierarchy SolutionHierarchy
        {
            get
            {
                _objectLock.AcquireReaderLock(Timeout.Infinite);
                try
                {
                    return _solutionHierarchy;
                }
                finally
                {
                    _objectLock.ReleaseReaderLock();
                }
            }
            set
            {
                _objectLock.AcquireWriterLock(Timeout.Infinite);
                try
                {
                    _solutionHierarchy = value;
                }
                finally
                {
                    _objectLock.ReleaseWriterLock();
                }
            }
        }
    }

    /// <summary>
    /// Project-level cache: names, paths, branch and web-project flags behind the shared lock, plus
    /// a table of per-file cache objects keyed by file name.
    /// </summary>
    public class SSCMVSIPCachedProjectObject : SSCMVSIPLockableCachedObject
    {
        private string _projectName = "";
        private string _projectFilePath = "";
        private string _projectRepoPath = "";
        private string _projectBranchName = "";
        private bool _isWebProject = false;
        private bool _isLocalWebProject = false;
        /// <summary>
        /// Keys are file names exactly as passed. Hashtable string keys compare case-sensitively,
        /// unlike the lowercased excluded list on the solution object.
        /// </summary>
        private SSCMVSIPLockableHashtable _projectFileObjects = null;

        public SSCMVSIPCachedProjectObject()
        {
            // Created once here and never replaced in the shown code, which is why the
            // ProjectFileObjects getter returns it without locking.
            _projectFileObjects = new SSCMVSIPLockableHashtable();
        }

        /// <summary>
        /// Returns E_FAIL and leaves the existing entry untouched if the name is already a key;
        /// otherwise it stores a new entry with both statuses and returns S_OK.
        /// </summary>
        public int AddFileToProject(string filename, SSCMVSIPFileStatus statusFile, SSCMVSIPControlStatus statusControl)
        {
            if (_projectFileObjects.ContainsKey(filename))
                return VSConstants.E_FAIL;

            SSCMVSIPLockableCachedObject cachedFileObject = new SSCMVSIPLockableCachedObject();
            if (cachedFileObject != null)
            {
                // Both statuses are set before the entry goes into the table, so a reader that
                // finds the new key sees the given values, not the INVALID or uncontrolled
                // defaults.
                cachedFileObject.FileStatus = statusFile;
                cachedFileObject.ControlStatus = statusControl;

                // Add takes the table's writer lock. The ContainsKey check above ran in a separate
                // reader session.
                _projectFileObjects.Add(filename, cachedFileObject);

                return VSConstants.S_OK;
            }

            return VSConstants.E_FAIL;
        }

        public void ClearFileCache()
        {
            // After clearing, every lookup reports VSIP_STATUS_INVALID or scsUncontrolled until
            // files are added again.
            _projectFileObjects.Clear();
        }

        /// <summary>
        /// Returns null for an unknown name. A returned object is the one held in the table, so
        /// setting its status changes the cache itself.
        /// </summary>
        public SSCMVSIPLockableCachedObject GetFileObjectByFilename(string filename)
        {
            if (!_projectFileObjects.ContainsKey(filename))
                return null;

            return _projectFileObjects[filename] as SSCMVSIPLockableCachedObject;
        }

        /// <summary>
        /// Checks run in order. A name ending in ".MySCMServerInfo" (case-sensitive suffix) returns
        /// EXCLUDED before any lookup, even if it is cached. An unknown name returns INVALID. A
        /// stored value that is not a cache object also returns INVALID.
        /// </summary>
        public SSCMVSIPFileStatus GetFileStatusForFile(string filename)
        {
            // Do not allow *.MySCMServerInfo files to be added to SCC
            if (filename.EndsWith(".MySCMServerInfo"))
                return SSCMVSIPFileStatus.VSIP_STATUS_EXCLUDED;

            if (!_projectFileObjects.ContainsKey(filename))
                return SSCMVSIPFileStatus.VSIP_STATUS_INVALID;

            // The "as" cast gives null if the indexer was used to store some other type under this
            // key, and that case falls through to INVALID.
            SSCMVSIPLockableCachedObject cachedFileObject = _projectFileObjects[filename] as SSCMVSIPLockableCachedObject;
            if (cachedFileObject != null)
                return cachedFileObject.FileStatus;

            return SSCMVSIPFileStatus.VSIP_STATUS_INVALID;
        }

        /// <summary>
        /// Same order as GetFileStatusForFile, but with control-status results: scsExcluded for the
        /// suffix and scsUncontrolled for unknown names or other value types.
        /// </summary>
        public SSCMVSIPControlStatus GetControlStatusForFile(string filename)
        {
            // Do not allow *.MySCMServerInfo files to be added to SCC
            if (filename.EndsWith(".MySCMServerInfo"))
                return SSCMVSIPControlStatus.scsExcluded;

            if (!_projectFileObjects.ContainsKey(filename))
                return SSCMVSIPControlStatus.scsUncontrolled;

            SSCMVSIPLockableCachedObject cachedFileObject = _projectFileObjects[filename] as SSCMVSIPLockableCachedObject;
            if (cachedFileObject != null)
                return cachedFileObject.ControlStatus;

            return SSCMVSIPControlStatus.scsUncontrolled;
        }

        public string ProjectName
        {
            get
            {
                _objectLock.AcquireReaderLock(Timeout.Infinite);
                try
                {
                    return _projectName;
                }
                finally
                {
                    _objectLock.ReleaseReaderLock();
                }
            }
            set
            {
                _objectLock.AcquireWriterLock(Timeout.Infinite);
                try
                {
                    _projectName = value;
                }
                finally
                {
                    _objectLock.ReleaseWriterLock();
                }
            }
        }

        public string ProjectFilePath
        {
            get
            {
                _objectLock.AcquireReaderLock(Timeout.Infinite);
                try
                {
                    return _projectFilePath;
                }
                finally
                {
                    _objectLock.ReleaseReaderLock();
                }
            }
            set
            {
                _objectLock.AcquireWriterLock(Timeout.Infinite);
                try
                {
                    _projectFilePath = value;
                }
                finally
                {
                    _objectLock.ReleaseWriterLock();
                }
            }
        }

        public string ProjectRepoPath
        {
            get
            {
                _objectLock.AcquireReaderLock(Timeout.Infinite);
                try
                {
                    return _projectRepoPath;
                }
                finally
                {
                    _objectLock.ReleaseReaderLock();
                }
            }
            set
            {
                _objectLock.AcquireWriterLock(Timeout.Infinite);
                try
                {
                    _projectRepoPath = value;
                }
                finally
                {
                    _objectLock.ReleaseWriterLock();
                }
            }
        }

        public string ProjectBranchName
        {
            get
            {
                _objectLock.AcquireReaderLock(Timeout.Infinite);
                try
                {
                    return _projectBranchName;
                }
                finally
                {
                    _objectLock.ReleaseReaderLock();
                }
            }
            set
            {
                _objectLock.AcquireWriterLock(Timeout.Infinite);
                try
                {
                    _projectBranchName = value;
                }
                finally
                {
                    _objectLock.ReleaseWriterLock();
                }
            }
        }

        public bool IsWebProject
        {
            get
            {
                _objectLock.AcquireReaderLock(Timeout.Infinite);
                try
                {
                    return _isWebProject;
                }
                finally
                {
                    _objectLock.ReleaseReaderLock();
                }
            }
            set
            {
                _objectLock.AcquireWriterLock(Timeout.Infinite);
                try
                {
                    _isWebProject = value;
                }
                finally
                {
                    _objectLock.ReleaseWriterLock();
                }
            }
        }

        public bool IsLocalWebProject
        {
            get
            {
                _objectLock.AcquireReaderLock(Timeout.Infinite);
                try
                {
                    return _isLocalWebProject;
                }
                finally
                {
                    _objectLock.ReleaseReaderLock();
                }
            }
            set
            {
                _objectLock.AcquireWriterLock(Timeout.Infinite);
                try
                {
                    _isLocalWebProject = value;
                }
                finally
                {
                    _objectLock.ReleaseWriterLock();
                }
            }
        }

        /// <summary>
        /// Hands out the table itself, not a copy, so callers can add, remove or set entries
        /// directly through its own locks.
        /// </summary>
        public SSCMVSIPLockableHashtable ProjectFileObjects
        {
            get { return _projectFileObjects; }
        }
    }

    /// <summary>
    /// Hashtable whose overridden members run the base call inside a ReaderWriterLock: reader locks
    /// for queries and writer locks for Add, Remove and Clear. The indexer also takes a second lock
    /// for value reads and writes.
    /// </summary>
    public class SSCMVSIPLockableHashtable : System.Collections.Hashtable
    {
        /// <summary>
        /// Taken only by the indexer, after _hashtableLock, so indexer gets share it and an indexer
        /// set waits for them.
        /// </summary>
        private ReaderWriterLock _getsetValueLock = new ReaderWriterLock();
        /// <summary>
        /// Guards the table as a whole; its writer lock shuts out every other overridden member
        /// while a key is added or removed or the table is cleared.
        /// </summary>
        private ReaderWriterLock _hashtableLock = new ReaderWriterLock();

        public SSCMVSIPLockableHashtable()
        {}

        ~SSCMVSIPLockableHashtable()
        {
            _hashtableLock.AcquireWriterLock(0);
        }

        public override void Add(object key, object value)
        {
            // Hashtable.Add throws ArgumentException for a key that is already present; the
            // finally still releases the writer lock.
            _hashtableLock.AcquireWriterLock(Timeout.Infinite);
            try
            {
                base.Add(key, value);
            }
            finally
            {
                _hashtableLock.ReleaseWriterLock();
            }
        }

        public override void Clear()
        {
            _hashtableLock.AcquireWriterLock(Timeout.Infinite);
            try
            {
                base.Clear();
            }
            finally
            {
                _hashtableLock.ReleaseWriterLock();
            }
        }

        public override object Clone()
        {
            // Hashtable.Clone makes a shallow copy, so the clone holds the same cache objects. The
            // reader lock keeps Add, Remove and Clear from running while the copy is taken.
            _hashtableLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                return base.Clone();
            }
            finally
            {
                _hashtableLock.ReleaseReaderLock();
            }
        }

        public override bool Contains(object key)
        {
            _hashtableLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                return base.Contains(key);
            }
            finally
            {
                _hashtableLock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// The lookup every project method uses before reading an entry. It takes only the table
        /// reader lock.
        /// </summary>
        public override bool ContainsKey(Object key)
        {
            _hashtableLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                return base.ContainsKey(key);
            }
            finally
            {
                _hashtableLock.ReleaseReaderLock();
            }
        }

        public override bool ContainsValue(Object value)
        {
            _hashtableLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                return base.ContainsValue(value);
            }
            finally
            {
                _hashtableLock.ReleaseReaderLock();
            }
        }

        public override void CopyTo(Array array, int arrayIndex)
        {
            _hashtableLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                base.CopyTo(array, arrayIndex);
            }
            finally
            {
                _hashtableLock.ReleaseReaderLock();
            }
        }

        public override IDictionaryEnumerator GetEnumerator()
        {
            _hashtableLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                return base.GetEnumerator();
            }
            finally
            {
                _hashtableLock.ReleaseReaderLock();
            }
        }

        public override void Remove(object key)
        {
            _hashtableLock.AcquireWriterLock(Timeout.Infinite);
            try
            {
                base.Remove(key);
            }
            finally
            {
                _hashtableLock.ReleaseWriterLock();
            }
        }

        public override int Count
        {
            get
            {
                _hashtableLock.AcquireReaderLock(Timeout.Infinite);
                try
                {
                    return base.Count;
                }
                finally
                {
                    _hashtableLock.ReleaseReaderLock();
                }
            }
        }

        /// <summary>
        /// Both accessors take _hashtableLock first and _getsetValueLock second, and release them
        /// in reverse order. Any new code that needs both locks should keep this order so two
        /// threads cannot each hold one while waiting for the other.
        /// </summary>
        public override object this[object key]
        {
            get
            {
                _hashtableLock.AcquireReaderLock(Timeout.Infinite);
                _getsetValueLock.AcquireReaderLock(Timeout.Infinite);
                try
                {
                    return base[key];
                }
                finally
                {
                    _getsetValueLock.ReleaseReaderLock();
                    _hashtableLock.ReleaseReaderLock();
                }
            }
            set
            {
                // The set holds only a reader lock on the table, so it can run beside Contains or
                // Count. The writer lock on _getsetValueLock makes it wait for indexer gets and
                // other indexer sets.
                _hashtableLock.AcquireReaderLock(Timeout.Infinite);
                _getsetValueLock.AcquireWriterLock(Timeout.Infinite);
                try
                {
                    base[key] = value;
                }
                finally
                {
                    _getsetValueLock.ReleaseWriterLock();
                    _hashtableLock.ReleaseReaderLock();
                }
            }
        }

        public override ICollection Keys
        {
            get
            {
                _hashtableLock.AcquireReaderLock(Timeout.Infinite);
                try
                {
                    return base.Keys;
                }
                finally
                {
                    _hashtableLock.ReleaseReaderLock();
                }
            }
        }

        public override ICollection Values
        {
            get
            {
                _hashtableLock.AcquireReaderLock(Timeout.Infinite);
                try
                {
                    return base.Values;
                }
                finally
                {
                    _hashtableLock.ReleaseReaderLock();
                }
            }
        }
    }

    /// <summary>
    /// Turns a file-status flag set into the tooltip text shown for an item.
    /// </summary>
    [Guid("965dac25-0ce4-471a-94e6-74a9859e7e64")]		// Guid used by Surround SCM VSIP
    public static class SSCMVSIPToolTipManager
    {
        #region Static Public Methods
        /// <summary>
        /// Checks in order: exactly INVALID, then the EXCLUDED bit, then the CONTROLLED bit, and
        /// "Pending add" when none match. EXCLUDED wins over any controlled bits. The starting
        /// value "Controlled" is returned only when CONTROLLED is combined with other bits but none
        /// of CHECKEDOUT, OUTEXCLUSIVE or OUTOTHER.
        /// </summary>
        public static string GetToolTipForFileStatus(SSCMVSIPFileStatus status)
        {
            string szStatus = "Controlled";

            if (status == SSCMVSIPFileStatus.VSIP_STATUS_INVALID)
            {
                szStatus = "Pending add";
            }
            else if ((status & SSCMVSIPFileStatus.VSIP_STATUS_EXCLUDED) != 0)
            {
                szStatus = "Excluded from Surround SCM";
            }
            else if ((status & SSCMVSIPFileStatus.VSIP_STATUS_CONTROLLED) != 0)
            {
                // Only the CONTROLLED flag alone counts as checked in; any extra bit moves to the
                // checked-out branches below.
                if (status == SSCMVSIPFileStatus.VSIP_STATUS_CONTROLLED)
                {
                    szStatus = "Checked in";
                }
                else if ((status & SSCMVSIPFileStatus.VSIP_STATUS_CHECKEDOUT) != 0)
                {
                    // With CHECKEDOUT set, OUTEXCLUSIVE is tested before OUTOTHER. So
                    // CONTROLLED|CHECKEDOUT|OUTEXCLUSIVE|OUTOTHER gives "Checked out exclusively".
                    if ((status & SSCMVSIPFileStatus.VSIP_STATUS_OUTEXCLUSIVE) != 0)
                    {
                        szStatus = "Checked out exclusively";
                    }
                    else if ((status & SSCMVSIPFileStatus.VSIP_STATUS_OUTOTHER) != 0)
                    {
                        szStatus = "Checked out by multiple users";
                    }
                    else
                    {
                        szStatus = "Checked out";
                    }
                }
                else
                {
                    // These two tests are not exclusive. If CONTROLLED|OUTEXCLUSIVE|OUTOTHER is
                    // passed, the second one overwrites the first, and the result is "Checked out
                    // by another user".
                    if ((status & SSCMVSIPFileStatus.VSIP_STATUS_OUTEXCLUSIVE) != 0)
                    {
                        szStatus = "Checked out exclusively by another user";
                    }
                    if ((status & SSCMVSIPFileStatus.VSIP_STATUS_OUTOTHER) != 0)
                    {
                        szStatus = "Checked out by another user";
                    }
                }
            }
            else
            {
                szStatus = "Pending add";
            }

            return szStatus;
        }
        #endregion
    }

    /// <summary>
    /// Orders tree nodes by the column named in mode ("Name", "Change Type", "Folder" or "Modified
    /// Time"), with the sign set by order.
    /// </summary>
    internal class SSCMVSIPTreeViewColumnSorter : IComparer
    {
        private String _mode;
        private SortOrder _order;

        public SSCMVSIPTreeViewColumnSorter(String mode, SortOrder order)
        {
            _mode = mode;
            _order = order;
        }

        /// <summary>
        /// Returns 0 if either argument is not an SSCMVSIPNode, and also for any mode string other
        /// than the four checked below, so such pairs count as equal.
        /// </summary>
        public int Compare(object obj1, object obj2)
        {
            SSCMVSIPNode node1 = obj1 as SSCMVSIPNode;
            SSCMVSIPNode node2 = obj2 as SSCMVSIPNode;
            int result = 0;

            if (node1 != null && node2 != null)
            {
                if (_mode.Equals("Name"))
                {
                    // In "Name" mode a pair where either node is a folder compares as 0; only two
                    // non-folder nodes are ordered by their text.
                    if ((node1.Type != SSCMVSIPNode.NodeType.Folder) &&
                        (node2.Type != SSCMVSIPNode.NodeType.Folder))
                    {
                        // String.Compare here uses the current culture and is case-sensitive.
                        result = String.Compare(node1.Text, node2.Text);
                    }
                }
                else if (_mode.Equals("Change Type"))
                {
                    result = String.Compare(node1.Text2, node2.Text2);
                }
                else if (_mode.Equals("Folder"))
                {
                    result = String.Compare(node1.Text3, node2.Text3);
                }
                else if (_mode.Equals("Modified Time"))
                {
                    // An empty Text4 becomes DateTime.MinValue, so nodes with no time sort as the
                    // earliest. A non-empty value goes through SSCMVSIPUtils.ConvertToDateTime.
                    DateTime dt1 = (node1.Text4 == "") ? DateTime.MinValue : SSCMVSIPUtils.ConvertToDateTime(node1.Text4);
                    DateTime dt2 = (node2.Text4 == "") ? DateTime.MinValue : SSCMVSIPUtils.ConvertToDateTime(node2.Text4);
                    result = DateTime.Compare(dt1, dt2);
                }

                // The comparison is negated when the order is Ascending and returned unchanged for
                // any other SortOrder. For example, "a" against "b" gives -1, which becomes 1 for
                // Ascending.
                if (_order == SortOrder.Ascending)
                    return -result;
                else
                    return result;
            }
            else
                return result;
        }

        private String GetData(object x)
        {
            return (x as SSCMVSIPNode).Text;
        }
    }
    #endregion
}
