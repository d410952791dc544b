/*
 * Caches, per file path, the workflow and state a file is in, and per workflow ID, the state names
 * and allowed transitions, which are loaded lazily from SSCMVSIPCache. SetStateForFile fills the
 * file map, and SoftRefresh asks the cache to query states only when a file is missing. Each query
 * method resolves a file's state object, then its workflow through GetWorkflow, to turn numeric
 * state IDs into names. The list methods intersect ID sets across files or workflows, so only
 * choices common to the whole selection are offered. Uncached files make most queries return null,
 * empty lists or false.
 */
using System;
using System.Collections.Generic;
using System.Collections;


namespace Alrelia.SurroundSCM.VSIPAdapter
{
    class SSCMVSIPStateCache
    {
        /// <summary>
        /// Returned as the state text when the selection has mixed or uncached states;
        /// GetOverrideTransisionsForFileList checks for it so it never removes this text as if it
        /// were a state name.
        /// </summary>
        private static string MULTIPLE_SELECTED = "<Multiple file states selected>";
        
        private SSCMVSIPCache _cache = null;
        /// <summary>
        /// Values are SSCMVSIPState objects that are reused and updated in place by
        /// SetStateForFile.
        /// </summary>
        private Hashtable _statescache = new Hashtable(); // Map file : value
        /// <summary>
        /// Keys are boxed uint workflow IDs and values are SSCMVSIPWorkflow objects; only
        /// successful loads are stored.
        /// </summary>
        private Hashtable _workflowscache = new Hashtable(); // Map workflowID: value

        public SSCMVSIPStateCache(SSCMVSIPCache cache)
        {
            _cache = cache;
        }

        private SSCMVSIPCache Cache
        {
            get { return _cache; }
        }

        public void ClearCache()
        {
            _statescache.Clear();
            _workflowscache.Clear();
        }

        /// <summary>
        /// As soon as one file has no cached state, the whole list is queried, not just the missing
        /// files; if every file is cached, nothing is called.
        /// </summary>
        public void SoftRefresh(List<string> files)
        {
            bool queryAPI = false;

            foreach (string file in files)
            {
                if (!_statescache.ContainsKey(file))
                {
                    queryAPI = true;
                    break;
                }
            }
            if (queryAPI)
            {
                Cache.QueryStateInfo(files);
            }
        }

        /// <summary>
        /// An existing state object is updated in place, so earlier references see the new IDs; a
        /// file seen for the first time gets a fresh entry.
        /// </summary>
        public void SetStateForFile(string file, uint workflowID, uint stateID, bool canOverride)
        {
            SSCMVSIPState state = null;

            if (_statescache.ContainsKey(file))
            {
                state = (SSCMVSIPState)_statescache[file];
            }
            else
            {
                state = new SSCMVSIPState();
                _statescache.Add(file, state);
            }
            
            state.SetState(workflowID, stateID, canOverride);
        }

        /// <summary>
        /// On a miss, loads names and transitions through Cache.GetWorkflowInfo into new tables. If
        /// that call returns false, nothing is cached and null is returned, so the load is tried
        /// again on the next call.
        /// </summary>
        private SSCMVSIPWorkflow GetWorkflow(uint workflowID)
        {
            SSCMVSIPWorkflow workflow = (SSCMVSIPWorkflow)_workflowscache[workflowID];

            if (workflow == null)
            {
                Hashtable stateNames = new Hashtable();
                Hashtable transitions = new Hashtable();

                if (Cache.GetWorkflowInfo(workflowID, stateNames, transitions))
                {
                    workflow = new SSCMVSIPWorkflow(stateNames, transitions);
                    _workflowscache.Add(workflowID, workflow);
                }
            }
            return workflow;
        }

        /// <summary>
        /// Returns null if the file is uncached, its workflow can't be loaded, or the workflow has
        /// no name for the state ID.
        /// </summary>
        public string GetCurrentFileState(string file)
        {
            if (_statescache.ContainsKey(file))
            {
                SSCMVSIPState state = (SSCMVSIPState)_statescache[file];
                SSCMVSIPWorkflow wf = GetWorkflow(state.WorkflowID);
                
                if (wf == null) return null;

                return wf.GetStateName(state.StateID);
                    
            }
            return null;
        }

        public string GetCurrentStateForFileList(List<string> files)
        {
            // An empty list yields null rather than the multiple-selection text.
            if (files.Count <= 0) return null;

            string currentState = MULTIPLE_SELECTED;
            bool statesAreEqual = true;
            bool once = true;

            SSCMVSIPState state = null;
            uint prevID = uint.MaxValue;
            
            foreach (string file in files)
            {
                state = (SSCMVSIPState)_statescache[file];
                // An uncached file stops the scan and gives the multiple-selection text.
                if (state == null) return currentState;
                if (once)
                {
                    prevID = state.StateID;
                    once = false;
                }
                else
                {
                    // Only state IDs are compared, not workflow IDs: files in state 3 of two
                    // different workflows count as equal, and the name is then taken from the
                    // first file's workflow.
                    if (prevID != state.StateID)
                    {
                        statesAreEqual = false;
                        break;
                    }
                }
            }
            if (statesAreEqual)
            {
                // This can still be null if that workflow can't be loaded.
                currentState = GetCurrentFileState(files[0]);
            }
            return currentState;
        }

