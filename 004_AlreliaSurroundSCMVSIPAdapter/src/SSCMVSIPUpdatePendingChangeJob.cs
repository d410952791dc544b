/*
 * Carries the inputs of one pending-change update: the solution, a project table, the cache, and
 * whether a full refresh is wanted. All four are set once in the constructor and exposed as
 * read-only properties.
 */
using System.Collections;
using Microsoft.VisualStudio.Shell.Interop;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
    public class SSCMVSIPUpdatePendingChangeJob
    {
        private IVsSolution _solution;
        private Hashtable _projects;
        private SSCMVSIPCache _cache;
        /// <summary>
        /// There is no setter, so a job's refresh mode is fixed when the job is constructed.
        /// </summary>
        private bool _fullRefresh;

        public SSCMVSIPUpdatePendingChangeJob(IVsSolution solution, Hashtable projects, SSCMVSIPCache cache, bool fullRefresh )
        {
            this._solution = solution;
            this._projects = projects;
            this._cache = cache;
            this._fullRefresh = fullRefresh;

        }
            
        public bool FullRefresh
        {
            get { return _fullRefresh; }
        }

        public IVsSolution Solution
        {
            get { return _solution; }
        }

        public Hashtable Projects
        {
            get { return _projects; }
        }

        public SSCMVSIPCache Cache
        {
            get { return _cache; }
        }
    }
}