        public List<string> GetAllStatesForFile(string file)
        {
            if (_statescache.ContainsKey(file))
            {
                SSCMVSIPState state = (SSCMVSIPState)_statescache[file];
                SSCMVSIPWorkflow wf = GetWorkflow(state.WorkflowID);
                // Returns every state name of the workflow, not only those reachable from the
                // file's current state.
                if (wf != null) return wf.States;
                
            }
            return new List<string>();
        }

        public List<string> GetStateTransionsForFile(string file)
        {
            if (_statescache.ContainsKey(file))
            {
                SSCMVSIPState state = (SSCMVSIPState)_statescache[file];
                SSCMVSIPWorkflow wf = GetWorkflow(state.WorkflowID);

                // Transitions are named by their target state IDs; an ID the workflow has no name
                // for yields a null entry.
                if (wf != null) return wf.GetTransitionsForState(state.StateID); 
            }
            return new List<string>();
        }

        /// <summary>
        /// returns the transition IDs valid for the current state of the file
        /// </summary>
        private List<uint> GetValidTranstionIDsForFile(string file)
        {
            // Returns an empty list for an uncached file or a workflow that can't be loaded.
            if (_statescache.ContainsKey(file))
            {
                SSCMVSIPState state = (SSCMVSIPState)_statescache[file];
                SSCMVSIPWorkflow wf = GetWorkflow(state.WorkflowID);
                if (wf != null) return wf.GetTransitionIDsForState(state.StateID);

            }
            return new List<uint>();
        }

        /// <summary>
        /// returns the names of the transitions valid for every file in the list
        /// </summary>
        public List<string> GetValidTransitionsForFileList(List<string> files)
        {
            List<string> transitions = new List<string>();

            if (files.Count <= 0) return transitions;
                
            List<uint> workflowIDs = new List<uint>();

            // Workflow IDs of all the files are gathered so that transition IDs can be named from
            // any of them.
            if ( _statescache.ContainsKey(files[0]) )
                workflowIDs.Add(((SSCMVSIPState)_statescache[files[0]]).WorkflowID);

            List<uint> validTransitionIDs = GetValidTranstionIDsForFile(files[0]);
            List<uint> updatedTransitionIDs = null;
            List<uint> fileIDs = null;

            // Intersects transition ID sets file by file: A [2,4,5] and B [4,5,7] leave [4,5]. An
            // empty set at any point returns no names.
            for( int i=1; i<files.Count; i++ )
            {
                if (validTransitionIDs.Count <= 0) return transitions;

                fileIDs = GetValidTranstionIDsForFile(files[i]);
                updatedTransitionIDs = new List<uint>();

                // A file with no valid transitions, including an uncached one, empties the result
                // for the whole selection.
                if (fileIDs == null || fileIDs.Count <= 0) return transitions;

                // By this point files[i] is cached, since an uncached file would have returned at
                // the check above.
                if (!workflowIDs.Contains(((SSCMVSIPState)_statescache[files[i]]).WorkflowID) && _statescache.ContainsKey(files[i]))
                    workflowIDs.Add(((SSCMVSIPState)_statescache[files[i]]).WorkflowID);

                foreach (uint id in validTransitionIDs)
                {
                    if (fileIDs.Contains(id)) updatedTransitionIDs.Add(id);
                }

                validTransitionIDs = updatedTransitionIDs;
            }
                
            SSCMVSIPWorkflow workflow = null;
             
            //it's possible workflows differ in state ID's:
            foreach (uint id in validTransitionIDs)
            {
                // Each ID is named by the first gathered workflow that knows it, so the name is
                // added once even if several workflows have it.
                foreach (uint workflowID in workflowIDs)
                {
                    workflow = GetWorkflow(workflowID);
                    if (workflow != null)
                    {
                        string name = workflow.GetStateName(id);
                        if (name != null)
                        {
                            transitions.Add(name);
                            break;
                        }
                    }
                }
            }

            return transitions;
        }

        /// <summary>
        /// returns the transition IDs common to all the files in the list
        /// </summary>
        private List<uint> GetValidTransitionIDsForFileList(List<string> files)
        {
            // Does the same intersection as the public method without the name lookup; files must
            // be non-empty, because files[0] is read directly.
            List<uint> validTransitionIDs = GetValidTranstionIDsForFile(files[0]);
            List<uint> updatedTransitionIDs = null;
            List<uint> fileIDs = null;

            for (int i = 1; i < files.Count; i++)
            {
                if (validTransitionIDs.Count <= 0) return new List<uint>();

                fileIDs = GetValidTranstionIDsForFile(files[i]);
                updatedTransitionIDs = new List<uint>();

                if (fileIDs == null || fileIDs.Count <= 0) return new List<uint>();
                
                foreach (uint id in validTransitionIDs)
                {
                    if (fileIDs.Contains(id)) updatedTransitionIDs.Add(id);
                }

                validTransitionIDs = updatedTransitionIDs;
            }
            return validTransitionIDs;
        }
        
        public bool CanOverrideStateForFile(string file)
        {
            if (_statescache.ContainsKey(file))
            {
                SSCMVSIPState state = (SSCMVSIPState)_statescache[file];
                if (state != null) return state.CanOverride;
            }
            return false;
        }

        public bool CanOverrideStateForFileList(List<string> files)
        {
            // An empty selection is not overridable; otherwise every file must be cached with
            // CanOverride set.
            if (files.Count <= 0) return false;

            foreach (string file in files)
            {
                if (!CanOverrideStateForFile(file)) return false;
            }

            return true;
        }
        
        /* state of all selected will be added */
        public List<string> GetOverrideTransisionsForFileList(List<string> files)
        {
            List<string> allTransitions = new List<string>();
            // Override targets are offered only when every selected file allows overriding.
            if (!CanOverrideStateForFileList(files)) return allTransitions;

            List<uint> workflowIDs = new List<uint>();
            
            SSCMVSIPState state = null;

            foreach (string file in files)
            {
                state = (SSCMVSIPState)_statescache[file];
                if (state != null && !workflowIDs.Contains(state.WorkflowID)) workflowIDs.Add(state.WorkflowID);
            }

            if (workflowIDs.Count <= 0) return allTransitions;
                 
            // get all the stateIDs for the first workflow
            List<uint> allStateIDs = GetAllStateIDsForWorkflow(workflowIDs[0]);

            // reduce list of state IDs to intersect with workflows for the other files
            List<uint> intersectedStateIDs = null;

            // find all state IDs that accomodate all workflows
            List<uint> workflowIDList = null;
          
            // Keeps only the state IDs present in every involved workflow; for example, [1,2,3]
            // and [2,3,4] leave [2,3].
            for (int i=1; i<workflowIDs.Count; i++)
            {
                if (allStateIDs.Count <= 0) break;

                workflowIDList = GetAllStateIDsForWorkflow(workflowIDs[i]);
                intersectedStateIDs = new List<uint>();

                foreach (uint id in allStateIDs)
                {
                    if (workflowIDList.Contains(id)) intersectedStateIDs.Add(id);
                }
                allStateIDs = intersectedStateIDs;
            }

            // now subtract all states that don't match the selected file states
            workflowIDList = GetValidTransitionIDsForFileList(files);

            intersectedStateIDs = new List<uint>();

            foreach (uint id in allStateIDs)
            {
                // Drops states already reachable through normal transitions, leaving only targets
                // that need an override: common states [2,3] minus valid transitions [3] leave
                // [2].
                if (!workflowIDList.Contains(id)) intersectedStateIDs.Add(id);
            }
            allStateIDs = intersectedStateIDs;
            
            // Great! We should now have a collection of identical ids that match across all workflows
            // now get state names for all stateIDs that match across all workflows we are interested
            // in
            SSCMVSIPWorkflow wf = null;
            
            foreach (uint stateID in allStateIDs)
            {
                // Each state ID is named by the first workflow that has it, so the name is added
                // once.
                foreach (uint workflowID in workflowIDs)
                {
                    wf = GetWorkflow(workflowID);
                    if (wf != null)
                    {
                        string name = wf.GetStateName(stateID);
                        if (name != null)
                        {
                            allTransitions.Add(name);
                            break;
                        }
                    }
                }
            }

            // if we actually have any transition, and the transitions contain the state name - then remove that state
            // name from the transitions list

            if (allTransitions.Count > 0)
            {
                // The current state is removed only when the whole selection shares one named
                // state; the multiple-selection text or null leaves the list unchanged.
                string stateName = GetCurrentStateForFileList(files);
                if (stateName != null && stateName.CompareTo(MULTIPLE_SELECTED) != 0)
                    allTransitions.Remove(stateName);
            }

            return allTransitions;
        }
        
        /// <summary>
        /// returns all the state IDs of the workflow
        /// </summary>
        private List<uint>  GetAllStateIDsForWorkflow(uint workflowID)
        {
            // Returns an empty list when the workflow can't be loaded, which ends the intersection
            // in the caller early.
            SSCMVSIPWorkflow wf = GetWorkflow(workflowID);
            if (wf != null) return wf.GetAllStateIDs();
                       
            return new List<uint>();
        }
    }
}
